/*
 * Plays a Scream clip on this sprite while a timer runs and Idle otherwise. A linked eye that is
 * destroyed or staggered starts a 1.5-second scream. When every eye is gone, a single 5-second
 * scream starts and the object jitters sideways while sinking. Destruction is detected by the
 * count of non-null eyes dropping, and staggering through the ECS Staggered component.
 */
using System;
using Unity.Entities;
using UnityEngine;

public class ScreamWhenEyeGuyDies : MonoBehaviour
{
	private float screamTimer;
	private int activeCount;

	[SerializeField] private GameObject[] eyes;
	private tk2dSpriteAnimator anim;

	public bool allDead;

	Vector3 initialPosition;

	// Use this for initialization
	void Start ()
	{
		activeCount = eyes.Length;
		anim = GetComponent<tk2dSpriteAnimator> ();
		initialPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (screamTimer > 0) {
			screamTimer -= Time.deltaTime;
			if (anim.CurrentClip.name != "Scream") {
				anim.Play ("Scream");
			}
		} else {
			anim.Play ("Idle");
		}

		int count = 0;
		int staggerCount = 0;

		for (int i = 0; i < eyes.Length; i++) {

			var man = World.Active.GetOrCreateManager<EntityManager> ();
			if (eyes [i] != null) {
				count += 1;

				if (man.HasComponent<Staggered> (eyes [i].GetComponent<GameObjectEntity> ().Entity)) {
					staggerCount += 1;
				}
			}
		}

		// A count below activeCount means an eye vanished since the last frame; once activeCount
		// reaches 0 this branch runs every frame, which keeps the death jitter and sinking going.
		if (activeCount == 0 || count != activeCount || staggerCount > 0) {

			//dead
			if (count == 0) {
				// allDead makes the 5-second scream start only once.
				if (allDead == false) {
					allDead = true;
					screamTimer = 5;
				}

				// The sink factor Clamp(4 - screamTimer, 0, 2) / 2 is 0 while the timer is above 4
				// and rises to 1 at 2, so the object drops 10 units between one and three seconds
				// after death, with up to 0.1 units of sideways jitter.
				transform.position = initialPosition + 
				                     Vector3.right * (UnityEngine.Random.value - 0.5f) * 0.2f +
                                     Vector3.down * 10 * Mathf.Clamp(4 - screamTimer, 0, 2) / 2;
				
			}

			//hit
			else {
				screamTimer = 1.5f;
			}
			activeCount = count;
		}

	}
}
