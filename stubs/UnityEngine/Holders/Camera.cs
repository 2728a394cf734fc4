// Stand-in for UnityEngine.Camera: keeps its settings and converts between world, viewport and screen from its transform and projection; draws nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        private float mFieldOfView = 60f;
        private float mOrthographicSize = 5f;
        private bool mOrthographic;
        private float mNearClipPlane = 0.3f;
        private float mFarClipPlane = 1000f;
        private float mAspect = -1f;
        private Rect mRect = new Rect(0f, 0f, 1f, 1f);
        private bool mHasCustomProjection;
        private Matrix4x4 mProjectionMatrix;
        private readonly Dictionary<CameraEvent, List<CommandBuffer>> mCommandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public RenderTexture targetTexture { get; set; }

        /// <summary>The enabled camera tagged "MainCamera" among the live objects.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera")
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        /// <summary>The camera being rendered; nothing renders here, so there is none.</summary>
        public static Camera current
        {
            get { return null; }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (Camera cam in FindObjectsOfType<Camera>())
                {
                    if (cam.enabled && cam.gameObject.activeInHierarchy)
                    {
                        result.Add(cam);
                    }
                }
                return result.ToArray();
            }
        }

        public bool orthographic
        {
            get { return mOrthographic; }
            set { mOrthographic = value; }
        }

        public float orthographicSize
        {
            get { return mOrthographicSize; }
            set { mOrthographicSize = value; }
        }

        public float nearClipPlane
        {
            get { return mNearClipPlane; }
            set { mNearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return mFarClipPlane; }
            set { mFarClipPlane = value; }
        }

        public Rect rect
        {
            get { return mRect; }
            set { mRect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(mRect.x * w, mRect.y * h, mRect.width * w, mRect.height * h);
            }
        }

        public float aspect
        {
            get
            {
                if (mAspect > 0f)
                {
                    return mAspect;
                }
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { mAspect = value; }
        }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (mHasCustomProjection)
                {
                    return mProjectionMatrix;
                }
                if (mOrthographic)
                {
                    float halfW = mOrthographicSize * aspect;
                    return Matrix4x4.Ortho(-halfW, halfW, -mOrthographicSize, mOrthographicSize, mNearClipPlane, mFarClipPlane);
                }
                return Matrix4x4.Perspective(mFieldOfView, aspect, mNearClipPlane, mFarClipPlane);
            }
            set
            {
                mProjectionMatrix = value;
                mHasCustomProjection = true;
            }
        }

        public void ResetProjectionMatrix()
        {
            mHasCustomProjection = false;
        }

        /// <summary>World to camera space: the camera looks down its local -z (OpenGL convention).</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 flip = Matrix4x4.identity;
                flip.m22 = -1f;
                return flip * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix
        {
            get { return worldToCameraMatrix.inverse; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 camPos = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(camPos.x, camPos.y, camPos.z, 1f);
            float w = clip.w != 0f ? clip.w : 1f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -camPos.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float w = r.width != 0f ? r.width : 1f;
            float h = r.height != 0f ? r.height : 1f;
            return new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z);
        }

        /// <summary>The world point at viewport (x, y) lying position.z units in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 nearPt;
            Vector3 farPt;
            ViewportToCameraSpace(position, out nearPt, out farPt);
            float dz = farPt.z - nearPt.z;
            float t = dz != 0f ? (-position.z - nearPt.z) / dz : 0f;
            Vector3 camPt = nearPt + (farPt - nearPt) * t;
            return cameraToWorldMatrix.MultiplyPoint(camPt);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 nearPt;
            Vector3 farPt;
            ViewportToCameraSpace(position, out nearPt, out farPt);
            Matrix4x4 toWorld = cameraToWorldMatrix;
            Vector3 origin = toWorld.MultiplyPoint(nearPt);
            Vector3 end = toWorld.MultiplyPoint(farPt);
            return new Ray(origin, (end - origin).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }

        private void ViewportToCameraSpace(Vector3 viewport, out Vector3 nearPt, out Vector3 farPt)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            float x = viewport.x * 2f - 1f;
            float y = viewport.y * 2f - 1f;
            nearPt = inv.MultiplyPoint(new Vector3(x, y, -1f));
            farPt = inv.MultiplyPoint(new Vector3(x, y, 1f));
        }

        /// <summary>Renders nothing: there is no display.</summary>
        public void Render()
        {
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!mCommandBuffers.TryGetValue(evt, out list))
            {
                list = new List<CommandBuffer>();
                mCommandBuffers[evt] = list;
            }
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (mCommandBuffers.TryGetValue(evt, out list))
            {
                // Only the first occurrence of the buffer is removed here; Unity removes every
                // occurrence of a buffer added more than once to the same event.
                list.Remove(buffer);
            }
        }
    }
}
