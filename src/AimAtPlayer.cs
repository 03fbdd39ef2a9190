/*
 * Drives the look of one trumpet enemy from the target, state and timers that TrumpetAISystem
 * writes. Update turns the state into an animation clip, a rotation toward target, a horizontal
 * flip and a skull sprite, and plays the death sequence once isDead is set. Animation events from
 * the TrumpetShoot clip reach OnShoot, which fills shotToSpawn and raises EmitShot for the system
 * to read and clear.
 */
using UnityEngine;
using Unity.Entities;
using UnityEngine.Serialization;

public class AimAtPlayer : MonoBehaviour {

	[SerializeField]
	tk2dSprite avatar;
	[SerializeField]
	tk2dSpriteAnimator anim;
	public GameObject bullet;
	public GameObject deathPrefab;

	Rigidbody2D rb;

	public Vector2 target;
	KeepRotation skullRotator;

	/// <summary>
	/// Counted down by TrumpetAISystem; when it drops below zero the system moves state to its next
	/// value.
	/// </summary>
	public float changeTimer;

	/// <summary>
	/// Set by OnShoot and cleared by TrumpetAISystem once it queues shotToSpawn.
	/// </summary>
	public bool EmitShot;
	public bool grounded;
	public bool isDead;
	public BlastSpawnData shotToSpawn;

	public Sprite regSkull;
	public Sprite hurtSkull;
	public Sprite readySkull;
	public Sprite shootSkull;
	public SpriteRenderer Skull;
	/// <summary>
	/// Counts down in Update; while it is positive during Shooting the current skull sprite stays
	/// shown.
	/// </summary>
	public float changeBackTimer;
	public Color color;

	public AudioClip[] hornSounds;
	// Use this for initialization
	void Start()
	{
		// Every animation event of this animator lands in OnShoot, which ignores clips other than
		// TrumpetShoot.
		anim.AnimationEventTriggered = OnShoot;
		rb = this.GetComponent<Rigidbody2D> ();
		skullRotator = GetComponentInChildren<KeepRotation> ();
	}

	public TrumpetState state;
	// Update is called once per frame
	void Update () {
		changeBackTimer -= Time.deltaTime;
		// Turned back on every frame because the Stunned case disables it for that frame only.
		skullRotator.enabled = true;
		if(isDead)
		{
			Instantiate(deathPrefab, this.transform.position, Quaternion.identity);
			var sprites = GetComponentsInChildren<SpriteRenderer> ();
			foreach (var sprite in sprites) {
				sprite.color = Color.clear;
			}

			var tksprites = GetComponentsInChildren<tk2dSprite> ();
			foreach (var sprite in tksprites) {
				sprite.color = Color.clear;
			}

			GroundHitSpawnSystem.SpawnGroundHit (new GroundHitSpawnData {
				Damage = 10.0f,
				normal = -Vector2.up,
				Originator = new Entity(),
				position = this.transform.position,
				strength = 1.0f
			});
			// Destroying this component right away stops the death block from running again; the
			// GameObject itself goes after 0.5 s.
			Destroy (this.gameObject, 0.5f);
			Destroy (this);
			
			return;
		}
		switch (state) {
		case TrumpetState.Preshoot: {
				anim.Play ("TrumpetPreShoot");
				// The sign of target.x mirrors the sprite through localScale.x, and scaling the
				// perpendicular by the same sign keeps the rotation matched to that mirror.
				var sign = Mathf.Sign (target.x);
				skullRotator.mix = Mathf.Lerp(skullRotator.mix, 0.5f, Time.deltaTime * 5.0f);
				transform.localRotation = Quaternion.Slerp (transform.localRotation, Quaternion.LookRotation(Vector3.forward, Vector2.Perpendicular(target) * sign), Time.deltaTime * 30);
				transform.localScale = new Vector3(-sign, 1, 1);
				Skull.sprite = readySkull;
			}
			break;
		case TrumpetState.Idle: {
				anim.Play ("TrumpetIdle");
				var sign = Mathf.Sign (target.x);
				skullRotator.mix = 0.1f;
				transform.localRotation = Quaternion.Slerp (transform.localRotation, Quaternion.LookRotation(Vector3.forward, Vector2.Perpendicular(target) * sign), Time.deltaTime * 30);
				transform.localScale = new Vector3(-sign, 1, 1);
				Skull.sprite = regSkull;
			}
			break;
			case TrumpetState.Aiming: {
				var sign = Mathf.Sign (target.x);
				transform.localRotation = Quaternion.Slerp (transform.localRotation, Quaternion.LookRotation(Vector3.forward, Vector2.Perpendicular(target) * sign), Time.deltaTime * 30);
				transform.localScale = new Vector3(-sign, 1, 1);
				Skull.sprite = regSkull;
			}
			break;
		case TrumpetState.Shooting: { 
				skullRotator.mix =Mathf.Lerp(skullRotator.mix, 1.0f, Time.deltaTime * 5.0f);
				// Checks the current clip first so the shoot clip is started only on entry to
				// Shooting.
				if (anim.CurrentClip.name != "TrumpetShoot") {
					anim.Play ("TrumpetShoot");
				}

				if (changeBackTimer <= 0.0f) {
					Skull.sprite = regSkull;
				}
			}
			break;
		case TrumpetState.Stunned: {
				skullRotator.enabled = false;
				if (anim.CurrentClip.name != "TrumpetStunned") {
					anim.Play ("TrumpetStunned");
				}
				transform.up = Vector3.down;
				Skull.sprite = hurtSkull;
			}
			break;
		default: {

			}
			break;
		}
	}

	void OnShoot(tk2dSpriteAnimator _anim, tk2dSpriteAnimationClip clip, int frame)
	{
		if(clip.name == "TrumpetShoot")
		{
			var f = clip.GetFrame(frame);
			// The frame's eventInt indexes hornSounds, so every event frame in this clip needs a
			// valid index.
			CRBootstrap.Settings.PlayAudioClip(hornSounds[f.eventInt]);
			EmitShot = true;
			shotToSpawn.direction = transform.right * transform.localScale.x;
			shotToSpawn.duration = 0.5f;
			shotToSpawn.parent = GetComponent<GameObjectEntity> ().Entity;
			shotToSpawn.isMelee = false;
			shotToSpawn.Damage = 130.0f;
			shotToSpawn.color = color;
			shotToSpawn.position = transform.position + shotToSpawn.direction * 0.5f;
			Skull.sprite = shootSkull;
			// Holds the shoot skull for 0.1 s before Update's Shooting case swaps it back.
			changeBackTimer = 0.1f;
		}
	}

	public enum TrumpetState {
		Idle,
		Aiming,
		Preshoot, 
		
		Shooting,
		Stunned

	}
}
