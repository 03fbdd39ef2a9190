// Stand-in for 2D Toolkit's sprites and sprite animation: clips are played by time and fire their event frames; nothing is drawn.
using System;
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public Color color = Color.white;
	public bool FlipX;
}

public class tk2dSpriteAnimationFrame
{
	public bool triggerEvent;
	public int eventInt;
}

public class tk2dSpriteAnimationClip
{
	public enum WrapMode { Loop, Once }

	public string name = "";
	public float fps = 30f;
	public WrapMode wrapMode = WrapMode.Loop;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];

	public tk2dSpriteAnimationFrame GetFrame(int frame) => frames[frame];
}

public class tk2dSpriteAnimation : MonoBehaviour
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
	public tk2dSpriteAnimationClip GetClipByName(string name) => Array.Find(clips, c => c != null && c.name == name);
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public tk2dSpriteAnimation Library;
	// Called with the clip and frame index for every frame with triggerEvent that playback reaches.
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip, int> AnimationEventTriggered;

	tk2dSpriteAnimationClip current;
	float clipTime, clipFps;	// clipTime counts frames since the clip's start, looping ones included
	int lastFrame;
	bool playing, fresh;

	public tk2dSprite Sprite => GetComponent<tk2dSprite>();
	public tk2dSpriteAnimationClip CurrentClip => current ?? (Library != null && Library.clips.Length > 0 ? Library.clips[0] : null);
	public bool IsPlaying(string name) => playing && current != null && current.name == name;
	public tk2dSpriteAnimationClip GetClipByName(string name) => Library != null ? Library.GetClipByName(name) : null;

	public void Play(string name) => Play(GetClipByName(name), 0f, 0f);

	// A clip already playing is not restarted by a play from time 0; a play from a later time moves it there.
	public void Play(tk2dSpriteAnimationClip clip, float clipStartTime, float overrideFps)
	{
		if (clip == null) return;
		float fps = overrideFps > 0f ? overrideFps : clip.fps;
		bool same = playing && current == clip;
		clipFps = fps;
		if (same && clipStartTime == 0f) return;
		current = clip;
		playing = true;
		fresh = !same;
		clipTime = clipStartTime * fps;
		Reach();
	}

	void Update()
	{
		if (!playing) return;
		clipTime += Time.deltaTime * clipFps;
		Reach();
	}

	// Fires the event frames between the last frame reached and the one clipTime now points at.
	void Reach()
	{
		var clip = current;
		int n = clip.frames.Length;
		if (n == 0) return;
		int target = Mathf.Max(0, (int)Math.Floor(clipTime));
		if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once && target >= n) { target = n - 1; playing = false; }
		// A fresh start reaches only its first frame; a move back reaches nothing new; at most one loop's worth otherwise.
		int from = fresh ? target : target < lastFrame ? target + 1 : Mathf.Max(lastFrame + 1, target - n + 1);
		fresh = false;
		lastFrame = target;
		for (int f = from; f <= target && current == clip; f++) {
			int i = f % n;
			if (clip.frames[i] != null && clip.frames[i].triggerEvent && AnimationEventTriggered != null) AnimationEventTriggered(this, clip, i);
		}
	}
}
