/// <summary>
/// The one way every script reaches the level's settings; GameSettings sets it in Awake.
/// </summary>
public static class CRBootstrap
{
	public static GameSettings Settings;
}
