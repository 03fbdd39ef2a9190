using System.Linq;
using Unity.Entities;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene with a fresh ECS world, and runs frames through the engine loop.
/// The level's prefabs come from the example's Level, as the game's scene would hold them.
/// </summary>
public abstract class GameTest
{
	protected GameTest()
	{
		Engine.Reset();
	}

	protected static EntityManager Em => World.Active.GetOrCreateManager<EntityManager>();

	protected static Entity E(GameObject go) => go.GetComponent<GameObjectEntity>().Entity;

	protected static void Frames(int n) => Engine.Run(n);

	/// <summary>The level's GameSettings, awake in the scene (CRBootstrap.Settings).</summary>
	protected static GameSettings Settings() => Object.Instantiate(Level.SettingsPrefab()).GetComponent<GameSettings>();

	/// <summary>A fighter from the level's player prefab, standing at x on the ground (which this also makes).</summary>
	protected static GameObject Fighter(float x, float y = 0.5f)
	{
		if (Object.FindObjectOfType<BoxCollider2D>() == null) Level.Ground();
		return Object.Instantiate(CRBootstrap.Settings.PlayerPrefab, new Vector3(x, y, 0), Quaternion.identity);
	}

	protected static T Data<T>(GameObject go) where T : struct, IComponentData => Em.GetComponentData<T>(E(go));
	protected static void Put<T>(GameObject go, T value) where T : struct, IComponentData => Em.AddComponentData(E(go), value);
	protected static bool Has<T>(GameObject go) => Em.HasComponent<T>(E(go));

	protected static readonly Vector2 Right = new Vector2(1, 0);
	protected static PlayerInput.ButtonState B(PlayerInput.ButtonState.State s, float held = 0) => new PlayerInput.ButtonState { state = s, heldTime = held };
	/// <summary>Live entities holding T, found by index (attack entities have no GameObject).</summary>
	protected static Entity[] All<T>() => Enumerable.Range(1, 2000).Select(i => new Entity { Index = i, Version = 1 }).Where(e => Em.HasComponent<T>(e)).ToArray();
}
