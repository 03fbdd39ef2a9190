// Stand-in for Unity's audio (AudioSource, AudioClip, AudioMixer): sounds are recorded, nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public float pitch = 1f;
		// Every PlayOneShot, with the pitch the source had then.
		public List<(AudioClip clip, float pitch)> played = new List<(AudioClip clip, float pitch)>();

		public void PlayOneShot(AudioClip clip) => played.Add((clip, pitch));
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
	}
}
