/*
 * Shows a player's name on a TextMeshPro label and updates the text only when the name changes.
 */
using UnityEngine;
using TMPro;

public class PlayerSignifier : MonoBehaviour {
	[SerializeField]
	private TextMeshPro textMesh;
	public string playerName;
	
	public void SetName(string newName) {
		if (playerName != newName) {
			playerName = newName;
			textMesh.text = playerName;
		}
	}
}
