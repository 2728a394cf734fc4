/*
 * Debug messages of the program's own code, passed to the engine log.
 */
using UnityEngine;

public static class FDebug
{
    public static void Error(string message)
    {
        Debug.LogError(message);
    }
}
