using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	[Fact]
	public void AddLevelCruftMakesTheLevelOnceAndSpreadsPlayers()
	{
		Level.Build(4);
		Frames(1);
		Assert.NotNull(CRBootstrap.Settings);
		Assert.Single(Object.FindObjectsOfType<PlayerSpawnerComponent>());
		Assert.Single(Object.FindObjectsOfType<AISpawnEnabler>());
		var xs = Object.FindObjectsOfType<LocalPlayerDataComponent>().OrderBy(p => p.ControllerId).Select(p => p.transform.position.x);
		Assert.Equal(new[] { -3.5f, -1.75f, 0f, 1.75f }, xs);
	}
}
