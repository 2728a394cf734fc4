// Stands in for the Cinemachine package: camera components as data holders, no camera work.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineFramingTransposer : MonoBehaviour
    {
        public float m_ScreenX = 0.5f;
        public float m_ScreenY = 0.5f;
        public float m_DeadZoneWidth;
        public float m_DeadZoneHeight;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        /// <summary>The pipeline components sit on the camera's object or its (pipeline) children.</summary>
        public T GetCinemachineComponent<T>() where T : MonoBehaviour
        {
            return GetComponentInChildren<T>();
        }
    }
}
