// Stand-in for UnityEngine physics 2D/3D (bodies, colliders, joints, casts, collisions, layers): settings are kept, nothing is simulated and casts hit nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    /// <summary>Layer names: the engine's built-in ones, and each other name given the next free user layer (8..31) on first use.</summary>
    public struct LayerMask
    {
        private static readonly string[] sNames = new string[32];
        private int mMask;

        static LayerMask()
        {
            sNames[0] = "Default";
            sNames[1] = "TransparentFX";
            sNames[2] = "Ignore Raycast";
            sNames[4] = "Water";
            sNames[5] = "UI";
        }

        public int value
        {
            get { return mMask; }
            set { mMask = value; }
        }

        private static string Key(string name)
        {
            return name.Replace(" ", "").ToLowerInvariant();
        }

        /// <summary>
        /// A name that matches no layer is given the next free layer from 8 to 31 and kept for
        /// later calls, unlike Unity, which returns -1 for a name with no layer defined. Matching
        /// here ignores spaces and letter case, so "ignoreraycast" gives 2.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            string key = Key(layerName);
            for (int i = 0; i < sNames.Length; i++)
            {
                if (sNames[i] != null && Key(sNames[i]) == key)
                {
                    return i;
                }
            }
            for (int i = 8; i < sNames.Length; i++)
            {
                if (sNames[i] == null)
                {
                    sNames[i] = layerName;
                    return i;
                }
            }
            return -1;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly bool[,] sIgnoreLayers = new bool[32, 32];
        private static readonly HashSet<(Collider, Collider)> sIgnoredPairs = new HashSet<(Collider, Collider)>();

        /// <summary>
        /// Always reports no hit and leaves hitInfo at its defaults, unlike Unity, which casts the
        /// ray against the scene's colliders. RaycastAll, SphereCastAll and OverlapSphere below
        /// likewise always return empty arrays.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            return new RaycastHit[0];
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return new Collider[0];
        }

        /// <summary>
        /// Always false here, because nothing in this class ever writes the layer table, unlike
        /// Unity, where Physics.IgnoreLayerCollision sets the value this returns.
        /// </summary>
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return sIgnoreLayers[layer1, layer2];
        }

        /// <summary>
        /// The pair is stored in both orders, but no cast or contact here ever reads it. In Unity
        /// the call stops the two colliders from colliding.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                sIgnoredPairs.Add((collider1, collider2));
                sIgnoredPairs.Add((collider2, collider1));
            }
            else
            {
                sIgnoredPairs.Remove((collider1, collider2));
                sIgnoredPairs.Remove((collider2, collider1));
            }
        }
    }

    /// <summary>A rigid body's settings and velocities: nothing moves it, forces are not integrated.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 centerOfMass { get; set; }

        private bool mSleeping;

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        /// <summary>
        /// AddForce and the other Add*Force and torque methods ignore their arguments and leave
        /// velocity unchanged, unlike Unity, which applies them to the body in the physics step.
        /// </summary>
        public void AddForce(Vector3 force) { }
        public void AddForce(Vector3 force, ForceMode mode) { }
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { }
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { }

        /// <summary>
        /// Sleep and WakeUp only set a private flag that nothing reads, while in Unity they stop
        /// and resume the body's simulation.
        /// </summary>
        public void Sleep()
        {
            mSleeping = true;
        }

        public void WakeUp()
        {
            mSleeping = false;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool simulated { get; set; } = true;

        private bool mSleeping;

        public void AddForce(Vector2 force) { }

        public void WakeUp()
        {
            mSleeping = false;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        /// <summary>World bounds of the collider's shape (shapes override; a plain collider is a point).</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 min = b.min;
            Vector3 max = b.max;
            return new Vector3(Math.Clamp(position.x, min.x, max.x), Math.Clamp(position.y, min.y, max.y), Math.Clamp(position.z, min.z, max.z));
        }

        internal Bounds WorldBox(Vector3 localCenter, Vector3 localSize)
        {
            Vector3 c = transform.TransformPoint(localCenter);
            Vector3 s = transform.lossyScale;
            Vector3 size = new Vector3(Math.Abs(localSize.x * s.x), Math.Abs(localSize.y * s.y), Math.Abs(localSize.z * s.z));
            return new Bounds(c, size);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds
        {
            get { return WorldBox(center, size); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get { return WorldBox(center, new Vector3(radius * 2f, radius * 2f, radius * 2f)); }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the capsule's height: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        public override Bounds bounds
        {
            get
            {
                float d = radius * 2f;
                Vector3 size = new Vector3(d, d, d);
                float h = Math.Max(height, d);
                if (direction == 0) { size.x = h; }
                else if (direction == 1) { size.y = h; }
                else { size.z = h; }
                return WorldBox(center, size);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null)
                {
                    return base.bounds;
                }
                Bounds local = sharedMesh.bounds;
                return WorldBox(local.center, local.size);
            }
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody2D>(); }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public class FixedJoint : Joint
    {
    }

    /// <summary>Cloth settings: nothing is simulated.</summary>
    public class Cloth : Component
    {
        public Vector3 externalAcceleration { get; set; }
        public Vector3 randomAcceleration { get; set; }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
    }

    /// <summary>A 3D contact as handed to OnCollision*; none arises here (nothing is simulated), but code can build one.</summary>
    public class Collision
    {
        public Collider collider { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get { return rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null; }
        }

        public GameObject gameObject
        {
            get { return transform != null ? transform.gameObject : null; }
        }
    }

    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public Vector2 relativeVelocity { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];

        public Rigidbody2D rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }

        public int GetContacts(ContactPoint2D[] into)
        {
            int n = Math.Min(into.Length, contacts.Length);
            Array.Copy(contacts, into, n);
            return n;
        }
    }

    public class TerrainData : Object
    {
        private float[,] mHeights = new float[1, 1];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public int heightmapWidth
        {
            get { return mHeights.GetLength(1); }
        }

        public int heightmapHeight
        {
            get { return mHeights.GetLength(0); }
        }

        public Vector3 heightmapScale
        {
            get
            {
                return new Vector3(size.x / Math.Max(heightmapWidth - 1, 1), size.y, size.z / Math.Max(heightmapHeight - 1, 1));
            }
        }

        /// <summary>The height (world units) at heightmap sample (x, y).</summary>
        public float GetHeight(int x, int y)
        {
            x = Math.Clamp(x, 0, heightmapWidth - 1);
            y = Math.Clamp(y, 0, heightmapHeight - 1);
            return mHeights[y, x] * size.y;
        }

        /// <summary>The surface normal at normalized (x, y), from the neighbouring samples.</summary>
        public Vector3 GetInterpolatedNormal(float x, float y)
        {
            int ix = (int)(x * (heightmapWidth - 1));
            int iy = (int)(y * (heightmapHeight - 1));
            Vector3 scale = heightmapScale;
            float dx = GetHeight(ix + 1, iy) - GetHeight(ix - 1, iy);
            float dz = GetHeight(ix, iy + 1) - GetHeight(ix, iy - 1);
            return new Vector3(-dx / (2f * scale.x), 1f, -dz / (2f * scale.z)).normalized;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        /// <summary>The first enabled terrain among the live objects.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>())
                {
                    if (t.enabled && t.gameObject.activeInHierarchy)
                    {
                        return t;
                    }
                }
                return null;
            }
        }
    }
}
