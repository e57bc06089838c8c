using UnityEngine;

public class TargetObjectRandomSelector : MonoBehaviour {

	/// <summary>
	/// Makes count of this area's objects, picked at random, targets of the controller.
	/// </summary>
	public void SelectAtRandom(TargetObjectsController ctrl, int count) {
		TargetObject[] objects = GetComponentsInChildren<TargetObject>(true);
		GameData.ShuffleArray(objects);
		for(int i = 0; i < count && i < objects.Length; i++) {
			objects[i].SetTargetController(ctrl);
		}
	}
}
