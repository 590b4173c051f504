using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Lets the PLC set the speed of the Drive on the same object.
    /// </summary>
    [RequireComponent(typeof(Drive))]
    public class Drive_Speed : dalnebexBehavior
    {
        public PLCOutputFloat Speed;

        Drive drive;

        void Awake()
        {
            drive = GetComponent<Drive>();
        }

        void FixedUpdate()
        {
            if (Speed != null)
                drive.TargetSpeed = Speed.Value;
        }
    }
}
