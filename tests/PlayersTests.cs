using System.Linq;
using Rewired;
using TMPro;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class PlayersTests : GameTest
{
	static readonly Color Lime = new Color(0, 1, 0), Blue = new Color(0, 0, 1);

	/// <summary>The level with fixed start spots; its player slots by controller id.</summary>
	static LocalPlayerDataComponent[] Build(int players, int stock = 1)
	{
		var settings = Level.SettingsPrefab();
		settings.GetComponent<GameSettings>().NonRandomStartPosition = true;
		settings.GetComponent<GameSettings>().playerMaxStock = stock;
		Level.Build(players, settings);
		return Object.FindObjectsOfType<LocalPlayerDataComponent>().OrderBy(p => p.ControllerId).ToArray();
	}

	static string[] Banner() => Object.FindObjectOfType<WinnerIndicator>().GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text).ToArray();

	static Color Hex(string hex)
	{
		ColorUtility.TryParseHtmlString("#" + hex, out var c);
		return c;
	}

	[Fact]
	public void SpawnPutsALockedNamedFighterAboveItsSpot()
	{
		var p = Build(1, stock: 3)[0];
		p.Color = Color.red;
		p.OutlineColor = Blue;
		Put(p.gameObject, new Position2D { Value = new float2(2, 1) });
		Frames(1);
		var a = p.Avatar;
		Assert.True(Em.Exists(a));
		Assert.Equal(2, p.remainingLives);
		Assert.Equal(new float2(2, 1), Em.GetComponentData<AwaitingInput>(a).endPosition);
		Assert.Equal(6f, Em.GetComponentData<Position2D>(a).Value.y, 1);
		Assert.Equal(float.PositiveInfinity, Em.GetComponentData<Invincible>(a).TTL);
		Assert.True(Em.HasComponent<InputDisabled>(a) && Em.HasComponent<RecentlyJoined>(a));
		Assert.True(Em.GetComponentData<PlayerColor>(a).Value == Color.red && Em.GetComponentData<PlayerColor>(a).OutlineValue == Blue);
		Assert.Equal(0, Em.GetComponentData<LocalPlayerInput>(a).controllerId);
		Assert.Equal("P1", Em.GetComponentObject<Transform>(a).GetComponent<PlayerSignifier>().playerName);
	}

	[Fact]
	public void CpuSlotsTakeColoursBySlotAndGiveWayToHumans()
	{
		var settings = Level.SettingsPrefab();
		settings.GetComponent<GameSettings>().AIPlayerCount = 6;
		var level = Level.LevelPrefab(1, settings, maxAI: 7);
		level.GetComponent<AddLevelCruft>().aiSpawnerPrefab.GetComponent<AISpawnEnabler>().AIDispsitions.Add(AIDisposition.Helpless);
		Level.Ground();
		Object.Instantiate(level);
		var slots = Object.FindObjectOfType<AISpawnEnabler>().spawners.Select(s => s.GetComponent<LocalPlayerDataComponent>()).ToArray();
		Assert.Equal(new[] { -3, -1, -1, -1, -1, -1, -1 }, slots.Select(s => s.ControllerId));
		Frames(1);
		var colors = CRBootstrap.Settings.PlayerColors;
		Assert.Equal(new[] { true, true, true, true, true, true, false }, slots.Select(s => s.gameObject.activeSelf));
		Assert.True(slots[4].Color == colors[4] && slots[4].OutlineColor == Color.black);
		var outline = colors[8] * 0.5f;
		outline.a = 1;
		Assert.True(slots[5].Color == colors[5] && slots[5].OutlineColor == outline);
		var cpu = Em.GetComponentObject<Transform>(slots[1].Avatar);
		Assert.Equal("CPU", cpu.GetComponent<PlayerSignifier>().playerName);
		Assert.True(Em.HasComponent<AIPlayerComponent>(slots[1].Avatar) && Em.HasComponent<AIInput>(slots[1].Avatar));
		Assert.False(Em.HasComponent<AIInput>(slots[0].Avatar));
		var taken = slots[0].Avatar;
		Frames(1);
		Assert.True(slots[0].ShouldRemove);
		Assert.False(slots[1].ShouldRemove);
		Assert.False(Em.Exists(taken));
	}

	[Fact]
	public void ColorPlayerSystemTintsTheFighterOnce()
	{
		Settings();
		var f = Fighter(0);
		Put(f, new PlayerColor { Value = Color.red, OutlineValue = Blue });
		Frames(1);
		Assert.True(f.GetComponent<AnimatorComponent>().anim.Sprite.color == Color.red);
		Assert.True(f.GetComponent<BlockingSphereComponent>().sprite.color == Color.red);
		Assert.True(f.GetComponent<PlayerOutlineComponent>().color == Blue);
		Assert.True(f.GetComponent<ChargeParticleComponent>().ps.main.startColor.color == new Color(1, 0.7f, 0.7f));
		Assert.True(f.GetComponent<BlastChargeParticleComponent>().ps.main.startColor.gradient.colorKeys[0].color == Color.red);
		Assert.True(Has<PlayerColored>(f));
		Put(f, new PlayerColor { Value = Lime });
		Frames(1);
		Assert.True(f.GetComponent<AnimatorComponent>().anim.Sprite.color == Color.red);
	}

	[Fact]
	public void YuvConversionsRoundTrip()
	{
		var white = Color.white.RGBToYUV();
		Assert.Equal(1f, white.Y, 4);
		Assert.Equal(0f, white.U, 4);
		Assert.Equal(0f, white.V, 4);
		Assert.True(new YUV(0.5f, 0.1f, 0.1f).YUVToRGB() == new Color(0.61398374f, 0.40247497f, 0.703211f));
		var back = new Color(0.2f, 0.6f, 0.9f).RGBToYUV().YUVToRGB();
		Assert.Equal(new[] { 0.2f, 0.6f, 0.9f }, new[] { back.r, back.g, back.b }, (a, b) => Mathf.Abs(a - b) < 0.001f);
	}

	[Fact]
	public void FighterFarOutIsKnockedOutAndRespawnsWithStockLeft()
	{
		var p = Build(1, stock: 2)[0];
		Frames(1);
		var first = p.Avatar;
		var go = Em.GetComponentObject<Transform>(first).gameObject;
		go.transform.position = new Vector3(0, -31, 0);
		Frames(2);
		Assert.Equal(0, Em.GetComponentData<PlayerDeath>(first).ControllerId);
		Assert.Contains(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name == "PlayerDeath(Clone)");
		Frames(155);
		Assert.True(go == null);
		Assert.False(Em.Exists(first));
		Assert.True(Em.Exists(p.Avatar));
		Assert.Equal(0, p.remainingLives);
	}

	[Fact]
	public void GameWonShowsTheWinnerAndFliesTheBannerIn()
	{
		Settings();
		var w = Object.Instantiate(Level.WinnerIndicatorPrefab());
		var name = w.GetComponentsInChildren<TextMeshProUGUI>()[0];
		w.SetActive(false);
		w.SetActive(true);
		CRBootstrap.Settings.GameWon(Color.red, "Red Player");
		Assert.True(CRBootstrap.Settings.gameOver);
		Assert.Equal(new[] { "Red Player", "WINS" }, w.GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
		Assert.True(name.color == Color.red);
		Assert.True(w.GetComponentInChildren<ParticleSystem>().isPlaying);
		Assert.True(name.transform.localPosition.magnitude > 4000);
		Frames(60);
		Assert.True(name.transform.localPosition.magnitude < 0.1f);
	}

	[Fact]
	public void WinnerNamesOf39CharactersOrMoreGetFontSize96()
	{
		Settings();
		var w = Object.Instantiate(Level.WinnerIndicatorPrefab());
		CRBootstrap.Settings.GameWon(Color.red, new string('x', 39));
		Assert.Equal(96f, w.GetComponentsInChildren<TextMeshProUGUI>()[0].fontSize);
	}

	[Fact]
	public void ColorNamerNamesColoursOnlyOnceEnabled()
	{
		var go = new GameObject("ColorNamer");
		go.SetActive(false);
		go.AddComponent<ColorNamer>();
		Assert.Equal("NOT INITIALIZED", ColorNamer.GetName(Color.red));
		go.SetActive(true);
		Assert.Equal("Red", ColorNamer.GetName(Color.red));
		var second = new GameObject().AddComponent<ColorNamer>();
		Frames(1);
		Assert.True(second == null);
		Assert.Equal("Blue", ColorNamer.GetName(Blue));
	}

	[Fact]
	public void ColorNamerSkipsLinesWithoutAName()
	{
		var path = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources", "names.txt");
		var names = System.IO.File.ReadAllText(path);
		System.IO.File.WriteAllText(path, names + "\nFFFFFF\n");
		try {
			new GameObject().AddComponent<ColorNamer>();
			Assert.Equal("Red", ColorNamer.GetName(Color.red));
		} finally {
			System.IO.File.WriteAllText(path, names);
		}
	}

	[Fact]
	public void ColorNamerGivesTheNearestNameWithHueGoingRound()
	{
		new GameObject().AddComponent<ColorNamer>();
		// hue 0.98 is as near Red (FF0000) at 0 as Crimson (DC143C) at 0.97 once hue goes round
		Assert.Equal("Red", ColorNamer.GetName(Hex("FF001A")));
	}

	[Theory]
	[InlineData(0, "0000FF", "Red and Blue Player")]
	[InlineData(-3, "000000", "Red CPU")]
	public void LastOneStandingForTwoFramesWins(int winnerId, string outline, string text)
	{
		var p = Build(2);
		p[0].ControllerId = winnerId;
		p[0].Color = Color.red;
		p[0].OutlineColor = Hex(outline);
		Frames(1);
		Em.AddComponentData(p[1].Avatar, new PlayerDeath());
		Frames(1);
		Assert.False(CRBootstrap.Settings.gameOver);
		Frames(1);
		Assert.True(CRBootstrap.Settings.gameOver);
		Assert.Equal(new[] { text, "WINS" }, Banner());
	}

	[Fact]
	public void RemovedPlayersAvatarIsDestroyedAndHoldsTheWinBackAFrame()
	{
		var p = Build(3);
		p[0].Color = Color.red;
		Frames(1);
		var removed = p[1].Avatar;
		var go = Em.GetComponentObject<Transform>(removed).gameObject;
		p[1].ShouldRemove = true;
		p[1].isPlaying = false; // its controller had left
		Em.AddComponentData(p[2].Avatar, new PlayerDeath());
		Frames(1);
		Assert.False(Em.Exists(removed));
		Assert.Equal(100000f, go.transform.position.x);
		Frames(1);
		Assert.True(go == null);
		Assert.False(CRBootstrap.Settings.gameOver);
		Frames(1);
		Assert.Equal(new[] { "Red Player", "WINS" }, Banner());
	}

	[Theory]
	[InlineData(1)]
	[InlineData(2)]
	public void NoWinWithoutAnEliminatedRival(int players)
	{
		var p = Build(players, stock: 2);
		Frames(1);
		// The rival's controller leaves with a life left.
		ReInput.players.GetPlayer(1).isPlaying = false;
		Frames(10);
		Assert.False(CRBootstrap.Settings.gameOver);
		Assert.True(Em.Exists(p[0].Avatar));
	}

	[Theory]
	[InlineData(30, "", 0)]
	[InlineData(60, "Lime Player", 2)]
	public void LateJoinerGetsTheBannerAndLiftsStock(int joinFrame, string banner, int lives)
	{
		var p = Build(2, stock: 3);
		p[1].Color = Lime;
		ReInput.players.GetPlayer(1).isPlaying = false;
		Frames(1);
		p[0].remainingLives = 0;
		Frames(joinFrame - 1);
		ReInput.players.GetPlayer(1).isPlaying = true;
		Frames(1);
		Assert.True(Em.Exists(p[1].Avatar));
		Assert.Equal(banner, Banner()[0]);
		Assert.Equal(lives, p[0].remainingLives);
	}
}
