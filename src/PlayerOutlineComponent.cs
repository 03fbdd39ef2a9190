using UnityEngine;

public class PlayerOutlineComponent : MonoBehaviour {
	public SpriteOutliner outliner;
	public float alpha;
	public Color color;
	PlayerOutlineColorComponent pocc;


	void Start () {
		pocc = GetComponent<PlayerOutlineColorComponent>();
	}

	/// <summary>
	/// Keeps retrying GetComponent until the colour component is present, since it may be absent at
	/// Start.
	/// </summary>
	void Update () {
		if(pocc==null) {
			pocc = GetComponent<PlayerOutlineColorComponent>();
		} else {
			alpha = pocc.Value.alpha;
		}
	}

	/// <summary>
	/// Hands the colour on after the systems ran, so the alpha they set this frame is shown.
	/// </summary>
	void LateUpdate () {
		outliner.color = new Color(color.r, color.g, color.b, alpha);
		
	}
}
