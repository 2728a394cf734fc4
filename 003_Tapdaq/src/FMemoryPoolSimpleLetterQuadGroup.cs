/*
 * FLetterQuadGroup objects are reused through a capped stack. Get pops a stored group or creates
 * one, and it always creates one when FConfigCore.PoolFLetterQuad is off. Free stores a group
 * unless the stack is full.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

// This is a basic free-list.  Ones that exceed the maximum allowed in the free list will need to be deleted or nulled out

public class FMemoryPoolSimpleLetterQuadGroup
{
        private const int cMaxPoolItems = 4000;

        private Stack<FLetterQuadGroup> mData = new Stack<FLetterQuadGroup>( cMaxPoolItems );

        /// <summary>
        /// Static counters shared by all instances of this pool.
        /// </summary>
        private static int FreeCount, CreateCount, GetCount, MaxCount, NoFreeCount, FoundCount;

        /// <summary>
        /// Stored groups keep their state, and nothing rejects a group freed twice, so such a group
        /// could be handed out twice.
        /// </summary>
        public void Free( FLetterQuadGroup val ) {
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

        public FLetterQuadGroup Get() {
                if( FConfigCore.PoolFLetterQuad == false ) {
                        return new FLetterQuadGroup();
                }
                ++GetCount;
                if( mData.Count > 0 ) {
                        FLetterQuadGroup val = mData.Pop();
                        if( val != null ) {
                                ++FoundCount;
                                return val;
                        }
                }
                ++CreateCount;
                return new FLetterQuadGroup();
        }
}
