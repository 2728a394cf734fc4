using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class FCamera : MonoBehaviour
{
	public enum Modes
	{
		None,
		World
	}

	public Modes Mode;

	public float Damping = 0.1f; // Higher is slower
	public float OrthoDamping = 0.25f;

	protected Vector3 mDesiredPosition;

	protected Vector3 mSmoothDampVelocity = Vector3.zero;
	protected float mSmoothOrthoVelocity = 0.0f;

	public float OrthoSizeHorizontal = 4.0f;
	public float OrthoSizeVertical = 5.0f;
	
	protected bool mTransitionToDesiredPosition = false;
	
	public float GetOrthoSize()
	{
		if (Screen.width > Screen.height)
		{
			return OrthoSizeHorizontal;
		}
		else
		{
			return OrthoSizeVertical;
		}
	}

	public void Initialize()
	{
		Mode = Modes.World;
	}
	
	private void Update()
	{
		float dt = Time.deltaTime;
		if (mTransitionToDesiredPosition)
		{
			Vector3 newPos = Vector3.SmoothDamp(transform.position, mDesiredPosition, ref mSmoothDampVelocity, Damping, float.PositiveInfinity, dt);
			transform.position = newPos;

			if ((transform.position - mDesiredPosition).magnitude < 1.0f)
			{
				mTransitionToDesiredPosition = false;
			}
		}
	}

	public void TransitionTo(Vector3 point)
	{
		mDesiredPosition = point;
		mTransitionToDesiredPosition = true;
	}

	public void SetPosition(Vector3 point)
	{
		transform.position = point;
	}
}
