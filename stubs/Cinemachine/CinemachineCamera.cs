// Stand-in for Unity.Cinemachine.CinemachineCamera, CameraTarget and LensSettings (Cinemachine 3),
// values only: the camera keeps what it follows and its lens; no camera is moved.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct CameraTarget
    {
        /// <summary>The object the camera follows.</summary>
        public Transform TrackingTarget;
    }

    [Serializable]
    public struct LensSettings
    {
        /// <summary>Half the view height in world units, for an orthographic camera.</summary>
        public float OrthographicSize;
    }

    public class CinemachineCamera : MonoBehaviour
    {
        public CameraTarget Target;

        /// <summary>Starts as the package's default lens (orthographic size 10).</summary>
        public LensSettings Lens = new LensSettings { OrthographicSize = 10f };
    }
}
