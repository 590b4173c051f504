using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// A light barrier: occupied while a collider is in its beam, reporting that to its PLC input
    /// and remembering what last entered. Its ray is drawn while ShowSensorLinerenderer is set.
    /// </summary>
    public class Sensor : dalnebexBehavior
    {
        public bool ShowSensorLinerenderer = true;
        public PLCInputBool SensorOccupied;
        [ReadOnly]
        public bool Occupied;
        [ReadOnly]
        public GameObject LastTriggeredBy;

        int collidersInBeam;
        LineRenderer ray;

        void Start()
        {
            ray = Global.AddComponentIfNotExisting<LineRenderer>(gameObject);
        }

        void Update()
        {
            ray.enabled = ShowSensorLinerenderer;
        }

        void OnTriggerEnter(Collider other)
        {
            collidersInBeam++;
            LastTriggeredBy = other.gameObject;
            SetOccupied();
        }

        void OnTriggerExit(Collider other)
        {
            if (collidersInBeam > 0)
                collidersInBeam--;
            SetOccupied();
        }

        void SetOccupied()
        {
            Occupied = collidersInBeam > 0;
            if (SensorOccupied != null)
                SensorOccupied.Value = Occupied;
        }
    }
}
