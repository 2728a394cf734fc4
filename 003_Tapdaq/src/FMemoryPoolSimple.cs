/*
 * A capped generic free list, plus GameObject extensions that fade the alpha of a hierarchy
 * through FMaterialPropertyHelper. The pool hands out a popped instance or a new one, and takes
 * objects back up to 4000. The extensions get or add the helper and configure its Alpha property.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// This is a basic free-list.  Ones that exceed the maximum allowed in the free list will need to be deleted or nulled out

public class FMemoryPoolSimple<T> where T : class, new()
{
        private const int cMaxPoolItems = 4000;

        private Stack<T> mData = new Stack<T>();

        /// <summary>
        /// Static, so these counters exist per closed type T and are shared by every pool of that
        /// T.
        /// </summary>
        private static int FreeCount, CreateCount, GetCount, MaxCount, NoFreeCount, FoundCount;

        /// <summary>
        /// Nothing checks for duplicates. An object must not be freed twice, or two Gets could
        /// return the same instance.
        /// </summary>
        public void Free( T val ) {
                if( val == null ) {
                        return;
                }
                if( mData.Count < cMaxPoolItems ) {
                        mData.Push( val );
                        ++FreeCount;
                        MaxCount = Math.Max( MaxCount, mData.Count );
                }
                else {
                        ++NoFreeCount;
                }
        }

        /// <summary>
        /// With FConfigCore.PoolFLetterQuad off, this always allocates and leaves the stack and
        /// counters untouched. A popped object comes back in the state it was freed in; nothing
        /// here resets it.
        /// </summary>
        public T Get() {
                if( FConfigCore.PoolFLetterQuad == false ) {
                        return new T();
                }
                ++GetCount;
                if( mData.Count > 0 ) {
                        T val = mData.Pop();
                        if( val != null ) {
                                ++FoundCount;
                                return val;
                        }
                }
                ++CreateCount;
                return new T();
        }

        /// <summary>
        /// Stops at count or at the cap, whichever comes first. With 3990 stored, Fill() adds only
        /// 10.
        /// </summary>
        public void Fill( int count = cMaxPoolItems ) {
                for( int i = 0; i < count && mData.Count < cMaxPoolItems; ++i ) {
                        T val = new T();
                        mData.Push( val );
                }
                MaxCount = Math.Max( MaxCount, mData.Count );
        }
}

public static class FMaterialPropertyHelperExtensions
{
        public static void FadeAlphaRecursive( this GameObject gameObject, float duration, float initialAlpha, float finalAlpha ) {
                FMaterialPropertyHelper helper = FUtil.GetOrCreateComponent<FMaterialPropertyHelper>( gameObject );
                // Alpha is set first so the fade starts from initialAlpha rather than from the
                // current value.
                helper.Alpha = initialAlpha;
                // floatProp names the property by string, so it must match
                // FMaterialPropertyHelper.Alpha.
                Go.to( helper, duration, new GoTweenConfig().floatProp( "Alpha", finalAlpha ) );
        }

        public static void FadeAlphaRecursiveAndDisable( this GameObject gameObject, float duration, float finalAlpha ) {
                FMaterialPropertyHelper helper = FUtil.GetOrCreateComponent<FMaterialPropertyHelper>( gameObject );
                var tween = Go.to( helper, duration, new GoTweenConfig().floatProp( "Alpha", finalAlpha ) );
                // Deactivates the whole GameObject once the configured change completes.
                tween.setOnCompleteHandler( ( x ) => {
                        gameObject.SetActive( false );
                } );
        }

        public static void FadeAlphaRecursive( this GameObject gameObject, float duration, float finalAlpha ) {
                FMaterialPropertyHelper helper = FUtil.GetOrCreateComponent<FMaterialPropertyHelper>( gameObject );
                Go.to( helper, duration, new GoTweenConfig().floatProp( "Alpha", finalAlpha ) );
        }

        public static void StopAllMaterialHelperTweens( this GameObject gameObject ) {
                // Returns without adding the helper if it is missing.
                FMaterialPropertyHelper helper = gameObject.GetComponent<FMaterialPropertyHelper>();
                if( helper == null ) {
                        return;
                }
                Go.killAllAbstractTweensWithTarget( helper );
        }


}
