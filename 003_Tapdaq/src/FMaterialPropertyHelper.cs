using UnityEngine;

/// <summary>
/// Add this to any sub-GameObject hierarchy to be able to animate properties of its materials,
/// for example, fade a text object in.
/// </summary>
public class FMaterialPropertyHelper : MonoBehaviour
{
        public bool AffectTrailsAndParticles = true;
        public bool AffectProjectors = true;

        public float Alpha {
                get {
                        Color? col = gameObject.GetMaterialColorRecursive( "_Color", true );
                        if( !col.HasValue ) {
                                return 1f;
                        }
                        return col.Value.a;
                }
                set {
                        gameObject.SetAlphaRecursive( value, AffectTrailsAndParticles, AffectProjectors );
                }
        }

        public void OnDestroy() {
                Go.killAllAbstractTweensWithTarget( this );
        }
}
