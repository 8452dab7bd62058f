// Stand-in for UnityEngine.Camera and UnityEngine.Screen (Unity 6 engine API): a camera is values and
// the projection maths between the world and a 1920x1080 screen; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>Enabled cameras in the order they were enabled.</summary>
        static readonly List<Camera> s_Enabled = new List<Camera>();

        /// <summary>Vertical field of view of a perspective camera, the engine's default.</summary>
        const float FieldOfView = 60f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in s_Enabled)
                {
                    if (camera != null && camera.gameObject.IsLive && camera.CompareTag("MainCamera"))
                        return camera;
                }
                return null;
            }
        }

        /// <summary>The full screen: the stand-in's screen is 1920x1080.</summary>
        public Rect pixelRect => new Rect(0f, 0f, Screen.Width, Screen.height);

        void OnEnable() => s_Enabled.Add(this);

        void OnDisable() => s_Enabled.Remove(this);

        /// <summary>Screen pixels for x and y; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight <= 0f)
                return new Vector3(0f, 0f, local.z);
            float halfWidth = halfHeight * Screen.Width / Screen.height;
            float x = (local.x / halfWidth * 0.5f + 0.5f) * Screen.Width;
            float y = (local.y / halfHeight * 0.5f + 0.5f) * Screen.height;
            return new Vector3(x, y, local.z);
        }

        /// <summary>The ray through a screen point: from the camera plane (orthographic) or the camera's position.</summary>
        internal void ScreenPointToRay(Vector2 screen, out Vector3 origin, out Vector3 direction)
        {
            float nx = screen.x / Screen.Width * 2f - 1f;
            float ny = screen.y / Screen.height * 2f - 1f;
            float aspect = (float)Screen.Width / Screen.height;
            if (orthographic)
            {
                origin = transform.position + transform.rotation * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f);
                direction = transform.forward;
            }
            else
            {
                float tan = (float)Math.Tan(FieldOfView * 0.5f * Math.PI / 180.0);
                origin = transform.position;
                direction = (transform.rotation * new Vector3(nx * tan * aspect, ny * tan, 1f)).normalized;
            }
        }

        /// <summary>Half the visible world height at <paramref name="depth"/> in front of the camera.</summary>
        internal float HalfHeightAt(float depth)
        {
            if (orthographic)
                return orthographicSize;
            return depth * (float)Math.Tan(FieldOfView * 0.5f * Math.PI / 180.0);
        }
    }

    public static class Screen
    {
        /// <summary>Width of the stand-in's screen in pixels.</summary>
        internal const int Width = 1920;

        public static int height => 1080;
    }
}
