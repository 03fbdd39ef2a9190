using UnityEngine;

/// <summary>
/// Keeps this frame's contacts of the object's Collider2D for the ECS systems to read.
/// </summary>
public class ContactGatherer : MonoBehaviour
{
	public ContactPoint2D[] contacts;
	public int frameContactCount;
	Collider2D col;

	void Awake()
	{
		contacts = new ContactPoint2D[8];
	}

	void Update()
	{
		if (col == null)
		{
			col = GetComponent<Collider2D>();
		}
		frameContactCount = col != null ? col.GetContacts(contacts) : 0;
	}
}
