/*
 * Materials registered against a GameObject are destroyed when that object is destroyed.
 * TrackMaterialForCleanup finds or adds the FMaterialCleanup component and hands it the material.
 * The component's OnDestroy then destroys each material it holds.
 */
using UnityEngine;
using System.Collections.Generic;

public class FMaterialCleanup : MonoBehaviour
{
                /// <summary>
                /// A set, so a material registered twice is still destroyed only once.
                /// </summary>
                protected HashSet<Material> mMaterials = new HashSet<Material>();

                public void AddMaterial( Material mat ) {
                                mMaterials.Add( mat );
                }

                public void OnDestroy() {
                                foreach( Material m in mMaterials ) {
                                        Destroy( m );
                                }
                }
}

public static class FMaterialCleanupHelper
{
                /// <summary>
                /// Helper function to ensure a material gets destroyed when the game object
                /// that holds it is destroyed.
                /// </summary>
                /// <param name="gameObj">Game object.</param>
                /// <param name="mat">Mat.</param>
                public static void TrackMaterialForCleanup( this GameObject gameObj, Material mat ) {
                                FMaterialCleanup cleanup = gameObj.GetComponent<FMaterialCleanup>();
                                if( cleanup == null ) {
                                        cleanup = gameObj.AddComponent<FMaterialCleanup>();
                                }
                                cleanup.AddMaterial( mat );
                }

}
