/*
 * Keychain stub: Available reports false, setters discard their input and getters return null.
 */
using UnityEngine;

public class FKeychain {
	public static bool Available {
		get {
			return false;
		}
	}

	public static void SetString(string key, string val, bool compressed = false) {
	}
	
	/// <summary>
	/// Returns null whatever the key or compressed flag.
	/// </summary>
	public static string GetString(string key, bool compressed = false) {
		return null;
	}

	public static void SetBytes(string key, byte[] bytes) {
		return;
	}
	
	public static byte[] GetBytes(string key) {
		return null;
	}
}
