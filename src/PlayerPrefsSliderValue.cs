using UnityEngine;
using UnityEngine.UI;


// This class is what I made instead of understanding how to use preferences in unity.
// This will hold the current value of a slider, not just in memory, but in a preference file. Kind of cool.
public class PlayerPrefsSliderValue : MonoBehaviour {
	public string ValueName;
	public bool changeOnStart = false;

	void OnEnable() {
		// A key that was never saved reads as 0.
		float val = PlayerPrefs.GetFloat(ValueName);
		Slider slider = GetComponent<Slider>();
		if(slider == null) {
			return;
		}
		if(!changeOnStart) {
			var listeners = slider.onValueChanged;
			slider.onValueChanged = new Slider.SliderEvent();
			slider.value = val;
			slider.onValueChanged = listeners;
		} else {
			slider.value = val;
		}
	}

	/// <summary>
	/// Saves to disk on every call so the value survives quitting.
	/// </summary>
	public void SetValue(float toSet) {
		PlayerPrefs.SetFloat(ValueName, toSet);
		PlayerPrefs.Save();
	}
}
