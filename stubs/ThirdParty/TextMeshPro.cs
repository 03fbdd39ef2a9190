// Stand-in for TextMesh Pro: text components that keep their text, colour and size; nothing is drawn.
using UnityEngine;

namespace TMPro
{
	public class TMP_Text : MonoBehaviour
	{
		public string text = "";
		public Color color = Color.white;
		public float fontSize = 36f;
	}

	public class TextMeshPro : TMP_Text { }
	public class TextMeshProUGUI : TMP_Text { }
}
