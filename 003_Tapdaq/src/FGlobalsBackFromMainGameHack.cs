using UnityEngine;

/// <summary>
/// Util functions
/// </summary>
public static class FGlobalsBackFromMainGameHack
{
	public static bool Paused = false;
	public static float GameSpeed = 1.0f;
}
