// Stands in for the PigeonCoopToolkit trails asset (PigeonCoopToolkit.Effects.Trails): trail components as data holders.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class TrailRenderer_Base : MonoBehaviour
    {
    }

    public class SmoothTrail : TrailRenderer_Base
    {
    }
}
