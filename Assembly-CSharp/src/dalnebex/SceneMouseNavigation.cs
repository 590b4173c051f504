using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// The camera's navigation. SetNewCameraPosition flies the camera to a new pose over
    /// DurationInterpolation seconds, interpolatingToNewCameraPos being set while it does.
    /// </summary>
    public class SceneMouseNavigation : dalnebexBehavior
    {
        public float DurationInterpolation = 1f;
        [ReadOnly]
        public bool interpolatingToNewCameraPos;

        Vector3 startPosition;
        Quaternion startRotation;
        Vector3 targetPosition;
        Quaternion targetRotation;
        float progress;

        /// <summary>
        /// The camera looks along targetrot from distance in front of targetpos; jump sets the pose
        /// at once.
        /// </summary>
        public void SetNewCameraPosition(Vector3 targetpos, float distance, Vector3 targetrot, bool jump)
        {
            targetRotation = Quaternion.Euler(targetrot);
            targetPosition = targetpos - targetRotation * Vector3.forward * distance;
            startPosition = transform.position;
            startRotation = transform.rotation;
            progress = 0;
            interpolatingToNewCameraPos = !jump;
            if (jump)
            {
                transform.position = targetPosition;
                transform.rotation = targetRotation;
            }
        }

        void LateUpdate()
        {
            if (!interpolatingToNewCameraPos)
                return;
            progress = Mathf.Min(1f, progress + Time.deltaTime / DurationInterpolation);
            var t = Mathf.SmoothStep(0f, 1f, progress);
            transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            transform.rotation = Quaternion.Lerp(startRotation, targetRotation, t);
            if (progress >= 1f)
                interpolatingToNewCameraPos = false;
        }
    }
}
