/*
 * Bobs the object back and forth along its own forward axis around its start position, covering
 * Distance from one end to the other.
 */
using UnityEngine;

public class HackMotion : MonoBehaviour
{
	public float Distance = 1.0f;

	protected Vector3 StartPos;
	protected float Offset;

	public HackMotion()
	{
	}

	private void Start()
	{
		StartPos = gameObject.transform.position;
		// A random phase keeps several copies from moving in step; the real-time clock used below
		// ignores the time scale.
		Offset = FRandom.Generic.RangeFloat(0f, 2f);
	}

	private void Update()
	{
		gameObject.transform.position = StartPos + (Distance * 0.5f * gameObject.transform.forward) * Mathf.Sin(Offset + Time.realtimeSinceStartup);
	}

}
