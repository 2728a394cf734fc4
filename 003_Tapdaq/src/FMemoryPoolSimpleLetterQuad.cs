/*
 * FLetterQuad objects are kept on a stack for reuse. Free pushes one back unless the stack is at
 * the cap. Get pops one, or allocates when the stack is empty or FConfigCore.PoolFLetterQuad is
 * off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// This is a basic free-list.  Ones that exceed the maximum allowed in the free list will need to be deleted or nulled out

public class FMemoryPoolSimpleLetterQuad
{
        private const int cMaxPoolItems = 4000;

        private Stack<FLetterQuad> mData = new Stack<FLetterQuad>( cMaxPoolItems );

        /// <summary>
        /// Static, so every instance of this pool updates the same counters.
        /// </summary>
        private static int FreeCount, CreateCount, GetCount, MaxCount, NoFreeCount, FoundCount;

        /// <summary>
        /// No reset and no duplicate check: freeing an object twice lets two Gets return the same
        /// quad.
        /// </summary>
        public void Free( FLetterQuad val ) {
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

        public FLetterQuad Get() {
                if( FConfigCore.PoolFLetterQuad == false ) {
                        return new FLetterQuad();
                }
                ++GetCount;
                if( mData.Count > 0 ) {
                        FLetterQuad val = mData.Pop();
                        if( val != null ) {
                                ++FoundCount;
                                return val;
                        }
                }
                ++CreateCount;
                return new FLetterQuad();
        }
}
