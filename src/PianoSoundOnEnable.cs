/*
 * Each time the object is enabled, plays one randomly picked clip through its AudioSource, which
 * Awake caches first.
 */
using UnityEngine;

public class PianoSoundOnEnable : MonoBehaviour {
	AudioSource audioSource;
	public AudioClip[] audioClips;

	public PianoSoundOnEnable()
	{
		
	}

	void Awake ()
	{
		audioSource = GetComponent<AudioSource>();
	}

	void OnEnable()
	{
		// Rounding a 0 to Length-1 float gives the first and last clips half the odds of middle
		// ones.
		AudioClip audioClip = audioClips[Mathf.RoundToInt(Random.value*(audioClips.Length-1))];
		audioSource.PlayOneShot(audioClip);
	}
}
