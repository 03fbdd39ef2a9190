// Stand-in for Unity's old ECS (Unity.Entities): entities, the EntityManager, World.Active with every system of
// the loaded assemblies in [UpdateBefore]/[UpdateAfter]/[UpdateInGroup] order, [Inject] filters and command buffers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Jobs;
using UnityEngine;

namespace Unity.Entities
{
	public interface IComponentData { }

	public struct Entity : IEquatable<Entity>
	{
		public int Index;
		public int Version;
		public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
		public override bool Equals(object obj) => obj is Entity e && Equals(e);
		public override int GetHashCode() => Index * 397 ^ Version;
		public static bool operator ==(Entity a, Entity b) => a.Equals(b);
		public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
		public override string ToString() => "Entity(" + Index + ":" + Version + ")";
	}

	public class EntityManager
	{
		class Store
		{
			public readonly Dictionary<Type, object> data = new Dictionary<Type, object>();
			public readonly List<Component> objects = new List<Component>();
		}

		readonly Dictionary<int, Store> stores = new Dictionary<int, Store>();
		readonly List<Entity> order = new List<Entity>();
		int next = 1;

		public Entity CreateEntity(params Type[] types)
		{
			// Indices count up from 1 and are never reused, and Version stays 1, unlike Unity,
			// which gives a destroyed entity's index to a new entity with a higher Version.
			var e = new Entity { Index = next++, Version = 1 };
			stores[e.Index] = new Store();
			order.Add(e);
			foreach (var t in types) stores[e.Index].data[t] = Activator.CreateInstance(t);
			return e;
		}

		public bool Exists(Entity entity) => entity.Index > 0 && stores.ContainsKey(entity.Index);

		public void DestroyEntity(Entity entity)
		{
			if (stores.Remove(entity.Index)) order.Remove(entity);
		}

		public bool HasComponent<T>(Entity entity) => HasComponent(entity, typeof(T));
		public bool HasComponent(Entity entity, Type type)
		{
			if (!stores.TryGetValue(entity.Index, out var s)) return false;
			return s.data.ContainsKey(type) || s.objects.Any(o => o != null && type.IsInstanceOfType(o));
		}

		public T GetComponentData<T>(Entity entity) where T : struct, IComponentData
		{
			if (stores.TryGetValue(entity.Index, out var s) && s.data.TryGetValue(typeof(T), out var v)) return (T)v;
			throw new ArgumentException(entity + " has no " + typeof(T).Name);
		}

		public void SetComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
		{
			if (!HasComponent<T>(entity)) throw new ArgumentException(entity + " has no " + typeof(T).Name);
			stores[entity.Index].data[typeof(T)] = componentData;
		}

		/// <summary>Adding a component the entity already has replaces its value.</summary>
		public void AddComponentData<T>(Entity entity, T componentData) where T : struct, IComponentData
		{
			if (!Exists(entity)) throw new ArgumentException(entity + " does not exist");
			// Unity throws here instead when the entity already has the component.
			stores[entity.Index].data[typeof(T)] = componentData;
		}

		public void RemoveComponent<T>(Entity entity) => RemoveComponent(entity, typeof(T));
		public void RemoveComponent(Entity entity, Type type)
		{
			if (stores.TryGetValue(entity.Index, out var s)) s.data.Remove(type);
		}

		public T GetComponentObject<T>(Entity entity) where T : Component
		{
			if (stores.TryGetValue(entity.Index, out var s) && s.objects.FirstOrDefault(o => o != null && o is T) is T found) return found;
			throw new ArgumentException(entity + " has no " + typeof(T).Name);
		}

		internal void AddComponentObject(Entity entity, Component component) => stores[entity.Index].objects.Add(component);

		/// <summary>
		/// Matches come in creation order here; in Unity the order follows the archetype chunks the
		/// entities sit in.
		/// </summary>
		internal Entity[] Query(List<Type> all, List<Type> none) =>
			order.Where(e => all.All(t => HasComponent(e, t)) && !none.Any(t => HasComponent(e, t))).ToArray();
	}

