/*
 * Marks a spot on an object that can be hit from chosen sides. When it takes damage, it spawns
 * gibs and an optional named impact effect at its position.
 */
using UnityEngine;

public class FImpactPoint : MonoBehaviour
{
    public bool Front;
    public bool Back;
    public bool Left;
    public bool Right;
    public FGibInfo GibInfo;
    public string ImpactFX;

    /// <summary>
    /// Each side flag accepts one incoming direction: Front takes Right, Back takes Left, Left
    /// takes Up and Right takes Down.
    /// </summary>
    public bool IsValidForDirection( Cardinal incomingDirection )
    {
        if( Front && incomingDirection == Cardinal.Right )
            return true;

        if( Back && incomingDirection == Cardinal.Left )
            return true;

        if( Left && incomingDirection == Cardinal.Up )
            return true;

        if( Right && incomingDirection == Cardinal.Down )
            return true;

        return false;
    }

    public void TookDamage()
    {
        GibInfo.SpawnGibs( gameObject, null, transform.forward );

        FImpactEffect fx = FImpactEffectManager.GetImpactEffect( ImpactFX );
        if( fx != null )
        {
            fx.SpawnAtPosition( transform.position );
        }    	
    }
}
