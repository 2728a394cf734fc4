/*
 * Moves its GameObject from where Init finds it to FinalPosition along a parabola over FlightTime
 * seconds. x and z move at constant speed, while y uses a launch speed and gravity solved so the
 * arc peaks at MaxHeight. Update advances the arc each frame, snaps to the end when time runs out,
 * then either removes this component or just stops.
 */
using UnityEngine;

public class FParabolicMotion:MonoBehaviour {
	public bool DestroyWhenDone = true;
	public bool InitOnStart = true;

	protected Vector3 mInitialPosition;
	public Vector3 FinalPosition;
	
	public float MaxHeight;
	public float FlightTime;
	public float CollectableDelay;

    /// <summary>
    /// True at once when there is no delay, otherwise only after the flight has run
    /// CollectableDelay seconds.
    /// </summary>
    public bool IsCollectable { get { return ((CollectableDelay < FMath.Epsilon) || (mTime >= CollectableDelay)); } }

	protected Vector3 mInitialVelocity;
	
	protected float mTime;
	protected float mGravity;
	protected bool mActive = false;

	public GameObject AutoMagnetTarget;
	public bool MobMode = false;

	//--------------------------------------------------------------------------
	
	void Start () {
		if(InitOnStart) {
			Init ();
		}
	}
	
	//--------------------------------------------------------------------------

	public void Init () {
		mInitialPosition = gameObject.transform.position;
		
		// if the max height is less than the final height or initial height set it to the highest
		if(MaxHeight < FinalPosition.y) {
			MaxHeight = FinalPosition.y;
		}
		
		// if the max height is less than the final height or initial height set it to the highest
		if(MaxHeight < mInitialPosition.y) {
			MaxHeight = mInitialPosition.y;
		}
		
		if(FlightTime > 0.001f) {
			float vx = (FinalPosition.x - mInitialPosition.x) / FlightTime;
			
			// With rise r = MaxHeight - start y and drop d = MaxHeight - final y, vy = 2(r +
			// sqrt(r·d)) / T. For example, start y 0, end y 0, peak 4 and T 2 give vy 8 and
			// gravity 8, peaking at t = 1 and landing at t = 2.
			float vy = 2*(Mathf.Sqrt((MaxHeight-FinalPosition.y) * (MaxHeight-mInitialPosition.y)) + MaxHeight - mInitialPosition.y)/FlightTime;
			
			float vz = (FinalPosition.z - mInitialPosition.z) / FlightTime;
			
			mInitialVelocity = new Vector3(vx, vy, vz);
			
			float rise = MaxHeight - mInitialPosition.y;
			if(rise > 0.001f) {
				// Chosen so the vertical speed reaches zero exactly at height MaxHeight.
				mGravity = 0.5f*vy*vy/rise;
			}
			else {
				// When the start is already the peak, vy is about zero, and this gravity drops the
				// object from start y to final y in exactly FlightTime.
				mGravity = 2*(mInitialPosition.y - FinalPosition.y)/(FlightTime*FlightTime);
			}
		}
		else {
			mInitialPosition = Vector3.zero;
			// A flight of 0.001 seconds or less jumps straight to the end; the first Update then
			// finishes it.
			gameObject.transform.position = FinalPosition;
		}
		
		mTime = 0.0f;
		
		mActive = true;
	}
	
	//--------------------------------------------------------------------------
	
	void Update () {
		if(!mActive) {
			return;
		}
		
		float dt = Time.deltaTime;
		
		mTime += dt;
		
		if(mTime >= FlightTime) {
			gameObject.transform.position = FinalPosition;
			
			if(DestroyWhenDone) {
				// Removes only this component; the GameObject stays at FinalPosition.
				Destroy (this);
			}
			else {
				mActive = false;
			}
			return;
		}

		float xn = (mInitialPosition.x + (mTime * mInitialVelocity.x));
		// Standard projectile height: start plus launch speed times t minus half gravity times t
		// squared.
		float yn = (mInitialPosition.y + (mTime * mInitialVelocity.y)) - (0.5f*mGravity*mTime*mTime);
		float zn = (mInitialPosition.z + (mTime * mInitialVelocity.z));
		
		Vector3 newPos = new Vector3(xn, yn, zn);
		
		gameObject.transform.position = newPos;
	}
}
