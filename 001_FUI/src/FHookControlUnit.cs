using UnityEngine;

// The swinging player body. Registers with the world when the level wakes; the world's page
// grabs and releases hooks through it. The body moves itself each fixed step from its
// Rigidbody2D velocity under gravity, held within rope length of the hook it is attached to.
[RequireComponent(typeof(Rigidbody2D))]
public class FHookControlUnit : MonoBehaviour
{
    public Vector2 Gravity = new Vector2(0.0f, -9.81f);

    // Pop out of the vent when the game starts
    public Vector2 StartVelocity = new Vector2(0.0f, 6.0f);

    public string LoseAnim = "Lose01";

    // Hidden when gibbed
    public GameObject Model;
    public FGibInfo GibInfo;

    // Set by cannons; stops the idle timer
    public bool IsInCannon { get; set; }

    public FHook AttachedToHook { get; protected set; }

    protected Rigidbody2D mBody;
    protected LineRenderer mRopeLine;
    protected float mRopeLength;
    protected bool mStarted;
    protected bool mGibbed;

    public void Awake()
    {
        mBody = GetComponent<Rigidbody2D>();
        mRopeLine = GetComponentInChildren<LineRenderer>();

        if (FApp.HookWorld != null)
        {
            FApp.HookWorld.RegisterControlUnit(this);
        }
    }

    public void FixedUpdate()
    {
        if (!mStarted || mGibbed || !mBody.simulated || mBody.isKinematic)
        {
            return;
        }

        float deltaTime = Time.deltaTime;

        Vector2 vel = mBody.velocity + Gravity * deltaTime;
        Vector3 pos = transform.position + (Vector3)(vel * deltaTime);

        if (AttachedToHook != null)
        {
            Vector3 hookPos = AttachedToHook.transform.position;
            Vector2 fromHook = new Vector2(pos.x - hookPos.x, pos.y - hookPos.y);
            float dist = fromHook.magnitude;
            if (dist > mRopeLength && dist > 0.0f)
            {
                // Taut rope: back onto the circle, and drop the outward part of the velocity
                Vector2 dir = fromHook / dist;
                pos.x = hookPos.x + dir.x * mRopeLength;
                pos.y = hookPos.y + dir.y * mRopeLength;

                float outward = Vector2.Dot(vel, dir);
                if (outward > 0.0f)
                {
                    vel -= outward * dir;
                }
            }
        }

        transform.position = pos;
        mBody.velocity = vel;
    }

    public void LateUpdate()
    {
        if (mRopeLine == null)
        {
            return;
        }

        if (AttachedToHook == null)
        {
            mRopeLine.positionCount = 0;
            return;
        }

        mRopeLine.positionCount = 2;
        mRopeLine.SetPosition(0, transform.position);
        mRopeLine.SetPosition(1, AttachedToHook.transform.position);
    }

    public bool IsRopeEnabled()
    {
        return AttachedToHook != null;
    }

    public Vector3 GetVelocity()
    {
        return mBody.velocity;
    }

    public void EnableRope(FHook hook)
    {
        AttachedToHook = hook;
        mRopeLength = Vector2.Distance(transform.position, hook.transform.position);
    }

    public void DisableRope(bool stopBody)
    {
        AttachedToHook = null;

        if (stopBody)
        {
            mBody.velocity = Vector2.zero;
        }
    }

    public void StartGame()
    {
        mStarted = true;
        mBody.velocity = StartVelocity;
    }

    public void PlayAnimation(string animName)
    {
        Animator animator = GetComponentInChildren<Animator>();
        if (animator != null)
        {
            animator.CrossFadeInFixedTime(Animator.StringToHash(animName), 0.2f);
        }
    }

    public void PlayLoseAnim()
    {
        PlayAnimation(LoseAnim);
    }

    public void Gib()
    {
        if (mGibbed)
        {
            return;
        }

        mGibbed = true;
        DisableRope(true);

        if (GibInfo != null && GibInfo.HasGibs)
        {
            GibInfo.SpawnGibs(gameObject, null, Vector3.up, null, null);
        }

        if (Model != null)
        {
            Model.SetActive(false);
        }
    }
}