	public class World
	{
		static World active;
		/// <summary>Made on first use with every system of the loaded assemblies; the host sets it to null to start over.</summary>
		public static World Active
		{
			get
			{
				if (active == null) {
					active = new World();
					active.CreateSystems();
				}
				return active;
			}
			set => active = value;
		}

		readonly EntityManager entityManager = new EntityManager();
		readonly Dictionary<Type, ComponentSystemBase> systems = new Dictionary<Type, ComponentSystemBase>();
		List<ComponentSystemBase> ordered = new List<ComponentSystemBase>();

		public T GetOrCreateManager<T>() where T : class => (T)GetOrCreateManager(typeof(T));
		public object GetOrCreateManager(Type type)
		{
			if (type == typeof(EntityManager)) return entityManager;
			if (systems.TryGetValue(type, out var s)) return s;
			s = (ComponentSystemBase)Activator.CreateInstance(type, true);
			systems[type] = s;
			s.Create(this);
			return s;
		}

		internal EntityManager EntityManager => entityManager;

		public void Update()
		{
			foreach (var s in ordered) s.Update();
		}

		void CreateSystems()
		{
			var types = SystemTypes();
			foreach (var t in types) GetOrCreateManager(t);
			ordered = Order(types).Select(t => systems[t]).ToList();
		}

		static List<Type> SystemTypes()
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
			var stubs = typeof(World).Assembly.GetName().Name;
			foreach (var a in assemblies.ToArray())
				foreach (var r in a.GetReferencedAssemblies())
					if (assemblies.All(x => x.GetName().Name != r.Name) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft") && !r.Name.StartsWith("xunit"))
						try { assemblies.Add(Assembly.Load(r)); } catch (Exception) { }
			return assemblies
				.Where(a => a.GetReferencedAssemblies().Any(r => r.Name == stubs))
				.SelectMany(a => a.GetTypes())
				.Where(t => typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
				.OrderBy(t => t.FullName, StringComparer.Ordinal)
				.ToList();
		}

		/// <summary>
		/// Orders systems by [UpdateBefore]/[UpdateAfter]; a type that is no system is a marker: a group (its members
		/// take its place and its own attributes) or a phase of the player loop (UpdateBefore(FixedUpdate) runs first).
		/// Ties keep name order.
		/// </summary>
		static List<Type> Order(List<Type> types)
		{
			Func<Type, IEnumerable<Type>> groupsOf = t => t.GetCustomAttributes<UpdateInGroupAttribute>().Select(a => a.GroupType);
			Func<Type, Type, IEnumerable<Type>> targets = (from, marker) =>
				types.Contains(marker) ? new[] { marker }
				: types.Any(t => groupsOf(t).Contains(marker)) ? types.Where(t => groupsOf(t).Contains(marker))
				: types.Where(t => t != from && !t.GetCustomAttributes<UpdateBeforeAttribute>().Any(a => a.SystemType == marker));
			var edges = types.ToDictionary(t => t, t => new HashSet<Type>());
			foreach (var t in types) {
				var sources = new[] { t }.Concat(groupsOf(t)).ToList();
				foreach (var src in sources) {
					foreach (var a in src.GetCustomAttributes<UpdateBeforeAttribute>())
						foreach (var to in targets(t, a.SystemType)) if (to != t) edges[t].Add(to);
					foreach (var a in src.GetCustomAttributes<UpdateAfterAttribute>())
						foreach (var from in types.Contains(a.SystemType) || types.Any(x => groupsOf(x).Contains(a.SystemType)) ? targets(t, a.SystemType) : new Type[0])
							if (from != t) edges[from].Add(t);
				}
			}
			var incoming = types.ToDictionary(t => t, t => types.Count(s => edges[s].Contains(t)));
			var result = new List<Type>();
			var left = new List<Type>(types);
			while (left.Count > 0) {
				var next = left.FirstOrDefault(t => incoming[t] == 0) ?? left[0];
				left.Remove(next);
				result.Add(next);
				foreach (var to in edges[next]) incoming[to]--;
			}
			return result;
		}
	}

