/*
 * Drives the sound-effect volume slider and swaps the on and off images to match. At Start the
 * saved volume is applied; each later slider change applies, saves and displays the volume through
 * SetVolume.
 */
using UnityEngine;
using UnityEngine.UI;

public class SESettingButton : MonoBehaviour {
	public Image imageOn;
	public Image imageOff;
	public Image imageBGOn;
	public Image imageBGOff;
	public Slider sldVolume;
	// Use this for initialization
	void Start () {

		float volume = GameData.Instance.seVolume;
		// Any positive saved volume starts at full: 0.4 becomes 1.0, while 0 stays 0 and shows the
		// off images.
		if (0 < volume) {
			volume = 1.0f;
		}
		Debug.Log ("volume:" + volume.ToString ("F3"));
		ChangeOnOff (0 < volume);

		sldVolume.value = volume;
		SoundManager.Instance.SetVolumeSE (volume);

	}
	private void ChangeOnOff(bool isOn)
	{
		imageOn.gameObject.SetActive (isOn);
		imageOff.gameObject.SetActive (!isOn);
		imageBGOn.gameObject.SetActive (isOn);
		imageBGOff.gameObject.SetActive (!isOn);
	}
	public void OnValueChanged()
	{
		SetVolume ();
	}
	private void SetVolume()
	{
		float volume = sldVolume.value;
		Debug.Log ("SetVolume():" + volume.ToString ("F3"));
		SoundManager.Instance.SetVolumeSE(volume);

		bool isOn = (0 < volume);
		GameData.Instance.SetAndSaveSEVolume(volume);

		ChangeOnOff (isOn);
	}
}
