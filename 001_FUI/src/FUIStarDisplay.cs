/*
 * Animated star rating: a progress bar fills over a set time while empty stars sit along it at
 * given fractions. As the fill reaches each star's fraction, the matching filled star drops in
 * with sound, tween, camera shake and an effect. SetStarData and Layout must run before Start;
 * HandleUpdate is registered while the node is on stage and drives the animation on unscaled time
 * until Done.
 */
using UnityEngine;
using System.Collections.Generic;

public class FUIStarDisplay : FNode
{
    protected FUIProgressBar mStarBar;
    protected List< FSprite > mEmptyStars = new List< FSprite >();
    protected List< FSprite > mFullStars = new List< FSprite >();
    protected List< GameObjectNode > mStarFX = new List< GameObjectNode >();
    protected int mNumberStars;
    protected List< float > mStarPercentages = new List< float >();
    protected float mAnimationPercentage;

    protected int mNextStarIndex = -1;
    protected float mTimer;
	protected float mTotalTime;
	protected float mStarAnimationTime;

    protected Vector2 mSize = Vector2.zero;

    public FUIStarDisplay( string name, int maximumStars ) : base( name )
    {
        mStarBar = new FUIProgressBar( Name + ".StarBar", "ProgressBarBackground.png", "ProgressBarForeground.png", false, false );
        mStarBar.SetParent( this );

        for( int i = 0; i < maximumStars; ++i ) {
            FSprite emptyStar = new FSprite( Name + ".EmptyStar"+i, "Star.Empty.png" );
            emptyStar.SetParent( this );
            mEmptyStars.Add( emptyStar );

            GameObjectNode fxNode = new GameObjectNode( "Prefabs/World/FXScore" + (i+1) + "Star" );
            fxNode.SetParent( emptyStar );
            fxNode.GameObject.SetActive( false );
            mStarFX.Add( fxNode );

            FSprite filledStar = new FSprite( Name + ".Star"+i, "Star.png" );
            filledStar.SetParent( emptyStar );
            filledStar.ExpandToFill( emptyStar );
            filledStar.Visible = false;
            mFullStars.Add( filledStar );
        }
    }

    public bool Started
    {
        get; protected set;
    }

    public bool Done
    {
        get; protected set;
    }

    public void SetStarData( int numberStars, List< float > starPercentages, float animationPercentage, float totalTime, float starAnimationTime )
    {
        // Resets the timer and next-star index but not Started or Done, so a display that already
        // finished stays Done. Each fraction is a share of totalTime and also a position along the
        // bar.
        mTimer = 0;
        mNumberStars = numberStars;
        mAnimationPercentage = animationPercentage;
		mTotalTime = totalTime;
        mStarPercentages.Clear();
        for( int i = 0; i < starPercentages.Count; ++i ) {
            mStarPercentages.Add( starPercentages[ i ] );
        }
        mNextStarIndex = 0;
		mStarAnimationTime = starAnimationTime;
    }

    public void Layout(Vector2 size)
    {
        mSize = size;

        // The bar is shortened by one star width (the height) so stars stay inside the node. With
        // size 300x40, the bar is 260x20 and centered, and a star at fraction 0.5 is docked at x =
        // 130.
        float barSize = mSize.x - mSize.y;

        mStarBar.DockInside( this, InnerDock.C, new Vector2( barSize, mSize.y / 2.0f ), 0.0f, 0.0f );
        Vector2 starSize = new Vector2( size.y, size.y );

        // mStarPercentages must have no more entries than the maximumStars given to the
        // constructor, since the star lists are indexed by it.
        for( int i = 0; i < mStarPercentages.Count; ++i ) {
            mEmptyStars[ i ].DockInside( this, InnerDock.NW, starSize, Mathf.FloorToInt( barSize * mStarPercentages[ i ] ), 0.0f );
            mStarFX[ i ].DockInside( mEmptyStars[ i ], InnerDock.C, 1,1, 0.0f, 0.0f );
        }
    }

    public void Start()
    {
        Started = true;
    }

    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();

        // Removing before adding keeps the update from being registered twice if the node is added
        // to the stage again.
        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
        Futile.Instance.AddSignalUpdate(HandleUpdate);
    }

    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();

        Futile.Instance.RemoveSignalUpdate(HandleUpdate);
    }

    protected override void HandleUpdate()
    {
        base.HandleUpdate();
        if( Done || !Started ) {
            return;
        }

        mTimer += Time.unscaledDeltaTime;

        float percentDone = mTimer / mTotalTime;
        mStarBar.SetPercentage( percentDone, false, false );

        for( int i = 0; i < mStarPercentages.Count; ++i ) {
            // Empty stars are raised above the bar each frame so the bar never draws over them.
            mEmptyStars[ i ].MoveToTop();
        }

        // Finishes once the fill has passed mAnimationPercentage and mNumberStars stars have been
        // started. With totalTime 2, fractions 0.3, 0.6, 0.9 and two stars earned, stars start at
        // 0.6 s and 1.2 s and the third is never reached by index.
        if( percentDone >= mAnimationPercentage && mNextStarIndex >= mNumberStars ) {

            Done = true;
            return;
        }

        if( mNextStarIndex >= mStarPercentages.Count ) {
            return;
        }

        if( mNextStarIndex < mStarPercentages.Count ) {
            float timeNeeded = mStarPercentages[ mNextStarIndex ] * mTotalTime;
            // At most one star starts per frame, once the timer passes its fraction of the total
            // time.
            if( mTimer < timeNeeded ) {
                return;
            }
        }

        FSprite starToShow = mFullStars[ mNextStarIndex ];

        // The star begins five times larger, invisible and turned back by a random angle. It then
        // fades in over a quarter of the animation time while shrinking to 1 and turning forward
        // by the same angle back to zero.
        float starRot = FRandom.Generic.RangeFloat( 30, 150 );
        starToShow.Rotation = -starRot;
        starToShow.Visible = true;
        starToShow.Scale = 5;
        starToShow.Alpha = 0;

		// Copied into a local because mNextStarIndex is incremented before the delegate runs.
		int starIndex = mNextStarIndex;

		string starSound = "Star1";
		if(mNextStarIndex == 0) {
			starSound = "Star1";
		}
		else if(mNextStarIndex == 1) {
			starSound = "Star2";
		}
		else if(mNextStarIndex == 2) {
			starSound = "Star3";
		}

        starToShow.AddAction( new FEntityActionSequence(
			 new FEntityActionCallMethod( delegate {FApp.SoundManager.PlaySoundSet(starSound);}, false ),
			new FEntityActionDelay(0.1f, false),
			new FEntityActionSpawn(
			new FEntityActionTweenPropertyToFloat(mStarAnimationTime/4f, "Alpha", 1, GoEaseType.SineIn),
			new FEntityActionTweenPropertyToFloat(mStarAnimationTime, "Scale", 1, GoEaseType.SineIn),
			new FEntityActionTweenPropertyByFloat(mStarAnimationTime, "Rotation", starRot, GoEaseType.SineIn)
        ),
			new FEntityActionCallMethod( delegate{StarLand(starIndex);}, false)
		));

        // Move to next star.
        mNextStarIndex++;
    }

    protected void StarLand(int starIndex)
	{
		if(FApp.HookWorld != null) {
			FApp.HookWorld.ShakeCamerasImpulse(0.1f, -1 * Vector3.forward);
		}

		// Lights the star's effect prefab after its tween ends, together with a short camera shake
		// if a hook world exists.
		if( starIndex >= 0 && starIndex <= mStarFX.Count) {
			mStarFX[starIndex].GameObject.SetActive(true);
		}
		
	}
}
