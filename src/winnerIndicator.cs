/*
 * Animates a winner banner: OnEnable saves the two texts' resting positions and throws them 5000
 * units apart along a random direction. SetTextAndDisplay sets the text and color and flags
 * playing, after which Update slides both texts home. Reset scatters them again, and OnDisable
 * restores the rest positions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinnerIndicator : MonoBehaviour
{

	[SerializeField]
	private TextMeshProUGUI name_g;

	[SerializeField]
	private TextMeshProUGUI win_g;
	
	[SerializeField]
	private Transform t_name;

	[SerializeField]
	private Transform t_wins;

	private Vector3 endp_name;
	private Vector3 endp_wins;

	private ParticleSystem[] ParticleSystems;

	[SerializeField]
	private bool playing;

	public void SetTextAndDisplay(Color c, string playerName, string winText = "WINS")
	{
		name_g.text = playerName;
		win_g.text = winText;
		name_g.color = c;

		// Names of 39 or more characters drop to size 96; shorter names keep whatever size is
		// already set.
		if(playerName.Length >= 39)
		{
			name_g.fontSize = 96;
		}


		Gradient gradient = new Gradient();

		GradientColorKey[] colorKeys = new GradientColorKey[2];
		colorKeys[0].color = Color.white;
		colorKeys[0].time = 0.0f;

		// Multiplying by 0.8 also scales alpha, but both alpha keys are 1, so the gradient stays
		// opaque, going from white to the darkened color.
		colorKeys[1].color = c * 0.8f;
		colorKeys[1].time = 1.0f;

		GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2];
		alphaKeys[0].alpha = 1.0f;
		alphaKeys[0].time = 0.5f;

		alphaKeys[1].alpha = 1.0f;
		alphaKeys[1].time = 0.5f;

		gradient.SetKeys(colorKeys, alphaKeys);

		// Only the exact default text starts the first child particle system, using that gradient.
		if(winText == "WINS")
		{
			var main = ParticleSystems[0].main;
			main.startColor = gradient;
			ParticleSystems[0].Play();
		}


		playing = true;
	}

	public void Reset()
	{
		Vector3 rand = Random.insideUnitCircle.normalized;

		t_name.localPosition += rand * 5000;
		t_wins.localPosition += rand * -5000;
		ParticleSystems = GetComponentsInChildren<ParticleSystem>();

		for(int i = 0; i < ParticleSystems.Length; i ++)
		{
			ParticleSystems[i].Stop();
			// Vector2.Perpendicular turns rand 90 degrees, so each particle system's up axis lies
			// across the slide direction.
			ParticleSystems[i].transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector2.Perpendicular(rand));
		}

		playing = false;
	}

	void OnEnable()
	{
		endp_name = t_name.transform.localPosition;
		endp_wins = t_wins.localPosition;

		name_g = t_name.gameObject.GetComponent<TextMeshProUGUI>();

		Vector3 rand = Random.insideUnitCircle.normalized;

		t_name.localPosition += rand * 5000;
		t_wins.localPosition += rand * -5000;
		ParticleSystems = GetComponentsInChildren<ParticleSystem>();

		for(int i = 0; i < ParticleSystems.Length; i ++)
		{
			ParticleSystems[i].transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector2.Perpendicular(rand));
		}
	}

	void OnDisable()
	{
		t_name.localPosition = endp_name;
		t_wins.localPosition = endp_wins;
	}

	void Update()
	{
		if(!playing){return;}

		// The factor is unscaledDeltaTime times 10, about 0.17 per frame at 60 fps. Each text
		// covers that share of the remaining gap per frame, so the motion eases in and keeps
		// running when Time.timeScale is 0.
		t_name.localPosition = Vector3.Lerp(t_name.localPosition, endp_name, Time.unscaledDeltaTime * 10.0f);
		t_wins.localPosition = Vector3.Lerp(t_wins.localPosition, endp_wins, Time.unscaledDeltaTime * 10.0f);
	}
}
