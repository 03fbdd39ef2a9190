// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// their messages (found by name, whatever their access) and the attributes the scripts carry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name;
		public virtual string name { get => _name; set => _name = value; }

		static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
		public override int GetHashCode() => base.GetHashCode();
		/// <summary>
		/// Gives just the name, unlike Unity, whose ToString adds the full type name in parentheses
		/// after the name.
		/// </summary>
		public override string ToString() => name;

		public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var copy = Engine.Clone(original, go => { go.transform.position = position; go.transform.rotation = rotation; });
			return (T)copy;
		}

		public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
		public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (var go in Engine.sceneObjects.ToArray()) {
				if (!go.activeInHierarchy) continue;
				if (go is T g) found.Add(g);
				foreach (var c in go.components) if (c is T t && !c.destroyed) found.Add(t);
			}
			return found.ToArray();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		bool active = true;
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			var t = new Transform();
			t.gameObject = this;
			components.Add(t);
			transform = t;
			if (!asset) Engine.sceneObjects.Add(this);
		}

		public Transform transform { get; }
		public bool activeSelf => active;
		public bool activeInHierarchy => !isAsset && !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		internal void SetActiveSilently(bool value) => active = value;

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool was = activeInHierarchy;
			active = value;
			if (!was && activeInHierarchy) Engine.Activate(this);
			else if (was && !activeInHierarchy) Engine.Deactivate(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (activeInHierarchy) Engine.Wake(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			Collect(this, found, includeInactive);
			return found.ToArray();
		}
		static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
		{
			if (!includeInactive && !go.isAsset && !go.activeInHierarchy) return;
			found.AddRange(go.GetComponents<T>());
			foreach (var child in go.transform.children) Collect(child.gameObject, found, includeInactive);
		}

		/// <summary>
		/// A message that no component answers is dropped without a word here, unlike Unity, whose
		/// default RequireReceiver option logs an error.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			foreach (var c in components.ToArray()) {
				if (c.destroyed) continue;
				var m = Engine.FindMessage(c.GetType(), methodName, value == null ? 0 : 1) ?? Engine.FindMessage(c.GetType(), methodName, value == null ? 1 : 0);
				if (m != null) Engine.Invoke(m, c, m.GetParameters().Length == 0 ? null : new[] { value });
			}
		}
	}

	public class Component : Object
	{
		internal bool awoken, started, enableSent;
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (gameObject != null && gameObject.activeInHierarchy && awoken) {
					if (value) Engine.Enable(this);
					else Engine.Disable(this);
				}
			}
		}
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour { }

	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public Transform root => _parent == null ? this : _parent.root;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		internal void SetParentSilently(Transform p)
		{
			_parent = p;
			p.children.Add(this);
		}

		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool wasActive = gameObject.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (p != null && p.gameObject.isAsset && !gameObject.isAsset) Engine.MakeAsset(gameObject);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
			}
			if (!wasActive && gameObject.activeInHierarchy) Engine.Activate(gameObject);
			else if (wasActive && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
		}

		public Vector3 position
		{
			get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? localRotation : _parent.rotation * localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

		public Vector3 up { get => rotation * Vector3.up; set => rotation = FromUp(value); }
		public Vector3 right => rotation * Vector3.right;
		public Vector3 forward => rotation * Vector3.forward;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale;
			var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			var n = axis.normalized;
			float h = angle * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
			var q = new Quaternion(n.x * s, n.y * s, n.z * s, Mathf.Cos(h));
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}

		// The shortest turn that takes the up axis onto the given direction, as Unity's transform.up setter does.
		static Quaternion FromUp(Vector3 to)
		{
			var b = to.normalized;
			var a = Vector3.up;
			var c = Vector3.Cross(a, b);
			float w = 1f + Vector3.Dot(a, b);
			if (w < 1e-6f) return new Quaternion(0f, 0f, 1f, 0f);
			float len = Mathf.Sqrt(c.x * c.x + c.y * c.y + c.z * c.z + w * w);
			return new Quaternion(c.x / len, c.y / len, c.z / len, w / len);
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public abstract class PropertyAttribute : Attribute { }
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
}

namespace UnityEngine.Experimental.PlayerLoop
{
	/// <summary>The fixed-update phase of the player loop; systems marked [UpdateBefore(typeof(FixedUpdate))] run first.</summary>
	public struct FixedUpdate { }
}
