/*
 * Stays alive across scene loads and, after the camera it is attached to finishes rendering, calls
 * Futile.Instance.Render.
 */
using UnityEngine;

/// <summary>
/// This is an internal Unity script attached to the game object that renders the game.  It doesn't have any use to users of Futile.
/// </summary>
public class FutileRender : MonoBehaviour
{
	public FutileRender() {}

	public void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
	}

	public void OnPostRender()
	{
        Futile.Instance.Render();
	}
}
