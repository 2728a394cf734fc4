/*
 * Static extension methods on GameObject that walk a transform hierarchy and act on particles,
 * trails, lights, legacy animations, materials, layers, colliders and skinned attachments. Most
 * recursive helpers visit children through transform.GetChild and recurse. Some handle the node
 * before its children and others handle the children first; ApplyFunctionRecursive runs its
 * callback children-first and carries several of the animation and rigidbody helpers. Methods that
 * edit materials read renderer.materials, which gives per-renderer instances, and pass those
 * instances to FMaterialCleanupHelper.TrackMaterialForCleanup. The static sParticleTemp buffer is
 * shared by every call that caps particle lifetimes. The timed collision and layer helpers hand
 * coroutines to FUnityServices.Start, and those coroutines undo their change after a delay.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class GameObjectExtensions
{
    /// <summary>
    /// Length of the shared sParticleTemp buffer. GetParticles copies at most this many live
    /// particles, so a system holding more than 500 particles only has its first 500 capped by
    /// StopParticleSystemsAndTrailsRecursive.
    /// </summary>
    public const int cParticleLifetimeMaxCount = 500;
    /// <summary>
    /// Upper limit on the RGB length of _EmissionColor in HackSetLDREmissionRecursive. For example,
    /// an emission of (3,0,0) has length 3, which is above 2, so it is scaled by 2/3 down to
    /// (2,0,0).
    /// </summary>
    public const float cLDRCutoff = 2f;

    /// <summary>
    /// Returns null for an object with no parent instead of failing. The ancestor loops below use
    /// that null as their stop condition once they reach the scene root.
    /// </summary>
    public static GameObject GetParentGameObject( this GameObject obj )
    {
        if( obj.transform.parent == null )
        {
            return null;
        }

        return obj.transform.parent.gameObject;
    }

    /// <summary>
    /// Starts at the parent, so the object itself never counts: HasAncestorStrict(x, x) is false,
    /// while HasAncestor(x, x) is true.
    /// </summary>
    public static bool HasAncestorStrict( this GameObject obj, GameObject ancestor )
    {
        for( GameObject walker = GetParentGameObject( obj ); walker != null; walker = GetParentGameObject( walker ) )
        {
            if( walker == ancestor )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Starts the walk at obj itself, so an object counts as its own ancestor. A null ancestor
    /// never matches, because the loop ends as soon as walker becomes null.
    /// </summary>
    public static bool HasAncestor( this GameObject obj, GameObject ancestor )
    {
        for( GameObject walker = obj; walker != null; walker = GetParentGameObject( walker ) )
        {
            if( walker == ancestor )
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pre-order walk that primes and starts every ParticleSystem in the subtree. Only
    /// ParticleSystem components are touched here; trail renderers are left as they are.
    /// </summary>
    public static void PlayParticleSystemsAndTrailsRecursive( this GameObject obj )
    {
        ParticleSystem particlesSys = obj.GetComponent<ParticleSystem>();
        if( particlesSys != null )
        {
            // kick-start any lazily initialized particles
            particlesSys.Simulate( 0.005f, true );

            // Play(true) also starts nested child systems, and the recursion below reaches those
            // same children and plays them again.
            particlesSys.Play( true );
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            PlayParticleSystemsAndTrailsRecursive( child );
        }
    }

    /// <summary>
    /// A negative capParticleLifetime (the default) only stops emission and lets live particles
    /// finish. A value of zero or more also shortens each live particle's remaining lifetime and
    /// each trail's time to at most that many seconds, so the whole effect fades out within the
    /// cap.
    /// </summary>
    public static void StopParticleSystemsAndTrailsRecursive( this GameObject obj, float capParticleLifetime = -1.0f )
    {
        ParticleSystem particlesSys = obj.GetComponent<ParticleSystem>();
        if( particlesSys != null )
        {
            particlesSys.Stop( );

            // Skips the GetParticles copy when nothing is alive. The lifetime cap is only applied
            // when the caller asked for one.
            if( capParticleLifetime >= 0.0f && particlesSys.particleCount > 0 )
            {
                // Fills the shared static buffer. For example, with a cap of 0.5, a particle with
                // 3 s left drops to 0.5 s, while one with 0.2 s left keeps its 0.2 s.
                int numParticles = particlesSys.GetParticles( sParticleTemp );
                if( numParticles > 0 )
                {
                    for( int i = 0; i < numParticles; ++i )
                    {
                        if( sParticleTemp[ i ].remainingLifetime > capParticleLifetime )
                        {
                            sParticleTemp[ i ].remainingLifetime = capParticleLifetime;
                        }

                    }
                    // Writes back only the first numParticles entries. The rest of the buffer may
                    // hold stale data from earlier calls, and that data is ignored.
                    particlesSys.SetParticles( sParticleTemp, numParticles );
                }
            }
        }

        TrailRenderer trail = obj.GetComponent<TrailRenderer>();
        if( trail != null )
        {
            // Detaches the trail from its parent so it can outlive the hierarchy being stopped.
            // autodestruct lets Unity remove the trail's GameObject once the trail has nothing
            // left to draw.
            obj.transform.parent = null;
            trail.autodestruct = true;

            // Only ever shortens a trail. With a cap of 0.3, a trail time of 1 becomes 0.3, and a
            // cap of 2 leaves a trail time of 1 unchanged.
            if( capParticleLifetime >= 0.0 && capParticleLifetime < trail.time )
            {
                trail.time = capParticleLifetime;
            }
        }

        // Iterates backwards because a child holding a trail is unparented during its own visit,
        // which removes it from this object's child list. Counting down keeps the indices of
        // children not yet visited valid.
        for( int i = obj.transform.childCount - 1; i >= 0; --i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            StopParticleSystemsAndTrailsRecursive( child, capParticleLifetime );
        }

    }

    /// <summary>
    /// Restarts particle systems from empty: Stop then Clear drops existing particles before Play.
    /// Without includeStopped only systems that are already playing are restarted. Play(true) also
    /// starts nested child systems, so when the recursion reaches them they report isPlaying and
    /// are restarted as well. A null obj returns immediately.
    /// </summary>
    public static void ResetParticleSystemsRecursive( this GameObject obj, bool includeStopped )
    {
        if( obj == null )
        {
            return;
        }

        ParticleSystem particlesSys = obj.GetComponent<ParticleSystem>();

        if( particlesSys )
        {
            if( includeStopped || particlesSys.isPlaying )
            {
                particlesSys.Stop( );
                particlesSys.Clear( );
                particlesSys.Play( true );
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            ResetParticleSystemsRecursive( child, includeStopped );
        }
    }


    /// <summary>
    /// Same restart rule as ResetParticleSystemsRecursive. It also clears every TrailRenderer in
    /// the subtree, whether playing or not, so a reused effect does not draw a streak from its
    /// previous position.
    /// </summary>
    public static void ResetParticleSystemsAndTrailsRecursive( this GameObject obj, bool includeStopped )
    {
        if( obj == null )
        {
            return;
        }

        ParticleSystem particlesSys = obj.GetComponent<ParticleSystem>();
        if( particlesSys )
        {
            if( includeStopped || particlesSys.isPlaying )
            {
                particlesSys.Stop();
                particlesSys.Clear();
                particlesSys.Play( true );
            }
        }

        TrailRenderer trail = obj.GetComponent<TrailRenderer>();
        if( trail != null )
        {
            trail.Clear();
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            ResetParticleSystemsAndTrailsRecursive( child, includeStopped );
        }
    }


    /// <summary>
    /// Stops an Animation only on objects that also carry a Light. Animations on objects without a
    /// Light keep running.
    /// </summary>
    public static void StopLightAnimationsRecursive( this GameObject obj )
    {
        Light lightObj = obj.GetComponent<Light>();
        if( lightObj != null )
        {
            Animation anim = obj.GetComponent<Animation>();
            if( anim != null )
            {
                anim.Stop();
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            StopLightAnimationsRecursive( child );
        }
    }

    /// <summary>
    /// Scales intensity instead of setting it, so calls compound: a ratio of 0.5 applied twice
    /// leaves 0.25 of the original, and a ratio above 1 brightens.
    /// </summary>
    public static void FadeLightRecursive( this GameObject obj, float ratio )
    {
        Light lightObj = obj.GetComponent<Light>();
        if( lightObj != null )
        {
            lightObj.intensity *= ratio;
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            FadeLightRecursive( child, ratio );
        }
    }

    // Gets rid of 1-frame jank issue where animations are sometimes not done but
    // we arent rendering them
    public static bool HasAnimEnded( this GameObject obj, string animName, float endTolerance = 0.01f )
    {
        // A missing Animation, an unknown clip name or a disabled state all count as ended, so a
        // caller waiting on this never stalls on absent data. The tolerance treats near-finished
        // clips as done: a normalizedTime of 0.995 with the default 0.01 reaches 1.005, which
        // returns true.
        if( obj.GetComponent<Animation>() == null )
        {
            return true;
        }

        AnimationState state = obj.GetComponent<Animation>()[animName];
        if( state == null )
        {
            // animation not found
            return true;
        }

        if( !state.enabled )
        {
            return true;
        }

        if( state.normalizedTime + endTolerance >= 1.0f )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Calls PlayAnim on this node and then on every descendant, and returns the longest scaled
    /// length found. For example, a root clip of 1 s at speed 2 gives 0.5 and a child clip of 3 s
    /// gives 1.5, so the result is 1.5. PlayAnim uses GetComponentInChildren, so a node without its
    /// own Animation replays the first one found beneath it.
    /// </summary>
    public static float PlayAnimRecursive( this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true, float startAnimTimeNormalized = -1.0f )
    {
        float result = PlayAnim( gameObj, animName, speed, crossfade, startAnimTimeNormalized );

        for( int i = 0; i < gameObj.transform.childCount; ++i )
        {
            GameObject child = gameObj.transform.GetChild(i).gameObject;
            float animLength = PlayAnimRecursive( child, animName, speed, crossfade, startAnimTimeNormalized );
            if(animLength > result)
            {
                result = animLength;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the clip length in seconds at the given speed, or 0 when the object, the name, the
    /// Animation or the state is missing. Only the first Animation found by GetComponentInChildren
    /// is driven.
    /// </summary>
    public static float PlayAnim( this GameObject gameObj, string animName, float speed = 1.0f, bool crossfade = true, float startAnimTimeNormalized = -1.0f, float crossfadeTime = 0.5f )
    {
        if( gameObj == null )
        {
            return 0.0f;
        }

        if( animName == null || animName.Length <= 0 )
        {
            return 0.0f;
        }

        Animation anim = gameObj.GetComponentInChildren<Animation>( );
        if( anim == null )
        {
            return 0.0f;
        }

        AnimationState state = anim[animName];
        if( state == null )
        {
            return 0.0f;
        }

        // An enabled state is already playing or fading, so rewinding it makes the call restart
        // the clip instead of carrying on from its current time.
        if( state.enabled )
        {
            state.time = 0.0f;
        }

        // The negative default leaves the time alone. Zero or more jumps to that fraction of the
        // clip, so 0.5 starts halfway through.
        if( startAnimTimeNormalized >= 0.0f )
        {
            state.normalizedTime = startAnimTimeNormalized;
        }

        // For example, a 2 s clip at speed 2 lasts 1 s. A speed of zero divides by zero and gives
        // an infinite length, and a negative speed gives a negative one.
        float resultingLength = state.length / speed;

        // Cross-fades only when something is already playing, since there is nothing to blend from
        // otherwise. The fade time is capped at half the clip's scaled length: a 0.6 s clip at
        // speed 1 caps the default 0.5 s fade to 0.3 s. PlayMode.StopAll fades out every other
        // state.
        if( crossfade && anim.isPlaying )
        {
            float qtrLength = 0.5f * state.length / speed;
            if( qtrLength < crossfadeTime )
            {
                crossfadeTime = qtrLength;
            }
            anim.CrossFade( animName, crossfadeTime, PlayMode.StopAll );
        }
        else
        {
            anim.Play( animName );
        }

        // Speed is applied after the play call and written only when it differs from the current
        // value by more than FMath.Epsilon.
        if( Mathf.Abs( speed - state.speed ) > FMath.Epsilon )
        {
            state.speed = speed;
        }

        return resultingLength;
    }


    /// <summary>
    /// Uses the same lookup chain as PlayAnim but changes no playback state. It returns 0 on any
    /// missing piece, otherwise the state length divided by speed.
    /// </summary>
    public static float GetAnimLength( this GameObject gameObj, string animName, float speed = 1.0f )
    {
        if( gameObj == null )
        {
            return 0.0f;
        }

        if( animName == null || animName.Length <= 0 )
        {
            return 0.0f;
        }

        Animation anim = gameObj.GetComponentInChildren<Animation>( );
        if( anim == null )
        {
            return 0.0f; ;
        }

        AnimationState state = anim[animName];
        if( state == null )
        {
            return 0.0f;
        }

        float resultingLength = state.length / speed;

        return resultingLength;
    }

    /// <summary>
    /// Same as GetAnimLength, except the length comes from the state's underlying AnimationClip
    /// instead of the AnimationState.
    /// </summary>
    public static float GetAnimClipLength( this GameObject gameObj, string animName, float speed = 1.0f )
    {
        if( gameObj == null )
        {
            return 0.0f;
        }

        if( animName == null || animName.Length <= 0 )
        {
            return 0.0f;
        }

        Animation anim = gameObj.GetComponentInChildren<Animation>( );
        if( anim == null )
        {
            return 0.0f;
        }

        AnimationState state = anim[animName];
        if( state == null )
        {
            return 0.0f;
        }

        float clipLength = state.clip.length;
        float resultingLength = clipLength / speed;

        return resultingLength;
    }

    /// <summary>
    /// Runs children-first over the whole subtree and applies one speed to every legacy
    /// AnimationState, Animator, FAnimateUVOffset and particle main module it finds. A speed of 0
    /// pauses all of them together and 1 restores normal playback.
    /// </summary>
    public static void SetAnimSpeed( this GameObject gameObj, float speed )
    {
        gameObj.ApplyFunctionRecursive(
            (go) =>
            {
                Animation anim = go.GetComponent<Animation>();
                if( anim != null )
                {
                    foreach( AnimationState state in anim )
                    {
                        state.speed = speed; ;
                    }
                }

                Animator animator = go.GetComponent<Animator>();
                if( animator != null )
                {
                    animator.speed = speed;
                }

                FAnimateUVOffset animUVOffset = go.GetComponent<FAnimateUVOffset>();
                if( animUVOffset != null )
                {
                    animUVOffset.AnimSpeed = speed;
                }

                ParticleSystem particleSys = go.GetComponent<ParticleSystem>();
                if( particleSys != null )
                {
                    // The main module is a struct handle. Writing through this local copy still
                    // changes the particle system.
                    var main = particleSys.main;
                    main.simulationSpeed = speed;
                }

            });
    }

    // hack super useful for attack effects at least where the effect prefabs are reused for multiple attacks, ugh.
    public static void SetAnimTimeAndSpeed( this GameObject gameObj, float time, float speed )
    {
        // Like SetAnimSpeed, but it also jumps every legacy AnimationState to the same absolute
        // time in seconds. Animator components are left untouched here.
        gameObj.ApplyFunctionRecursive(
            (go) =>
            {
                Animation anim = go.GetComponent<Animation>();
                if( anim != null )
                {
                    foreach( AnimationState state in anim )
                    {
                        state.speed = speed;
                        state.time = time;
                    }
                }

                FAnimateUVOffset animUVOffset = go.GetComponent<FAnimateUVOffset>();
                if( animUVOffset != null )
                {
                    animUVOffset.AnimSpeed = speed;
                }

                ParticleSystem particleSys = go.GetComponent<ParticleSystem>();
                if( particleSys != null )
                {
                    var main = particleSys.main;                    
                    main.simulationSpeed = speed;
                }

            });
    }

    /// <summary>
    /// Sets the normalized time of one named clip on every Animation in the subtree. Nodes without
    /// an Animation or without that clip are skipped, and a null or empty name does nothing.
    /// </summary>
    public static void SetAnimNormalizedTime( this GameObject gameObj, string animName, float normalizedAnimTime )
    {
        if( gameObj == null )
        {
            return;
        }

        if( animName == null || animName.Length <= 0 )
        {
            return;
        }

        gameObj.ApplyFunctionRecursive(
            (go) =>
            {
                Animation anim = go.GetComponent<Animation>();
                if( anim == null )
                {
                    return;
                }

                AnimationState state = anim[animName];
                if( state == null )
                {
                    return;
                }

                state.normalizedTime = normalizedAnimTime;
            });
    }

    /// <summary>
    /// Sample applies each Animation's current state to the object right away instead of waiting
    /// for the next update. Only Animations on this object are sampled, not those on its children.
    /// </summary>
    public static void PrimeAnimation( this GameObject gameObj )
    {
        Animation[] animations = gameObj.GetComponents<Animation>();
        if( animations != null )
        {
            foreach( Animation anim in animations )
            {
                anim.Sample();
            }
        }
    }

    /// <summary>
    /// Transform.Find matches a direct child by name, and a name containing '/' is treated as a
    /// path. Returns null when there is no match.
    /// </summary>
    public static GameObject FindFirstChild( this GameObject parent, string name )
    {
        Transform tnode = parent.transform.Find( name );
        if( tnode == null )
        {
            return null;
        }

        GameObject child = tnode.gameObject;
        return child;
    }

    /// <summary>
    /// Depth-first, pre-order search that does not test the parent itself. A match deep inside the
    /// first child is returned before a direct child further along with the same name.
    /// </summary>
    public static GameObject FindFirstRecursive( this GameObject parent, string name )
    {
        for( int i = 0; i < parent.transform.childCount; ++i )
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if( child.name == name )
            {
                return child;
            }

            GameObject foundInChild = child.FindFirstRecursive( name );
            if( foundInChild != null )
            {
                return foundInChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects every descendant with the given name in depth-first order, excluding the parent.
    /// Returns an empty list when there is no match. Each recursion level allocates its own list
    /// and merges it into the caller's.
    /// </summary>
    public static List<GameObject> FindAllRecursive( this GameObject parent, string name )
    {
        List<GameObject> result = new List<GameObject>();
        for( int i = 0; i < parent.transform.childCount; ++i )
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if( child.name == name )
            {
                result.Add( child );
            }

            result.AddRange( child.FindAllRecursive( name ) );
        }

        return result;
    }

    /// <summary>
    /// Looks only at direct children, not deeper descendants. Returns the first child on the given
    /// layer, or null.
    /// </summary>
    public static GameObject FindFirstChildOnLayer( this GameObject parent, int layer )
    {
        for( int i = 0; i < parent.transform.childCount; ++i )
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if( child.layer == layer )
            {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Walks the instance and the prefab side by side. A child whose name is not a direct child of
    /// the matching prefab node is skipped along with its whole subtree, so only the parts that
    /// mirror the prefab's structure are searched.
    /// </summary>
    public static GameObject FindFirstRecursiveMatchingPrefab( this GameObject parent, string name, GameObject prefab )
    {
        for( int i = 0; i < parent.transform.childCount; ++i )
        {
            GameObject child = parent.transform.GetChild(i).gameObject;

            GameObject childPrefabPart = prefab.FindFirstChild( child.name );
            if( childPrefabPart == null )
            {
                // not same prefab structure
                continue;
            }

            if( child.name == name )
            {
                return child;
            }

            GameObject foundInChild = child.FindFirstRecursiveMatchingPrefab( name, childPrefabPart );
            if( foundInChild != null )
            {
                return foundInChild;
            }
        }

        return null;
    }

    /// <summary>
    /// Pairs instance and prefab children by index, so both must have the same child order. Extra
    /// children on either side are ignored. Every prefab node paired with an object that has a
    /// Renderer must also have a Renderer for the sharedMaterials read.
    /// </summary>
    public static void ResetMaterialsRecursive( this GameObject obj, GameObject prefab )
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            renderer.materials = prefab.GetComponent<Renderer>().sharedMaterials;
        }

        for( int i = 0; i < obj.transform.childCount && i < prefab.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            GameObject prefabPart = prefab.transform.GetChild(i).gameObject;
            child.ResetMaterialsRecursive( prefabPart );
        }
    }

    /// <summary>
    /// Applies one render queue to every instanced material in the subtree. A newLayer of -1 leaves
    /// layers unchanged, and zero or more also moves each visited object to that layer.
    /// </summary>
    public static void SetMaterialRenderQueueRecursive( this GameObject obj, int renderQueue, int newLayer = -1 )
    {
        if( newLayer >= 0 )
        {
            obj.layer = newLayer;
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                mats[i].renderQueue = renderQueue;
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialRenderQueueRecursive(renderQueue, newLayer);
        }
    }

    /// <summary>
    /// For each instanced material: tracks it for cleanup, sets the render queue only when
    /// newRenderQueue is zero or more, then sets the main color and _AdditiveTintColor. Layers
    /// change only when newLayer is zero or more.
    /// </summary>
    public static void SetMaterialMiscRecursive( this GameObject obj, Color color, Color tintColor, int newRenderQueue = -1, int newLayer = -1 )
    {
        if( newLayer >= 0 )
        {
            obj.layer = newLayer;
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );

                if( newRenderQueue >= 0 )
                {
                    mats[i].renderQueue = newRenderQueue;
                }

                mats[i].color = color;
                mats[i].SetColor( "_AdditiveTintColor", tintColor );
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialMiscRecursive(color, tintColor, newRenderQueue, newLayer);
        }
    }


    /// <summary>
    /// Sets _AdditiveTintColor on every instanced material in the subtree and leaves all other
    /// material properties unchanged.
    /// </summary>
    public static void SetMaterialTintColorRecursive( this GameObject obj, Color tintColor )
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                mats[i].SetColor( "_AdditiveTintColor", tintColor );
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialTintColorRecursive( tintColor );
        }
    }


    /// <summary>
    /// Resolves the new texture by name through FAssetBundleManager and then delegates to the
    /// Texture overload. When the lookup returns null, nothing in the hierarchy is touched.
    /// </summary>
    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, string newTexture)
    {
        Texture newTex = FAssetBundleManager.Get<Texture>( newTexture );
        if( newTex == null )
        {
            // warning already reported
            return;
        }

        obj.ReplaceTextureRecursive(oldTexture, newTex);
    }

    /// <summary>
    /// Replaces mainTexture wherever the current texture's name exactly equals oldTexture.
    /// Materials without a main texture are skipped. Every instanced material is tracked even when
    /// nothing is replaced.
    /// </summary>
    public static void ReplaceTextureRecursive(this GameObject obj, string oldTexture, Texture newTexture)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                if( mats[i].mainTexture != null && mats[i].mainTexture.name == oldTexture )
                {
                    mats[i].mainTexture = newTexture;
                }
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceTextureRecursive(oldTexture, newTexture);
        }
    }


    /// <summary>
    /// Resolves the replacement material by name and delegates to the Material overload. When the
    /// lookup returns null, the hierarchy is left unchanged.
    /// </summary>
    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, string newMaterial)
    {
        Material newMat = FAssetBundleManager.Get<Material>( newMaterial );
        if( newMat == null )
        {
            // warning already reported by load
            return;
        }

        obj.ReplaceMaterialRecursive(oldMaterial, newMat);
    }

    /// <summary>
    /// Compares material names with the " (Instance)" suffix removed, because Unity appends that
    /// suffix to per-renderer copies. For example, "Body (Instance)" is compared as "Body" against
    /// oldMaterial.
    /// </summary>
    public static void ReplaceMaterialRecursive(this GameObject obj, string oldMaterial, Material newMaterial)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            bool foundOldMat = false;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                string matName = mats[i].name;
                // IndexOf finds the first occurrence, and Remove drops everything from there to
                // the end of the name.
                int cloneIndex = matName.IndexOf( " (Instance)" );
                if (cloneIndex >= 0)
                {
                    matName = matName.Remove(cloneIndex);
                }

                if( matName == oldMaterial )
                {
                    mats[i] = newMaterial;
                    foundOldMat = true;
                }
            }

            if( foundOldMat )
            {
                // The materials getter returns a new array, so the replacements in mats only take
                // effect once the array is assigned back. That assignment happens only when at
                // least one slot matched.
                renderer.materials = mats;
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ReplaceMaterialRecursive(oldMaterial, newMaterial);
        }
    }

    /// <summary>
    /// Forwards to the Transform-based AddAttachment using the attachment's transform.
    /// </summary>
    public static void AddAttachment(this GameObject obj, GameObject attachment)
    {
        obj.transform.AddAttachment(attachment.transform);
    }

    /// <summary>
    /// Forwards to the Transform-based AddAttachment on this object's transform.
    /// </summary>
    public static void AddAttachment(this GameObject obj, Transform attachment)
    {
        obj.transform.AddAttachment(attachment);
    }

    /// <summary>
    /// Picks a target skinned mesh on obj and moves the attachment under obj. It then rebinds each
    /// of the attachment's skinned meshes to the target's skeleton. The target mesh name comes from
    /// the argument, else from the slot's mesh name in FSlotBoneNames, else from the first skinned
    /// mesh on obj whose bones contain the slot's first bone. If the attachment has no skinned
    /// mesh, or no target renderer is found, the method returns before attaching anything.
    /// </summary>
    public static void AddSkinnedAttachment( this GameObject obj, GameObject attachmentInstance, String attachToMeshName = null, string remapTagName = null, List<string> destinationBoneOverrides = null )
    {
        // Searches only the attachment's children, including inactive ones, and not the attachment
        // root itself.
        SkinnedMeshRenderer attachMesh = attachmentInstance.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>();
        if( attachMesh == null )
        {
            return;
        }

        // When no usable mesh name was passed in, the name is taken from the slot mapping on obj,
        // if obj has one.
        if( !FCoreUtil.Valid( attachToMeshName ) )
        {
            FSlotBoneNames slotBoneNames = obj.GetComponent<FSlotBoneNames>();
            if( slotBoneNames != null )
            {
                attachToMeshName = slotBoneNames.GetSlotMeshName( remapTagName );
            }
        }

        if( !FCoreUtil.Valid( attachToMeshName ) )
        {
            // if still not valid after trying to find from the bone names, then just
            // give it the first mesh we find. Fall-back case, hopefullly not needed for most things
            FSlotBoneNames slotBoneNames = obj.GetComponent<FSlotBoneNames>();
            if( slotBoneNames != null )
            {
                List<string> destSlotBoneNames = slotBoneNames.GetBoneNamesForSlot( remapTagName );
                // Uses the slot's first bone name as a reference and takes the first skinned mesh
                // on obj whose bone list contains it.
                if( destSlotBoneNames.Count > 0 )
                {
                    string refBone = destSlotBoneNames[ 0 ];
                    SkinnedMeshRenderer[] meshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach( SkinnedMeshRenderer mesh in meshes )
                    {
                        Transform bone = refBone.FindBone( mesh.bones );
                        if( bone != null )
                        {
                            attachToMeshName = mesh.gameObject.name;
                            break;
                        }
                    }
                }
            }
        }

        // we really need to find the specific skinned mesh we're attaching to, not just the first one
        // under this tree, or it will screw up when meshes are separate
        SkinnedMeshRenderer attachToMeshRenderer = obj.GetComponentInChildrenWithInactive<SkinnedMeshRenderer>(attachToMeshName);
        // A name that is still null matches any name, so the first skinned renderer under obj is
        // used. A name that matches nothing returns here with the attachment left unparented.
        if( attachToMeshRenderer == null )
        {
            return;
        }

        // just set it up as normal to do the basic transform setup, and then we'll clean it up and set
        // up the skeleton remapping
        List<string> destBoneNames = null;
        // destBoneNames stays null when no remap tag is given or the attachment has no
        // FSlotBoneNames, and is passed to CreateSkeletonRemap as null.
        if( !string.IsNullOrEmpty( remapTagName ) )
        {
            FSlotBoneNames destSlotBoneNames = attachmentInstance.GetComponent<FSlotBoneNames>();
            if( destSlotBoneNames != null )
            {
                destBoneNames = destSlotBoneNames.GetBoneNamesForSlot( remapTagName );
            }
        }

        // Parents the attachment first, then replaces the bone bindings for each mesh below.
        obj.AddAttachment( attachmentInstance );

        SkinnedMeshRenderer[] attachmentMeshes = attachmentInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
        // One tracker on the attachment root is shared by the remaps of all its meshes.
        FSkeletonRemapTracker remapTracker = FUtil.GetOrCreateComponent< FSkeletonRemapTracker >( attachmentInstance );
        foreach( SkinnedMeshRenderer attachmentMesh in attachmentMeshes )
        {
            FSkeletonRemapInfo skelRemap = FSkeletonRemap.CreateSkeletonRemap( attachmentMesh, attachToMeshRenderer, remapTracker, destBoneNames, destinationBoneOverrides );

            attachmentMesh.rootBone = skelRemap.RootBone;
            attachmentMesh.bones = skelRemap.BoneList;
            attachmentMesh.sharedMesh = skelRemap.RemapMesh;

            // The remapped mesh is registered on the attachment's FCleanupHelper through
            // AddCleanupObject, so it is tied to the attachment instead of to the mesh component.
            attachmentInstance.AddCleanupObject(skelRemap.RemapMesh);
        }
    }

    /// <summary>
    /// Returns the object the attachment was parented to. When neither the named child nor the
    /// fallback bone exists, the attachment is not parented; it is placed 0.5 units above obj and
    /// returned itself.
    /// </summary>
    public static GameObject AddAttachment(this GameObject obj, string attachToChildName, GameObject attachment)
    {
        GameObject attachTo = obj.FindFirstRecursive(attachToChildName);
        if( attachTo == null )
        {
            attachTo = TryGetFallbackBone( obj, attachToChildName, true );

            if( attachTo == null )
            {
                // no attach case, just need to place it close
                attachment.transform.position = obj.transform.position + new Vector3( 0.0f, 0.5f, 0.0f );
                return attachment;
            }
        }

        attachTo.AddAttachment(attachment);

        return attachTo;
    }

    /// <summary>
    /// Returns the object named by the first slot bone in obj's FSlotBoneNames. Returns null when
    /// there is no FSlotBoneNames, the name fails Valid, or no descendant has that name.
    /// </summary>
    public static GameObject TryGetFallbackBone( GameObject obj, string originalBoneName, bool logOnFallback )
    {
        GameObject attachTo = null;
        FSlotBoneNames slotBoneNames = obj.GetComponent<FSlotBoneNames>();
        if( slotBoneNames != null )
        {
            string firstSlotBoneName = slotBoneNames.GetFirstSlotBone();
            if( firstSlotBoneName.Valid() )
            {                
                attachTo = obj.FindFirstRecursive( firstSlotBoneName );
            }
        }

        if( attachTo == null )
        {
            return null;
        }
        
        return attachTo;
    }

    /// <summary>
    /// Clones the prefab, either at its own stored position or through ClonePrefab. It then picks
    /// the target: a prefab-mirroring search when basePrefab is given, obj itself for an empty
    /// name, otherwise a name search. When the target is missing, the clone is destroyed and null
    /// is returned, so no orphan is left in the scene. On success the clone is returned, not the
    /// target.
    /// </summary>
    public static GameObject AddAttachment( this GameObject obj, string attachToChildName, string attachmentPrefabName, GameObject basePrefab = null, bool usePrefabPosition = false )
    {
        GameObject attachment = null;
        if( usePrefabPosition )
        {
            attachment = FUtil.ClonePrefabUsePrefabPos( attachmentPrefabName );
        }
        else
        {
            attachment = FUtil.ClonePrefab( attachmentPrefabName );
        }

        if( attachment == null )
        {
            return null;
        }

        GameObject attachTo;
        if( basePrefab != null )
        {
            attachTo = obj.FindFirstRecursiveMatchingPrefab(attachToChildName, basePrefab);
        }
        else
        {
            if( string.IsNullOrEmpty( attachToChildName ) )
            {
                attachTo = obj;
            }
            else
            {
                attachTo = obj.FindFirstRecursive( attachToChildName );
            }
        }

        if( attachTo == null )
        {
            GameObject.Destroy( attachment );
            return null;
        }

        attachTo.AddAttachment(attachment);

        return attachment;
    }

    /// <summary>
    /// Loads and clones the prefab and then runs the skinned attachment on the clone. The clone is
    /// returned even when AddSkinnedAttachment stopped early without parenting or remapping it.
    /// </summary>
    public static GameObject AddSkinnedAttachment( this GameObject obj, string attachmentPrefabName, string attachToMeshName = null, string remapTagName = null, List<string> destinationBones = null )
    {
        GameObject attachmentPrefab = FUtil.LoadPrefab( attachmentPrefabName );
        if( attachmentPrefab == null )
        {
            return null;
        }

        GameObject attachmentInstance = attachmentPrefab.Clone();        
        obj.AddSkinnedAttachment( attachmentInstance, attachToMeshName, remapTagName, destinationBones );

        return attachmentInstance;
    }

    /// <summary>
    /// The default position is the world origin, not the source object's position. The clone keeps
    /// the source's rotation.
    /// </summary>
    public static GameObject Clone( this GameObject obj, Vector3 position = new Vector3() )
    {
        GameObject clone = MonoBehaviour.Instantiate( obj, position, obj.transform.rotation ) as GameObject;
        return clone;
    }

    /// <summary>
    /// The given rotation is applied on top of the source's own rotation. For example, rotating a
    /// source already turned 90 degrees by another 90 degrees gives a clone turned 180 degrees.
    /// </summary>
    public static GameObject Clone( this GameObject obj, Vector3 position, Quaternion rotation )
    {
        GameObject clone = MonoBehaviour.Instantiate( obj, position, rotation * obj.transform.rotation ) as GameObject;
        return clone;
    }

    /// <summary>
    /// Walks child transforms directly, so inactive objects are searched too. Order is depth-first
    /// pre-order, and the parent itself is not checked. A matching component on a node with the
    /// wrong name is skipped, but that node's descendants are still searched. A null name accepts
    /// the first component found.
    /// </summary>
    public static T GetComponentInChildrenWithInactive<T>( this GameObject parent, String name = null ) where T : Component
    {
        for( int i = 0; i < parent.transform.childCount; ++i )
        {
            GameObject child = parent.transform.GetChild(i).gameObject;

            T component = child.GetComponent<T>();
            if( component != null )
            {
                if( name == null || name == child.name )
                {
                    return component;
                }
            }

            T foundInChild = child.GetComponentInChildrenWithInactive<T>( name );
            if( foundInChild != null )
            {
                return foundInChild;
            }
        }

        return null;
    }



    /// <summary>
    /// Sets alpha children-first and then on this node, keeping each material's RGB. With
    /// affectParticlesOrTrails false, objects holding a ParticleSystem or TrailRenderer keep their
    /// alpha. Projectors are only faded when affectProjectors is set.
    /// </summary>
    public static void SetAlphaRecursive( this GameObject obj, float alpha, bool affectParticlesOrTrails = true, bool affectProjectors = false )
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetAlphaRecursive( alpha, affectParticlesOrTrails, affectProjectors );
        }

        // Hack:  Really only exists to hack the shadow material from final.
        // This was a massive pain to work up a simple fade for the shadow
        if( affectProjectors )
        {
            Projector projector = obj.GetComponent<Projector>();
            if( projector != null )
            {
                Material mat;
                // The first fade gives the projector its own copy of its material and marks the
                // object with FProjectorMaterialIsUnique, so the shared projector material is left
                // untouched. Later calls find the marker and reuse that copy.
                if( obj.GetComponent<FProjectorMaterialIsUnique>() == null )
                {
                    obj.AddComponent<FProjectorMaterialIsUnique>();
                    mat = new Material( projector.material );
                    projector.material = mat;

                    FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mat );
                }
                else
                {
                    mat = projector.material;
                }

                if( mat.HasProperty( "_Color" ) )
                {
                    Color color = mat.color;
                    color.a = alpha;
                    mat.color = color;
                }
            }
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer == null )
        {
            return;
        }

        // This skip only applies to nodes with a Renderer; nodes without one have already returned
        // above.
        if( !affectParticlesOrTrails )
        {
            ParticleSystem particles = obj.GetComponent<ParticleSystem>();
            if( particles != null )
            {
                return;
            }

            TrailRenderer trail = obj.GetComponent<TrailRenderer>();
            if( trail != null )
            {
                return;
            }
        }


        // Materials without a _Color property are tracked but left unchanged.
        Material[] mats = renderer.materials;
        for( int i = 0; i < mats.Length; ++i )
        {
            FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );

            if( !mats[i].HasProperty( "_Color" ) )
            {
                continue;
            }

            Color color = renderer.materials[i].color;
            color.a = alpha;
            mats[i].color = color;
        }
    }

    /// <summary>
    /// Children first, then this node. The full color including alpha replaces _Color on every
    /// instanced material that has that property; others are skipped.
    /// </summary>
    public static void SetColorRecursive(this GameObject obj, Color color)
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetColorRecursive(color);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer == null )
        {
            return;
        }

        Material[] mats = renderer.materials;
        for( int i = 0; i < mats.Length; ++i )
        {
            FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );

            if( !mats[i].HasProperty( "_Color" ) )
            {
                continue;
            }

            mats[i].color = color;
        }
    }

    /// <summary>
    /// A null materialName matches every material. Otherwise the match is a substring test on the
    /// instanced name, so "Skin" matches "Skin (Instance)" and also "SkinDark (Instance)".
    /// </summary>
    public static void SetMaterialColorRecursive(this GameObject obj, string name, Color color, string materialName = null)
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialColorRecursive(name, color, materialName);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                if ( materialName == null || mats[i].name.Contains(materialName) )
                {
                    FUtil.SafeSetColor( mats[i], name, color );                     
                }
            }
        }
    }

    /// <summary>
    /// Children first, then this node. Every instanced material is tracked and passed to
    /// FUtil.SafeSetFloat with the same property name and value.
    /// </summary>
    public static void SetMaterialFloatRecursive( this GameObject obj, string name, float val )
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild( i ).gameObject;
            child.SetMaterialFloatRecursive( name, val );
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[ i ] );
                FUtil.SafeSetFloat( mats[ i ], name, val );                
            }
        }
    }

    /// <summary>
    /// Writes the three colors to _Xform1, _Xform2 and _Xform3 on every instanced material in the
    /// subtree through FUtil.SafeSetColor.
    /// </summary>
    public static void SetColorXformRecursive( this GameObject obj, Color xform1, Color xform2, Color xform3 )
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetColorXformRecursive(xform1, xform2, xform3);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );

                FUtil.SafeSetColor(mats[i], "_Xform1", xform1);
                FUtil.SafeSetColor(mats[i], "_Xform2", xform2);
                FUtil.SafeSetColor(mats[i], "_Xform3", xform3);
            }
        }
    }

    /// <summary>
    /// Replaces each renderer's material list with a one-element array, so a renderer with several
    /// submeshes keeps only this material, in slot 0.
    /// </summary>
    public static void DebugSetMaterialRecursive(this GameObject obj, Material mat)
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.DebugSetMaterialRecursive(mat);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            renderer.materials = new Material[] { mat };
        }
    }

    /// <summary>
    /// Search order per node: its own renderer materials, then its projector when useProjectors is
    /// set, then the children in order. Children are always searched with projectors included,
    /// whatever the caller passed. Returns the first color found, or null. Reading
    /// renderer.materials here instances and tracks materials even though the call only reads them.
    /// </summary>
    public static Color? GetMaterialColorRecursive(this GameObject obj, string name, bool useProjectors = false)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                if( mats[i].HasProperty( name ) )
                {
                    return mats[i].GetColor( name );
                }
            }
        }

        if( useProjectors )
        {
            Projector projector = obj.GetComponent<Projector>();
            if( projector != null )
            {
                Material mat = projector.material;
                if( mat.HasProperty( name ) )
                {
                    return mat.GetColor( name );
                }
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;

            Color? color = child.GetMaterialColorRecursive(name, true);
            if( color != null )
            {
                return color;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds an FCleanupHelper only when the object lacks one, so repeated calls share a single
    /// helper.
    /// </summary>
    public static void AddCleanupObject( this GameObject obj, UnityEngine.Object cleanupObj )
    {
        FCleanupHelper cleanup = obj.GetComponent< FCleanupHelper >();
        if( cleanup == null )
        {
            cleanup = obj.AddComponent< FCleanupHelper >();
        }

        cleanup.AddCleanupObject( cleanupObj );
    }

    /// <summary>
    /// Children first, then this node. Sets enabled on every Renderer and leaves the rest of each
    /// object active.
    /// </summary>
    public static void SetRendererEnabledRecursive(this GameObject obj, bool enable)
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetRendererEnabledRecursive(enable);
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            renderer.enabled = enable;
        }
    }

    /// <summary>
    /// Pre-order: appends every object in the subtree, starting with obj, plus each renderer's
    /// instanced materials. Both lists must be non-null, and they are appended to, not cleared.
    /// </summary>
    public static void GetObjectsAndMaterialsRecursive(this GameObject obj, ref List<GameObject> outObjects, ref List<Material> outMaterials)
    {
        outObjects.Add(obj);

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );                
            }

            outMaterials.AddRange(mats);
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.GetObjectsAndMaterialsRecursive(ref outObjects, ref outMaterials);
        }
    }

    /// <summary>
    /// Reads sharedMaterials, so nothing is instanced or tracked. With ignoreParticles, only
    /// MeshRenderer and SkinnedMeshRenderer count, which drops particle, trail and any other
    /// renderer types.
    /// </summary>
    public static void GetSharedMaterialsRecursive(this GameObject obj, ref List<Material> outMaterials, bool ignoreParticles = false)
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            if( !ignoreParticles || renderer is SkinnedMeshRenderer || renderer is MeshRenderer )
            {
                Material[] mats = renderer.sharedMaterials;
                outMaterials.AddRange( mats );
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.GetSharedMaterialsRecursive(ref outMaterials, ignoreParticles);
        }
    }

    /// <summary>
    /// Overload where the render queue is required, so it is always written, unlike the overload
    /// that takes an optional newRenderQueue. Layers change only when newLayer is zero or more.
    /// </summary>
    public static void SetMaterialMiscRecursive(this GameObject obj, int renderQueue, Color color, Color tintColor, int newLayer = -1 )
    {
        if( newLayer >= 0 )
        {
            obj.layer = newLayer;
        }

        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                mats[i].renderQueue = renderQueue;
                mats[i].color = color;
                mats[i].SetColor("_AdditiveTintColor", tintColor);
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetMaterialMiscRecursive(renderQueue, color, tintColor, newLayer);
        }
    }

    /// <summary>
    /// Post-order: every child subtree is processed before function runs on obj, so the root is
    /// handled last. The child count is re-read on each loop pass.
    /// </summary>
    public static void ApplyFunctionRecursive(this GameObject obj, Action<GameObject> function)
    {
        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.ApplyFunctionRecursive(function);
        }

        function(obj);
    }

    /// <summary>
    /// Pre-order: sets obj's layer, then each child's subtree in turn.
    /// </summary>
    public static void SetLayerRecursive( this GameObject obj, int layer )
    {
        obj.layer = layer;

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild(i).gameObject;
            child.SetLayerRecursive( layer );
        }
    }

    /// <summary>
    /// Delegates to FUtil.FindBoneRecursive, starting from this object's transform.
    /// </summary>
    public static Transform FindBoneRecursive(this GameObject obj, string name)
    {
        return FUtil.FindBoneRecursive(name, obj.transform);
    }

    /// <summary>
    /// Turns off light probes, shadow casting and shadow receiving on every renderer in the
    /// subtree. It then clamps bright emission through HackSetLDREmissionRecursive.
    /// </summary>
    public static void SetupForUILighting(this GameObject root)
    {
        root.ApplyFunctionRecursive(
            (obj) => {
                Renderer renderer = obj.GetComponent<Renderer>();
                if( renderer != null )
                {
                    renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    renderer.receiveShadows = false;
                }
            });

        root.HackSetLDREmissionRecursive();
    }

    /// <summary>
    /// Builds a slash path by prepending parent names until root is reached. For example, for a
    /// leaf under A/B with root A, it returns "A/B/leaf". When root is not an ancestor, the path
    /// runs up to the scene root.
    /// </summary>
    public static string GetPathToGameObject( this GameObject gameObject, GameObject root )
    {
        if( gameObject == root )
        {
            return gameObject.name;
        }

        System.Text.StringBuilder path = new System.Text.StringBuilder( gameObject.name );
        for( Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent )
        {
            path.Insert( 0, "/" );
            path.Insert( 0, parent.gameObject.name );

            if( parent.gameObject == root )
            {
                break;
            }
        }

        return path.ToString();
    }

    /// <summary>
    /// Pairs every collider under gameObject with every collider under ignoreObject, so n by m
    /// colliders cost n times m calls. GetComponentsInChildren skips inactive objects by default,
    /// so their colliders are not changed.
    /// </summary>
    public static void IgnoreCollisionRecursive( this GameObject gameObject, GameObject ignoreObject, bool ignore = true )
    {
        if( gameObject == null || ignoreObject == null )
        {
            return;
        }

        Collider[] thisCollider = gameObject.GetComponentsInChildren<Collider>();
        if( thisCollider == null )
        {
            return;
        }

        Collider[] ignoreCollider = ignoreObject.GetComponentsInChildren<Collider>();
        if( ignoreCollider == null )
        {
            return;
        }

        for( int i = 0; i < thisCollider.Length; ++i )
        {
            for( int u = 0; u < ignoreCollider.Length; ++u )
            {
                Physics.IgnoreCollision( thisCollider[i], ignoreCollider[u], ignore );
            }
        }
    }

    /// <summary>
    /// Picks the enabled state with the largest weight. On a tie the first one enumerated wins.
    /// Returns null when there is no Animation or no state is enabled.
    /// </summary>
    public static AnimationState GetHighestWeightedAnimationState( this GameObject gameObject )
    {
        Animation animation = gameObject.GetComponentInChildren<Animation>();
        if( animation == null )
        {
            return null;
        }

        AnimationState highestState = null;
        float highestWeight = float.MinValue;
        foreach( AnimationState state in animation )
        {
            if( !state.enabled )
            {
                continue;
            }

            if( state.weight > highestWeight )
            {
                highestWeight = state.weight; 
                highestState = state;
            }
        }

        return highestState;
    }

    /// <summary>
    /// Returns 0 when no state is active, which a caller cannot tell apart from a clip at its
    /// start.
    /// </summary>
    public static float GetHighestWeightedAnimationTime( this GameObject gameObject )
    {
        AnimationState highestState = gameObject.GetHighestWeightedAnimationState();
        if( highestState == null )
        {
            return 0.0f;
        }

        return highestState.time;
    }


    /// <summary>
    /// Returns 0 when no state is active, the same value as a clip at its start.
    /// </summary>
    public static float GetHighestWeightedAnimationTimeNormalized( this GameObject gameObject )
    {
        AnimationState highestState = gameObject.GetHighestWeightedAnimationState();
        if( highestState == null )
        {
            return 0.0f;
        }

        return highestState.normalizedTime;
    }

    /// <summary>
    /// Rescales any _EmissionColor whose RGB length exceeds cLDRCutoff down to that length, keeping
    /// its hue. For example, (3,0,0) with alpha 0.5 becomes (2,0,0); the new Color constructor sets
    /// alpha to 1, so the original alpha is not kept.
    /// </summary>
    public static void HackSetLDREmissionRecursive( this GameObject obj )
    {
        Renderer renderer = obj.GetComponent<Renderer>();
        if( renderer != null )
        {
            Material[] mats = renderer.materials;
            for( int i = 0; i < mats.Length; ++i )
            {
                FMaterialCleanupHelper.TrackMaterialForCleanup( obj, mats[i] );
                if( mats[i].HasProperty( "_EmissionColor" ) )
                {
                    Color emissionColor = mats[i].GetColor( "_EmissionColor" );
                    float emissionLum = Mathf.Sqrt( emissionColor.r * emissionColor.r +
                                                    emissionColor.g * emissionColor.g +
                                                    emissionColor.b * emissionColor.b );
                    if( emissionLum > cLDRCutoff )
                    {
                        float rescale = cLDRCutoff / emissionLum;

                        Color cutoffColor = new Color( rescale * emissionColor.r, rescale * emissionColor.g, rescale * emissionColor.b );
                        mats[i].SetColor( "_EmissionColor", cutoffColor );
                    }
                }
            }
        }

        for( int i = 0; i < obj.transform.childCount; ++i )
        {
            GameObject child = obj.transform.GetChild( i ).gameObject;
            child.HackSetLDREmissionRecursive();
        }
    }

    /// <summary>
    /// A case-sensitive suffix test on the object name: "leftholder" matches, "LeftHolder" does
    /// not. A null object returns false.
    /// </summary>
    public static bool IsFlippedHolderObject( this GameObject obj )
    {
        if( obj == null )
        {
            return false;
        }

        return obj.name.EndsWith( "holder" );
    }
	
    /// <summary>
    /// Ignores collisions between the two subtrees, then restores them after ignoreTime seconds of
    /// scaled time through a coroutine started by FUnityServices.
    /// </summary>
    public static void IgnoreCollisionsForTime(this GameObject gameObject, GameObject ignoreObject, float ignoreTime)
    {
        FUnityServices.Start( DoIgnoreCollisionsForTime( gameObject, ignoreObject, ignoreTime ) );
    }

    /// <summary>
    /// If either object has been destroyed by the time the wait ends, the Unity null check in
    /// IgnoreCollisionRecursive makes the restore step return without doing anything.
    /// </summary>
    static IEnumerator DoIgnoreCollisionsForTime( GameObject a, GameObject b, float ignoreTime )
    {
        a.IgnoreCollisionRecursive(b, true);

        yield return new WaitForSeconds( ignoreTime );

        a.IgnoreCollisionRecursive(b, false);
    }

    /// <summary>
    /// Moves the active part of the subtree to tempLayer and restores each object's own earlier
    /// layer after ignoreTime seconds of scaled time.
    /// </summary>
    public static void ChangeLayerForTime( this GameObject gameObject, int tempLayer, float ignoreTime )
    {
        FUnityServices.Start( DoChangeLayerForTime( gameObject, tempLayer, ignoreTime ) );
    }

    static IEnumerator DoChangeLayerForTime( GameObject a, int tempLayer, float ignoreTime )
    {
        // Includes the root. GetComponentsInChildren skips inactive objects by default, so those
        // keep their layer throughout.
        Transform[] transforms = a.GetComponentsInChildren< Transform >();

        // originalLayers is filled in step with transforms, so index i in both refers to the same
        // object when restoring.
        List<int> originalLayers = new List<int>();
        for( int i = 0; i < transforms.Length; ++i )
        {
            GameObject child = transforms[ i ].gameObject;
            int origLayer = child.layer;
            originalLayers.Add( origLayer );
            child.layer = tempLayer;
        }

        yield return new WaitForSeconds( ignoreTime );

        // object may have already been destroyed, so we cant just go by
        // the saved GameObjects
        for( int i = 0; i < transforms.Length; ++i )
        {
            // A destroyed Transform compares equal to null in Unity, so objects removed during the
            // wait are skipped.
            if( transforms[i] == null )
            {
                continue;
            }

            GameObject child = transforms[i].gameObject;
            if( child == null )
            {
                continue;
            }
            
            child.layer = originalLayers[i];
        }
    }

    /// <summary>
    /// Starts at the parent, so a component on go itself is never returned. The nearest ancestor
    /// wins, and null is returned when no ancestor has one.
    /// </summary>
    public static T GetComponentInParents< T >( this GameObject go ) where T : Component
    {
        for( Transform traverse = go.transform.parent; traverse != null; traverse = traverse.parent )
        {
            T result = traverse.gameObject.GetComponent< T >();
            if( result != null )
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Appends matches from go itself upward, nearest first, to a caller-supplied non-null list.
    /// The matches are delivered only through the list; the method returns null.
    /// </summary>
    public static T GetComponentsInSelfAndParents< T >( this GameObject go, ref List< T > results ) where T : Component
    {
        for( Transform traverse = go.transform; traverse != null; traverse = traverse.parent )
        {
            T result = traverse.gameObject.GetComponent< T >();
            if( result != null )
            {
                results.Add( result );
            }
        }

        return null;
    }

    /// <summary>
    /// Sets isKinematic on every Rigidbody in the subtree, children first, and skips objects
    /// without one.
    /// </summary>
    public static void SetKinematicRecursive( this GameObject rootGO, bool kinematic )
    {
        rootGO.ApplyFunctionRecursive(
            (go) =>{
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if( rb == null )
                {
                    return;
                }

                rb.isKinematic = kinematic;
            }
         );

    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the components are still present for the
    /// rest of this frame. A null object does nothing.
    /// </summary>
    public static void DestroyComponents<T>(this GameObject go) where T : Component
    {
        if( go == null )
        {
            return;
        }
        
        T[] components = go.GetComponents<T>();
        if( components == null )
        {
            return;
        }

        for( int i = 0; i < components.Length; ++i )
        {
            GameObject.Destroy( components[ i ] );
        }
    }

    /// <summary>
    /// DestroyImmediate removes each component at once, so later code in the same frame no longer
    /// finds them.
    /// </summary>
    public static void DestroyComponentsImmediate<T>(this GameObject go) where T : Component
    {
        if( go == null )
        {
            return;
        }

        T[] components = go.GetComponents<T>();
        if( components == null )
        {
            return;
        }

        for( int i = 0; i < components.Length; ++i )
        {
            GameObject.DestroyImmediate( components[ i ] );
        }
    }

    /// <summary>
    /// Reused by every capped stop call instead of allocating per call. Its contents are only
    /// meaningful up to the count returned by the latest GetParticles.
    /// </summary>
    public static ParticleSystem.Particle[] sParticleTemp = new ParticleSystem.Particle[ cParticleLifetimeMaxCount ];
}
