// Stand-in for the Ricimi UI kit's AnimatedButton: a button (clicks and interactable) without the animation.
namespace Ricimi
{
	public class AnimatedButton : UnityEngine.UI.Button { }
}
