/*
 * Holds a camera pose in this object's transform. At play time StartFlight asks the main camera's
 * SceneMouseNavigation to fly there, and WaitUntilDone lets a coroutine wait for that flight. In
 * the editor, the buttons copy the pose between Camera.current and this transform in either
 * direction. Follow eases the assigned camera toward the pose by a fraction on each call.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace dalnebex
{
    public class CameraTarget : MonoBehaviour
    {
        SceneMouseNavigation nav;

        public Camera camera;

        private void Awake()
        {
            nav = Camera.main.GetComponent<SceneMouseNavigation>();
        }

        public IEnumerator WaitUntilDone()
        {
            // Yields one frame at a time while the navigation still reports an interpolation in
            // progress.
            while (nav.interpolatingToNewCameraPos)
                yield return null;
        }


        [Button]
        public void StartFlight()
        {
            if (Application.isPlaying)
            {
                // Passes the pose as position and Euler angles; the 0 and false arguments go to
                // SceneMouseNavigation unchanged.
                nav.SetNewCameraPosition(transform.position, 0, transform.eulerAngles, false);
            }
        }

        [Button]
        void SetToView()
        {
            Camera currentCamera = GetCurrentCamera();
            if (currentCamera != null)
            {
                transform.position = currentCamera.transform.position;
                transform.rotation = currentCamera.transform.rotation;
            }
            else
            {
                Debug.LogWarning("No camera found to set position and rotation.");
            }
        }

        [Button]
        void Preview()
        {
            Camera currentCamera = GetCurrentCamera();
            if (currentCamera != null)
            {
                currentCamera.transform.position = transform.position;
                currentCamera.transform.rotation = transform.rotation;
            }
            else
            {
                Debug.LogWarning("No camera found to preview position and rotation.");
            }
        }

        public void Follow(float lerp)
        {
            if (camera != null)
            {
                // lerp is the share of the remaining gap closed per call. With 0.01, each call
                // moves 1% of the way, so the camera approaches the target more and more slowly.
                camera.transform.position = Vector3.Lerp(camera.transform.position, transform.position, lerp);
                camera.transform.rotation = Quaternion.Lerp(camera.transform.rotation, transform.rotation, lerp);

            }
            else
            {
                Debug.LogWarning("No camera found to follow position and rotation.");
            }
        }
        Camera GetCurrentCamera()
        {
            // Camera.current can be null, so both callers check it before using it.
            return Camera.current;
        }


    }
}
