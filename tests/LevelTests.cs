using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	[Fact]
	public void AddLevelCruftMakesTheLevelOnceAndSpreadsPlayersOverTheirStartSpots()
	{
		var settings = Level.SettingsPrefab();
		settings.GetComponent<GameSettings>().NonRandomStartPosition = true;
		Level.Build(4, settings);
		Frames(1);
		Assert.NotNull(CRBootstrap.Settings);
		Assert.Single(Object.FindObjectsOfType<PlayerSpawnerComponent>());
		Assert.Single(Object.FindObjectsOfType<AISpawnEnabler>());
		var players = Object.FindObjectsOfType<LocalPlayerDataComponent>().OrderBy(p => p.ControllerId).ToArray();
		Assert.Equal(new[] { -3.5f, -1.75f, 0f, 1.75f }, players.Select(p => p.transform.position.x));
		Assert.Equal(new[] { -3.5f, -1.75f, 0f, 1.75f }, players.Select(p => Em.GetComponentObject<Transform>(p.Avatar).position.x));
	}
}
