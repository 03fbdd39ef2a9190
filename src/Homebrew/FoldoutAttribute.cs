/*
 * Property attribute that tags a serialized field with a foldout name and a foldEverything flag.
 */
using UnityEngine;
using SimpleGif;

namespace Homebrew
{
	public class FoldoutAttribute : PropertyAttribute
	{
		public string name;
		public bool foldEverything;
		public FoldoutAttribute(string name, bool foldEverything = false)
		{
			this.foldEverything = foldEverything;
			this.name = name;
		}
	}
}
