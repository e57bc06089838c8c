// Stand-in for the ToJ sprite-mask library's Mask component: only its on/off switch.
namespace ToJ
{
	public class Mask : UnityEngine.MonoBehaviour
	{
		public bool isMaskingEnabled = true;
	}
}
