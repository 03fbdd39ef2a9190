// Stand-in for the VectorGrid background effect: a few grid points that forces push; nothing is drawn.
using UnityEngine;

public class VectorGrid : MonoBehaviour
{
	// Rest positions relative to the grid's transform (a 5 x 5 grid, 5 units apart), and how far each point has been pushed.
	public Vector3[] points = MakeGrid(5, 5f);
	public Vector3[] displacements = new Vector3[25];

	static Vector3[] MakeGrid(int n, float spacing)
	{
		var p = new Vector3[n * n];
		for (int i = 0; i < n; i++)
			for (int j = 0; j < n; j++)
				p[i * n + j] = new Vector3((i - (n - 1) / 2f) * spacing, (j - (n - 1) / 2f) * spacing, 0f);
		return p;
	}

	// Every point within radius of position moves by force, scaled from full at the centre to none at the edge.
	public void AddGridForce(Vector3 position, Vector3 force, float radius, Color color, bool hasColor)
	{
		if (displacements.Length != points.Length) displacements = new Vector3[points.Length];
		for (int i = 0; i < points.Length; i++) {
			float d = Vector3.Distance(transform.position + points[i] + displacements[i], position);
			if (d < radius) displacements[i] += force * (1f - d / radius);
		}
	}
}
