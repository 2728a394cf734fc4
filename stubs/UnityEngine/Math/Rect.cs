// Stand-in for UnityEngine.Rect (2D rectangle: x/y are the minimum corner).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        private float mXMin;
        private float mYMin;
        private float mWidth;
        private float mHeight;

        public Rect(float x, float y, float width, float height)
        {
            mXMin = x;
            mYMin = y;
            mWidth = width;
            mHeight = height;
        }

        public Rect(Vector2 position, Vector2 size)
        {
            mXMin = position.x;
            mYMin = position.y;
            mWidth = size.x;
            mHeight = size.y;
        }

        public void Set(float x, float y, float width, float height)
        {
            mXMin = x;
            mYMin = y;
            mWidth = width;
            mHeight = height;
        }

        public float x { get { return mXMin; } set { mXMin = value; } }
        public float y { get { return mYMin; } set { mYMin = value; } }
        public float width { get { return mWidth; } set { mWidth = value; } }
        public float height { get { return mHeight; } set { mHeight = value; } }

        public Vector2 size
        {
            get { return new Vector2(mWidth, mHeight); }
            set { mWidth = value.x; mHeight = value.y; }
        }

        public Vector2 center
        {
            get { return new Vector2(mXMin + mWidth / 2f, mYMin + mHeight / 2f); }
            set { mXMin = value.x - mWidth / 2f; mYMin = value.y - mHeight / 2f; }
        }

        public Vector2 min
        {
            get { return new Vector2(xMin, yMin); }
            set { xMin = value.x; yMin = value.y; }
        }

        public Vector2 max
        {
            get { return new Vector2(xMax, yMax); }
            set { xMax = value.x; yMax = value.y; }
        }

        // Setting a min edge keeps the opposite edge in place.
        public float xMin
        {
            get { return mXMin; }
            set { float oldXMax = xMax; mXMin = value; mWidth = oldXMax - mXMin; }
        }

        public float yMin
        {
            get { return mYMin; }
            set { float oldYMax = yMax; mYMin = value; mHeight = oldYMax - mYMin; }
        }

        public float xMax
        {
            get { return mWidth + mXMin; }
            set { mWidth = value - mXMin; }
        }

        public float yMax
        {
            get { return mHeight + mYMin; }
            set { mHeight = value - mYMin; }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        /// <summary>
        /// Only the plain form of Overlaps is here. Unity's Overlaps(other, allowInverse) first
        /// flips rects with negative width or height. This one compares the edges as stored, so
        /// such rects are tested unflipped.
        /// </summary>
        public bool Overlaps(Rect other)
        {
            return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
        }

        public bool Equals(Rect other)
        {
            return mXMin.Equals(other.mXMin) && mYMin.Equals(other.mYMin) && mWidth.Equals(other.mWidth) && mHeight.Equals(other.mHeight);
        }

        public override bool Equals(object other)
        {
            return other is Rect && Equals((Rect)other);
        }

        public override int GetHashCode()
        {
            return mXMin.GetHashCode() ^ (mWidth.GetHashCode() << 2) ^ (mYMin.GetHashCode() >> 2) ^ (mHeight.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
