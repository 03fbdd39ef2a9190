// Stand-in for Unity's 2D physics (Physics2D, Collider2D, Rigidbody2D) and the bit of 3D raycasting src/ uses: plain axis-aligned boxes, no engine; rotation is ignored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public Vector2 size = Vector2.one;
		public Vector2 offset;
		public bool isTrigger;

		// Centre and half-extents in world space: size and offset scaled by the transform's lossy scale.
		internal void Box(out Vector2 c, out Vector2 h)
		{
			Vector3 s = transform.lossyScale, p = transform.position;
			c = new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
			h = new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f);
		}

		internal bool Live => this && enabled && gameObject.activeInHierarchy;

		/// <summary>
		/// Contacts come from how the boxes overlap right now, within ContactSkin, with one point
		/// per other collider and no Rigidbody2D needed. Unity instead reports the contacts found
		/// by its last physics step.
		/// </summary>
		public int GetContacts(ContactPoint2D[] contacts)
		{
			if (isTrigger) return 0;
			int n = 0;
			Box(out var ca, out var ha);
			foreach (var other in Object.FindObjectsOfType<Collider2D>())
			{
				if (n >= contacts.Length) break;
				if (other == this || other.isTrigger || !other.Live || other.gameObject == gameObject) continue;
				other.Box(out var cb, out var hb);
				float dx = ca.x - cb.x, dy = ca.y - cb.y;
				float ox = ha.x + hb.x - Math.Abs(dx), oy = ha.y + hb.y - Math.Abs(dy);
				if (ox < -Physics2D.ContactSkin || oy < -Physics2D.ContactSkin) continue;
				Vector2 normal, point;
				if (ox < oy)
				{
					float sx = dx >= 0f ? 1f : -1f;
					normal = new Vector2(sx, 0f);
					point = new Vector2(cb.x + sx * hb.x, (Math.Max(ca.y - ha.y, cb.y - hb.y) + Math.Min(ca.y + ha.y, cb.y + hb.y)) * 0.5f);
				}
				else
				{
					float sy = dy >= 0f ? 1f : -1f;
					normal = new Vector2(0f, sy);
					point = new Vector2((Math.Max(ca.x - ha.x, cb.x - hb.x) + Math.Min(ca.x + ha.x, cb.x + hb.x)) * 0.5f, cb.y + sy * hb.y);
				}
				contacts[n++] = new ContactPoint2D { point = point, normal = normal, collider = other };
			}
			return n;
		}
	}

	public class BoxCollider2D : Collider2D { }

	// The capsule is treated as its bounding box.
	public class CapsuleCollider2D : Collider2D { }

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public Collider2D collider { get; internal set; }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct ContactFilter2D
	{
		public LayerMask layerMask;

		public void SetLayerMask(LayerMask layerMask) { this.layerMask = layerMask; }
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float gravityScale = 1f;

		/// <summary>
		/// The torque is added straight to angularVelocity, with no inertia and no time step,
		/// unlike Unity, where torque changes angular velocity through the body's inertia.
		/// </summary>
		public void AddTorque(float torque) { angularVelocity += torque; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		internal const float ContactSkin = 0.05f;
		public static Vector2 gravity = new Vector2(0f, -9.81f);

		static Physics2D() { Engine.Resetting += () => gravity = new Vector2(0f, -9.81f); }

		/// <summary>
		/// Bodies move by gravity and velocity and are pushed out of overlapping solid boxes along
		/// the shallower axis. Unlike Unity's Simulate, no collision or trigger messages are sent,
		/// and mass, friction and bounce play no part.
		/// </summary>
		public static void Simulate(float dt)
		{
			foreach (var rb in Object.FindObjectsOfType<Rigidbody2D>())
			{
				if (!rb) continue;
				var t = rb.transform;
				rb.velocity += gravity * (rb.gravityScale * dt);
				Vector3 p = t.position;
				p.x += rb.velocity.x * dt; p.y += rb.velocity.y * dt;
				t.position = p;
				if (rb.angularVelocity != 0f) t.rotation = t.rotation * Quaternion.Euler(0f, 0f, rb.angularVelocity * dt);

				var own = rb.GetComponent<Collider2D>();
				if (own == null || !own.Live || own.isTrigger) continue;
				foreach (var other in Object.FindObjectsOfType<Collider2D>())
				{
					if (other.isTrigger || !other.Live || other.gameObject == rb.gameObject) continue;
					own.Box(out var ca, out var ha);
					other.Box(out var cb, out var hb);
					float dx = ca.x - cb.x, dy = ca.y - cb.y;
					float ox = ha.x + hb.x - Math.Abs(dx), oy = ha.y + hb.y - Math.Abs(dy);
					if (ox <= 0f || oy <= 0f) continue;
					p = t.position;
					var v = rb.velocity;
					if (ox < oy)
					{
						float s = dx >= 0f ? 1f : -1f;
						p.x += s * ox;
						if (v.x * s < 0f) v.x = 0f;
					}
					else
					{
						float s = dy >= 0f ? 1f : -1f;
						p.y += s * oy;
						if (v.y * s < 0f) v.y = 0f;
					}
					t.position = p;
					rb.velocity = v;
				}
			}
		}

		static IEnumerable<Collider2D> Candidates(int mask)
		{
			foreach (var c in Object.FindObjectsOfType<Collider2D>())
				if (c.Live && (mask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		// Rays that start inside a box do not hit it (as Unity with queriesStartInColliders off).
		static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			var best = new RaycastHit2D();
			if (direction.sqrMagnitude == 0f) return best;
			var d = direction.normalized;
			float nearest = distance;
			foreach (var c in Candidates(layerMask))
			{
				c.Box(out var cen, out var h);
				// A circle cast here sweeps the box grown by the radius on every side, square
				// corners included, so near a corner it hits sooner than Unity's true circle cast.
				// The hit point is then moved back by the radius along the normal.
				var min = new[] { cen.x - h.x - radius, cen.y - h.y - radius };
				var max = new[] { cen.x + h.x + radius, cen.y + h.y + radius };
				if (!Physics.Slab(new[] { origin.x, origin.y }, new[] { d.x, d.y }, min, max, out float t, out int axis) || t > nearest) continue;
				nearest = t;
				var n = axis == 0 ? new Vector2(d.x > 0f ? -1f : 1f, 0f) : new Vector2(0f, d.y > 0f ? -1f : 1f);
				best = new RaycastHit2D { collider = c, distance = t, normal = n, point = origin + d * t - n * radius };
			}
			return best;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(origin, 0f, direction, distance, layerMask);

		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
			=> Cast(origin, radius, direction, distance, layerMask);

		static bool Within(Collider2D c, Vector2 point, float radius)
		{
			c.Box(out var cen, out var h);
			float dx = Math.Max(Math.Abs(point.x - cen.x) - h.x, 0f), dy = Math.Max(Math.Abs(point.y - cen.y) - h.y, 0f);
			return dx * dx + dy * dy <= radius * radius;
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			var found = new List<Collider2D>();
			foreach (var c in Candidates(layerMask)) if (Within(c, point, radius)) found.Add(c);
			return found.ToArray();
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			foreach (var c in Candidates(layerMask)) if (Within(c, point, radius)) return c;
			return null;
		}

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			int n = 0;
			foreach (var c in Candidates(layerMask))
			{
				if (n >= results.Length) break;
				if (Within(c, point, radius)) results[n++] = c;
			}
			return n;
		}
	}

	public class Collider : Behaviour
	{
		public Vector3 size = Vector3.one;
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			Vector3 o = ray.origin, d = ray.direction;
			if (d.sqrMagnitude == 0f) return false;
			float nearest = Mathf.Infinity;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c || !c.enabled || !c.gameObject.activeInHierarchy || (DefaultRaycastLayers & (1 << c.gameObject.layer)) == 0) continue;
				Vector3 p = c.transform.position, s = c.transform.lossyScale;
				var h = new[] { Math.Abs(c.size.x * s.x) * 0.5f, Math.Abs(c.size.y * s.y) * 0.5f, Math.Abs(c.size.z * s.z) * 0.5f };
				var min = new[] { p.x - h[0], p.y - h[1], p.z - h[2] };
				var max = new[] { p.x + h[0], p.y + h[1], p.z + h[2] };
				var dir = new[] { d.x, d.y, d.z };
				if (!Slab(new[] { o.x, o.y, o.z }, dir, min, max, out float t, out int axis) || t > nearest) continue;
				nearest = t;
				var n = new float[3];
				n[axis] = dir[axis] > 0f ? -1f : 1f;
				hitInfo = new RaycastHit { collider = c, distance = t, point = o + d * t, normal = new Vector3(n[0], n[1], n[2]) };
			}
			return hitInfo.collider != null;
		}

		// Slab test of a ray against a box: entry distance and the axis of the entered face.
		// A ray whose origin is inside the box (entry behind it) does not hit.
		internal static bool Slab(float[] o, float[] d, float[] min, float[] max, out float tEnter, out int axis)
		{
			tEnter = float.NegativeInfinity; axis = 0;
			float tExit = float.PositiveInfinity;
			for (int i = 0; i < o.Length; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) (t1, t2) = (t2, t1);
				if (t1 > tEnter) { tEnter = t1; axis = i; }
				if (t2 < tExit) tExit = t2;
			}
			return tEnter >= 0f && tEnter <= tExit;
		}
	}
}
