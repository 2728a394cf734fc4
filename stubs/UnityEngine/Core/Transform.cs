// Stand-in for UnityEngine.Transform: the object hierarchy with local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        private Vector3 mLocalPosition = Vector3.zero;
        private Quaternion mLocalRotation = Quaternion.identity;
        private Vector3 mLocalScale = Vector3.one;

        internal Transform()
        {
        }

        public bool hasChanged { get; set; } = true;

        internal void CopyLocalFrom(Transform other)
        {
            mLocalPosition = other.mLocalPosition;
            mLocalRotation = other.mLocalRotation;
            mLocalScale = other.mLocalScale;
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return mChildren.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, while
            // Unity throws a UnityException about the child being out of bounds.
            return mChildren[index];
        }

        public IEnumerator GetEnumerator()
        {
            return new List<Transform>(mChildren).GetEnumerator();
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            SetParentNoActivate(p, worldPositionStays);
            mGameObject.EnterScene();
        }

        /// <summary>Links this transform under 'p' without updating scene membership or active state.</summary>
        internal void SetParentNoActivate(Transform p, bool worldPositionStays)
        {
            if (p == mParent)
            {
                return;
            }
            for (Transform t = p; t != null; t = t.mParent)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (mParent != null)
            {
                mParent.mChildren.Remove(this);
            }
            mParent = p;
            if (p != null)
            {
                p.mChildren.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = p == null ? Vector3.one : p.lossyScale;
                mLocalScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            hasChanged = true;
        }

        /// <summary>Finds a child by name, or by a path of names such as "Arm/Hand" (inactive children included).</summary>
        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            string[] parts = n.Split('/');
            Transform current = this;
            foreach (string part in parts)
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.mChildren)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; hasChanged = true; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; hasChanged = true; }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = mLocalScale;
                for (Transform t = mParent; t != null; t = t.mParent)
                {
                    s = Vector3.Scale(s, t.mLocalScale);
                }
                return s;
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
                return mParent == null ? local : mParent.localToWorldMatrix * local;
            }
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 result = mLocalRotation * Vector3.Scale(mLocalScale, p) + mLocalPosition;
            return mParent == null ? result : mParent.TransformPoint(result);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = mParent == null ? p : mParent.InverseTransformPoint(p);
            Vector3 unrotated = Quaternion.Inverse(mLocalRotation) * (local - mLocalPosition);
            return new Vector3(Div(unrotated.x, mLocalScale.x), Div(unrotated.y, mLocalScale.y), Div(unrotated.z, mLocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = mLocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                rotation = rotation * Quaternion.AngleAxis(angle, axis);
            }
            else
            {
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir == Vector3.zero)
            {
                return;
            }
            rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
