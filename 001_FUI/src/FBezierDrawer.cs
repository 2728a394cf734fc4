/*
 * Draws an animated cubic Bezier arc with a LineRenderer, from a point tied to this object to a
 * fixed or tracked end point. Draw stores the four control points and the timer. Each Update
 * recomputes the two inner control points, redraws, then narrows the line width and grows the
 * shown segment count from the elapsed time. When the timer reaches zero it clears the line. The
 * renderer comes from Init, which Start calls, so drawing needs Start to have run.
 */
using UnityEngine;


[RequireComponent(typeof(LineRenderer))]
public class FBezierDrawer : MonoBehaviour
{
	protected const float cMaxLineWidth = 0.15f;
	protected const float cMinLineWidth = 0.0f;
	protected const int cSegmentCount = 50;

	/// <summary>
	/// Lifts the start point and a tracked end point one unit above their sources.
	/// </summary>
	protected static readonly Vector3 cDefaultOffset = new Vector3(0.0f, 1.0f, 0.0f);


	protected LineRenderer mLineRenderer = null;

	/// <summary>
	/// Control point 0 holds an offset from this object, not a world point, so the start follows
	/// the object as it moves.
	/// </summary>
	protected Vector3 mStartPoint
	{
		get
		{
			if (mControlPoints.Length == 0)
			{
				return Vector3.zero;
			}

			return transform.position + mControlPoints[0] + cDefaultOffset;
		}
	}

	protected Vector3 mOriginOffset = Vector3.zero;
	protected Vector3[] mControlPoints = null;
	protected Transform mEndPointTracker = null;

	protected float mMidpointHeight = 0.0f;

	// Have we done the one-time init so far?
	protected bool mInitialized = false;

	protected float mTimer = 0.0f;
	protected float mStartTime = 0.0f;

	/// <summary>
	/// Count of line vertices drawn, from 0 to cSegmentCount; Draw resets it to 1.
	/// </summary>
	protected int mSegmentsToShow = 1;

	// ------------------------------------------------------------------------
	// ------------------------------------------------------------------------
	private void Start()
	{
		Init();
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Called by us once.
	/// </summary>
	public void Init()
	{
		if (mInitialized)
		{
			return;
		}
		mInitialized = true;

		if (mLineRenderer == null)
		{
			mLineRenderer = gameObject.GetOrCreateComponent<LineRenderer>();
			mLineRenderer.widthMultiplier = 0.2f;
		}
	}


	// ------------------------------------------------------------------------
	// ------------------------------------------------------------------------
	private void Update()
	{
		// Also stops drawing after Clear, which nulls the control points.
		if (mControlPoints == null || mControlPoints.Length < 4)
		{
			return;
		}

		// A tracked end point gets the default offset added; a Vector3 end passed to Draw does
		// not.
		if (mEndPointTracker != null)
		{
			mControlPoints[3] = mEndPointTracker.position + cDefaultOffset;
		}

		// Inner points sit a quarter of the way in from each end and are raised by the midpoint
		// height. Example: start (0,1,0), end (4,1,0) and height 2 give (1,3,0) and (3,3,0).
		Vector3 offset = mControlPoints[3] - mStartPoint;
		mControlPoints[1] = mStartPoint + (offset * 0.25f) + (Vector3.up * mMidpointHeight);
		mControlPoints[2] = mControlPoints[3] - (offset * 0.25f) + (Vector3.up * mMidpointHeight);

		// Draws with the segment count from the previous frame, because it is recomputed below.
		DoDraw();

		// Goes from 0 when the timer equals its start value to 1 when it reaches zero, so this is
		// the fraction elapsed.
		float percentRemaining = Mathf.InverseLerp(mStartTime, 0.0f, mTimer);
		mLineRenderer.widthMultiplier = GoEaseQuadratic.EaseOut((1.0f - percentRemaining), cMinLineWidth, cMaxLineWidth, 1.0f);
		// Lerp clamps its factor, so all 50 segments show once a fifth of the time has passed.
		// Example: time 2 s, 0.2 s elapsed gives a fraction of 0.1, so Lerp(0, 50, 0.5) gives 25.
		mSegmentsToShow = (int)Mathf.Lerp(0, cSegmentCount, (percentRemaining * 5.0f));

		// Clearing happens before the decrement, so the arc's last frame is drawn at timer zero.
		if (mTimer <= 0)
		{
			Clear();
		}

		mTimer -= Time.deltaTime;
	}


	// ------------------------------------------------------------------------
	/// <summary>
	/// The target position is assumed to be world position.
	/// Optionally pass both the starting and ending world positions.
	/// </summary>
	public void Draw(Vector3 offsetFromOrigin, float midPointHeight, Vector3 endPoint, float time)
	{
		// Slots 1 and 2 are placeholders that Update overwrites each frame.
		mControlPoints = new Vector3[] {
			offsetFromOrigin,
			Vector3.zero,
			Vector3.zero,
			endPoint
		};

		mMidpointHeight = midPointHeight;

		mStartTime = time;
		mTimer = time;
		mSegmentsToShow = 1;

		mEndPointTracker = null;
	}


	// ------------------------------------------------------------------------
	/// <summary>
	/// The target position is assumed to be world position.
	/// Optionally pass both the starting and ending world positions.
	/// </summary>
	public void Draw(Vector3 offsetFromOrigin, float midPointHeight, Transform endPoint, float time)
	{
		Draw(offsetFromOrigin, midPointHeight, endPoint.position, time);

		// Set after the overload call, because that call resets the tracker to null.
		mEndPointTracker = endPoint;
	}


	// ------------------------------------------------------------------------
	protected void DoDraw()
	{
		if (mControlPoints == null || mControlPoints.Length < 4)
		{
			return;
		}

		mLineRenderer.positionCount = mSegmentsToShow;

		// t runs from 1/50 to mSegmentsToShow/50, so t = 0 is never a vertex and the full curve
		// ends exactly at t = 1.
		for (int i = 1; i <= mSegmentsToShow; i++)
		{
			float paramT = (float)i / cSegmentCount;
			Vector3 newPosition = CalculateCubicBezierPoint(paramT, mStartPoint, mControlPoints[1], mControlPoints[2], mControlPoints[3]);
			mLineRenderer.SetPosition(i - 1, newPosition);
		}
	}


	// ------------------------------------------------------------------------
	public void Clear()
	{
		mControlPoints = null;
		mLineRenderer.positionCount = 0;

		mEndPointTracker = null;
	}

	
	// ------------------------------------------------------------------------
	/// <summary>
	/// Eval a bezier curve at paramT (0 to 1)
	/// </summary>
	protected Vector3 CalculateCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		float u = 1 - t;
		float tt = t * t;
		float uu = u * u;
		float uuu = uu * u;
		float ttt = tt * t;

		// Standard Bernstein form of a cubic Bezier, with weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2
		// and t^3.
		Vector3 p = uuu * p0 + 3 * uu * t * p1 + 3 * u * tt * p2 + ttt * p3;
		return p;
	}
}