	public abstract class ComponentSystemBase
	{
		World world;
		bool running;
		List<(FieldInfo field, Func<object> fill, FieldInfo length)> injections;

		internal void Create(World w)
		{
			world = w;
			OnCreateManager();
		}

		protected virtual void OnCreateManager() { }
		protected virtual void OnStartRunning() { }

		/// <summary>As in Unity, a system whose filters all come up empty does not run that frame.</summary>
		internal void Update()
		{
			if (!Inject()) return;
			// running is never set back to false and there is no OnStopRunning, so OnStartRunning
			// fires once per system, while Unity calls OnStopRunning when a system stops and
			// OnStartRunning again when it resumes.
			if (!running) {
				running = true;
				OnStartRunning();
			}
			InternalUpdate();
		}

		internal abstract void InternalUpdate();
		internal EntityManager Manager => world.EntityManager;

		/// <summary>Fills every [Inject] field from the entities as they are now.</summary>
		bool Inject()
		{
			if (injections == null)
				injections = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(f => f.IsDefined(typeof(InjectAttribute)))
					.Select(f => (f, Injector(f.FieldType), f.FieldType.GetField("Length", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
					.ToList();
			bool filters = false, any = false;
			foreach (var i in injections) {
				var value = i.fill();
				i.field.SetValue(this, value);
				if (i.length == null) continue;
				filters = true;
				any |= (int)i.length.GetValue(value) > 0;
			}
			return !filters || any;
		}

		Func<object> Injector(Type type)
		{
			if (type == typeof(EntityManager) || typeof(ComponentSystemBase).IsAssignableFrom(type)) return () => world.GetOrCreateManager(type);
			var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			var all = new List<Type>();
			var none = new List<Type>();
			foreach (var f in fields) {
				var ft = f.FieldType;
				if (ft == typeof(GameObjectArray)) all.Add(typeof(Transform));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(SubtractiveComponent<>)) none.Add(ft.GetGenericArguments()[0]);
				else if (ft.IsGenericType && (ft.GetGenericTypeDefinition() == typeof(ComponentDataArray<>) || ft.GetGenericTypeDefinition() == typeof(ComponentArray<>)))
					all.Add(ft.GetGenericArguments()[0]);
			}
			return () => {
				var em = world.EntityManager;
				var entities = em.Query(all, none);
				var filter = Activator.CreateInstance(type);
				foreach (var f in fields) {
					var ft = f.FieldType;
					if (f.Name == "Length" && ft == typeof(int)) f.SetValue(filter, entities.Length);
					else if (ft == typeof(EntityArray)) f.SetValue(filter, new EntityArray(entities));
					else if (ft == typeof(GameObjectArray)) f.SetValue(filter, new GameObjectArray(em, entities));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() != typeof(SubtractiveComponent<>))
						f.SetValue(filter, Activator.CreateInstance(ft, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { em, entities }, null));
				}
				return filter;
			};
		}
	}

	public abstract class ComponentSystem : ComponentSystemBase
	{
		/// <summary>Played back right after OnUpdate; commands for entities gone by then are skipped.</summary>
		protected EntityCommandBuffer PostUpdateCommands { get; private set; }
		protected abstract void OnUpdate();

		internal override void InternalUpdate()
		{
			PostUpdateCommands = new EntityCommandBuffer();
			OnUpdate();
			PostUpdateCommands.Playback(Manager);
		}
	}

