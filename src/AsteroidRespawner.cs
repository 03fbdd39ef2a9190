/*
 * Keeps one asteroid tied to this spot: it adopts an existing enabled destructible whose destroyer
 * is disabled, or else spawns Prefab with a landing effect. A new asteroid starts with its
 * collider off; over four seconds this object's sprite fades in, and then the collider is enabled
 * once.
 */
using UnityEngine;
using Unity.Entities;
using UnityEngine.Serialization;
using Destructible2D;

public class AsteroidRespawner : MonoBehaviour {

	SpriteRenderer sr;
	public GameObject CurrentAsteroid;
	public GameObject Prefab;
	D2dDestructible destructibleComponent;
	// Use this for initialization
	void Start () {
		sr = GetComponent<SpriteRenderer> ();
	}

	public float DistanceAwayToSpawn;


	public float TimeToFullyEnable;
	// Update is called once per frame

	bool complete;
	void Update () {
		if (CurrentAsteroid == null) {
			var allAsteroids = FindObjectsOfType<D2dDestructible> ();
			foreach (var ast in allAsteroids) {
				if (ast != null && ast.enabled)
				{
					var hitScript = ast.GetComponent<D2dDestroyer> ();
					if (!hitScript.enabled) {
						destructibleComponent = ast;
						CurrentAsteroid = ast.gameObject;
						// Returning here skips the spawn and timer steps for this frame.
						return;
					}
				}
			}
		}
		if (CurrentAsteroid == null) {
			Instantiate (CRBootstrap.Settings.BigLandingPrefab, transform.position, Quaternion.identity);
			CurrentAsteroid = Instantiate (Prefab, transform.position, Quaternion.identity);
			complete = false;
			sr.color = Color.clear;

			destructibleComponent = CurrentAsteroid.GetComponent<Destructible2D.D2dDestructible>();
			var collider = CurrentAsteroid.GetComponent<Destructible2D.D2dCollider>();
			collider.enabled = false;
			TimeToFullyEnable = 4.0f;
		}

		if (TimeToFullyEnable > 0.0f) {
			TimeToFullyEnable -= Time.deltaTime;
			if (TimeToFullyEnable <= 3.0f) {
				// The fade covers the last 3 seconds: at 1.5 s left the lerp factor is 0.5,
				// halfway to 75% white.
				sr.color = Color.Lerp (Color.clear, Color.white * 0.75f, 1.0f - TimeToFullyEnable / 3.0f);
			}
		} else if(!complete) {
			var collider = CurrentAsteroid.GetComponent<Destructible2D.D2dCollider>();
			collider.enabled = true;
			complete = true;
		}
	}
}
