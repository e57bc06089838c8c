/*
 * Gives other components or events a public method that destroys this component's GameObject.
 */
using UnityEngine;

public class ObjectDestructor : MonoBehaviour {

	public void DestroyMe() {
		Destroy(gameObject);
	}

}
