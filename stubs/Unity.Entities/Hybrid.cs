// Stand-in for Unity's hybrid ECS: GameObjectEntity and ComponentDataWrapper, which put a GameObject's
// components on an entity while it is enabled.
using Unity.Entities;

namespace Unity.Entities
{
	/// <summary>
	/// Makes the GameObject's entity when enabled: each wrapper's value as data, every other component
	/// (Transform included) as an object component. The entity is destroyed when disabled.
	/// </summary>
	public class GameObjectEntity : UnityEngine.MonoBehaviour
	{
		public Entity Entity { get; private set; }

		void OnEnable()
		{
			var em = World.Active.GetOrCreateManager<EntityManager>();
			Entity = em.CreateEntity();
			foreach (var c in GetComponents<UnityEngine.Component>()) {
				if (c is IComponentDataWrapper w) w.AddTo(em, Entity);
				else if (c != this) em.AddComponentObject(Entity, c);
			}
		}

		void OnDisable()
		{
			World.Active.GetOrCreateManager<EntityManager>().DestroyEntity(Entity);
			Entity = default(Entity);
		}
	}

	internal interface IComponentDataWrapper
	{
		void AddTo(EntityManager em, Entity entity);
	}
}

namespace UnityEngine
{
	/// <summary>Carries one component's data on a GameObject; once the GameObject has an entity, Value is that entity's data.</summary>
	public class ComponentDataWrapper<T> : MonoBehaviour, IComponentDataWrapper where T : struct, IComponentData
	{
		[SerializeField] T m_SerializedData;

		public T Value
		{
			get
			{
				var em = World.Active.GetOrCreateManager<EntityManager>();
				var e = Entity;
				return em.HasComponent<T>(e) ? em.GetComponentData<T>(e) : m_SerializedData;
			}
			set
			{
				m_SerializedData = value;
				var em = World.Active.GetOrCreateManager<EntityManager>();
				if (em.Exists(Entity)) em.AddComponentData(Entity, value);
			}
		}

		Entity Entity
		{
			get
			{
				var goe = GetComponent<GameObjectEntity>();
				return goe == null ? default(Entity) : goe.Entity;
			}
		}

		void IComponentDataWrapper.AddTo(EntityManager em, Entity entity) => em.AddComponentData(entity, m_SerializedData);
	}
}
