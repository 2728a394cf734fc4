/*
 * Keeps a list of impact points and picks one at random, either from all points or from those that
 * accept a given incoming direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FImpactPoints : MonoBehaviour
{
    public List< FImpactPoint > Points = new List< FImpactPoint >();

    public void Clear()
    {
        Points.Clear();
    }

    public FImpactPoint GetRandomPoint( FRandom random )
    {
        if( Points.Count <= 0 )
            return null;

        return Points[ random.RangeInt( 0, Points.Count - 1 ) ];
    }

    public FImpactPoint GetPointForDirection( Cardinal incomingDirection,FRandom random )
    {
        if( Points.Count <= 0 )
            return null;

        int lastPointIndex = Points.Count - 1;
        int randPoint = random.RangeInt( 0, lastPointIndex );

        // Scans from a random start and wraps around, so every point is checked once. For example,
        // with 3 points and a start of 2 the order is 2, 0, 1. If none accepts the direction, the
        // loop ends back at the start and returns null.
        int pointToCheck = randPoint;
        do
        {
            FImpactPoint point = Points[ pointToCheck ];
            if( point.IsValidForDirection( incomingDirection ) )
            {
                return point;
            }

            pointToCheck++;
            if( pointToCheck > lastPointIndex )
                pointToCheck = 0;

        } while( pointToCheck != randPoint );

        return null;
    }
}
