/*
 * Models one damageable part owned by an FDamageable. Damage spawns its gibs, switches its own
 * GameObject on or off according to EnableMode and turns on an optional extra object. Undamage
 * reverses those activation changes without spawning anything. The two optional colors set through
 * SetXform1 and SetXform2 are passed to the gib spawn. LaunchFromPosition gives FDamageable the
 * point it tests against the camera direction.
 */
using UnityEngine;

/// <summary>
/// FDamageablePoint represents a damage point that can be selected at random and damaged on a 
/// FDamageable object.
/// </summary>
public class FDamageablePoint : MonoBehaviour
{
    public EnableModes EnableMode;

    public enum EnableModes
    {
        None,
        DisableWhenDamaged,
        EnableWhenDamaged
    };

    public FGibInfo GibsWhenDamaged;

    public GameObject EnableObjectWhenDamaged;

    public Color? XformColor1
    {
        get;
        set;
    }

    public Color? XformColor2
    {
        get;
        set;
    }

    /// <summary>
    /// Uses the gib launch transform when one is set, otherwise this object's own position.
    /// </summary>
    public Vector3 LaunchFromPosition
    {
        get
        {
            if (GibsWhenDamaged != null && GibsWhenDamaged.LaunchFrom != null)
            {
                return GibsWhenDamaged.LaunchFrom.position;
            }

            return transform.position;
        }
    }

    /// <summary>
    /// Damages this point by deactivating/activating, spawns the gibs if any.
    /// </summary>
    public void Damage()
    {
        // Gibs are spawned before this object may be deactivated below, with this GameObject
        // passed as the source.
        GibsWhenDamaged.SpawnGibs(gameObject, null, Vector3.forward, XformColor1, XformColor2);

        if (EnableMode == EnableModes.DisableWhenDamaged)
        {
            gameObject.SetActive(false);
        }
        else if (EnableMode == EnableModes.EnableWhenDamaged)
        {
            gameObject.SetActive(true);
        }

        if (EnableObjectWhenDamaged != null)
        {
            EnableObjectWhenDamaged.SetActive(true);
        }
    }

    /// <summary>
    /// Puts this damage point back into an idle state.
    /// </summary>
    public void Undamage()
    {
        // In None mode this object's active state is left alone, and only the extra object is
        // switched.
        if (EnableMode == EnableModes.DisableWhenDamaged)
        {
            gameObject.SetActive(true);
        }
        else if (EnableMode == EnableModes.EnableWhenDamaged)
        {
            gameObject.SetActive(false);
        }

        if (EnableObjectWhenDamaged != null)
        {
            EnableObjectWhenDamaged.SetActive(false);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (GibsWhenDamaged != null && GibsWhenDamaged.HasGibs)
        {
            GibsWhenDamaged.DrawSpawnGizmo(gameObject);
        }
    }

    public void SetXform1(Color? color)
    {
        XformColor1 = color;
    }

    public void SetXform2(Color? color)
    {
        XformColor2 = color;
    }
}
