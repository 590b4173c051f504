using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// A motor axis: moves at TargetSpeed (mm/s, or degrees/s when Rotational) along or about
    /// Direction in local space, from the pose it had at start.
    /// </summary>
    public class Drive : dalnebexBehavior
    {
        public Vector3 Direction = Vector3.right;
        public bool Rotational;
        public float TargetSpeed;
        [ReadOnly]
        public float CurrentSpeed;
        [ReadOnly]
        public float CurrentPosition;

        Vector3 startPosition;
        Quaternion startRotation;

        void Start()
        {
            startPosition = transform.localPosition;
            startRotation = transform.localRotation;
        }

        void FixedUpdate()
        {
            CurrentSpeed = TargetSpeed;
            CurrentPosition += CurrentSpeed * Time.fixedDeltaTime;
            if (Rotational)
                transform.localRotation = startRotation * Quaternion.AngleAxis(CurrentPosition, Direction);
            else
                transform.localPosition = startPosition + Direction.normalized * (CurrentPosition / 1000f);
        }
    }
}