	public abstract class JobComponentSystem : ComponentSystemBase
	{
		protected abstract JobHandle OnUpdate(JobHandle inputDeps);
		/// <summary>
		/// inputDeps is always a default handle and the returned handle is dropped, while Unity
		/// chains handles between systems; jobs here have already finished inside Schedule.
		/// </summary>
		internal override void InternalUpdate() => OnUpdate(default(JobHandle));
	}

	/// <summary>Plays back the command buffers made from it when it updates.</summary>
	public abstract class BarrierSystem : ComponentSystemBase
	{
		readonly List<EntityCommandBuffer> buffers = new List<EntityCommandBuffer>();

		public EntityCommandBuffer CreateCommandBuffer()
		{
			var b = new EntityCommandBuffer();
			buffers.Add(b);
			return b;
		}

		internal override void InternalUpdate()
		{
			foreach (var b in buffers.ToArray()) b.Playback(Manager);
			buffers.Clear();
		}
	}

	public class EntityCommandBuffer
	{
		readonly List<KeyValuePair<Entity, Action<EntityManager>>> commands = new List<KeyValuePair<Entity, Action<EntityManager>>>();

		void Record(Entity e, Action<EntityManager> a) => commands.Add(new KeyValuePair<Entity, Action<EntityManager>>(e, a));

		public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => Record(e, em => em.AddComponentData(e, component));
		public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData =>
			Record(e, em => { if (em.HasComponent<T>(e)) em.SetComponentData(e, component); });
		public void RemoveComponent<T>(Entity e) => Record(e, em => em.RemoveComponent<T>(e));
		public void DestroyEntity(Entity e) => Record(e, em => em.DestroyEntity(e));

		public Concurrent ToConcurrent() => new Concurrent { buffer = this };

		internal void Playback(EntityManager em)
		{
			foreach (var c in commands) if (em.Exists(c.Key)) c.Value(em);
			commands.Clear();
		}

		public struct Concurrent
		{
			internal EntityCommandBuffer buffer;
			/// <summary>
			/// jobIndex is ignored, so commands play back in call order, while Unity sorts
			/// concurrent commands by jobIndex.
			/// </summary>
			public void AddComponent<T>(int jobIndex, Entity e, T component) where T : struct, IComponentData => buffer.AddComponent(e, component);
		}
	}

	[AttributeUsage(AttributeTargets.Field)] public class InjectAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class UpdateBeforeAttribute : Attribute
	{
		public Type SystemType { get; }
		public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class UpdateAfterAttribute : Attribute
	{
		public Type SystemType { get; }
		public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class UpdateInGroupAttribute : Attribute
	{
		public Type GroupType { get; }
		public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
	}

	public struct EntityArray
	{
		readonly Entity[] entities;
		internal EntityArray(Entity[] entities) { this.entities = entities; }
		public Entity this[int index] => entities[index];
	}

	/// <summary>Reads and writes the entity's data at once.</summary>
	public struct ComponentDataArray<T> where T : struct, IComponentData
	{
		readonly EntityManager em;
		readonly Entity[] entities;
		internal ComponentDataArray(EntityManager em, Entity[] entities) { this.em = em; this.entities = entities; }
		public T this[int index]
		{
			get => em.GetComponentData<T>(entities[index]);
			set => em.SetComponentData(entities[index], value);
		}
	}

	public struct ComponentArray<T> where T : Component
	{
		readonly EntityManager em;
		readonly Entity[] entities;
		internal ComponentArray(EntityManager em, Entity[] entities) { this.em = em; this.entities = entities; }
		public T this[int index] => em.GetComponentObject<T>(entities[index]);
	}

	public struct GameObjectArray
	{
		readonly EntityManager em;
		readonly Entity[] entities;
		internal GameObjectArray(EntityManager em, Entity[] entities) { this.em = em; this.entities = entities; }
		public GameObject this[int index] => em.GetComponentObject<Transform>(entities[index]).gameObject;
	}

	/// <summary>In a filter: entities with this component are left out.</summary>
	public struct SubtractiveComponent<T> { }
}
