/*
 * In Awake, finds the objects in two selected groups and gives each one a CollisionDetector. It
 * passes each detector the two materials and a layer, static or dynamic, and links the detector
 * back to this checker. Awake assigns the materials before each detector's Start copies them.
 * Detectors call OnCollission, which records each detector once and raises a PLC input. A reset
 * comes from the inspector button or from a true PLC output checked each physics step. It resets
 * every recorded detector and lowers the input.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    public class CollissionChecker : MonoBehaviour
    {
        [Header("Settings")]
        public Material MaterialIsColliding;
        public Material MaterialHasCollided;
        [Dropdown("GetGroups")]
        public string StaticCollissionGroup;
        [Dropdown("GetGroups")]
        public string DynamicCollissionGroup;
        
        /// <summary>
        /// These must name layers defined in the project. LayerMask.NameToLayer returns -1 for an
        /// unknown name.
        /// </summary>
        public string StaticCollissionLayer = "g4a CollissionStatic";
        public string DynamicCollissionLayer = "g4a CollissionDynamic";
        [Header("Collission IO's")]
        public PLCOutputBool ResetCollissions;
        public PLCInputBool DetectedCollissions;
        public List<CollisionDetector> Collided = new();
        bool resetsignal;
        bool detectedsignal;

        void Awake()
        {
            // Get all with static group
            List<GameObject> statics = Global.GetAllWithGroup(StaticCollissionGroup);
            List<GameObject> dynamics = Global.GetAllWithGroup(DynamicCollissionGroup);

            int staticcollissionlayer = LayerMask.NameToLayer(StaticCollissionLayer);
            int dynamiccollissionlayer = LayerMask.NameToLayer(DynamicCollissionLayer);

            foreach (GameObject dynamic in dynamics)
            {
                CollisionDetector detector = Global.AddComponentIfNotExisting<CollisionDetector>(dynamic);
                detector.MaterialHasCollided = this.MaterialHasCollided;
                detector.MaterialIsColliding = this.MaterialIsColliding;
                detector.gameObject.layer = dynamiccollissionlayer;
                detector.CollissionChecker = this;
            }

            // An object that is in both groups ends up on the static layer, because this loop runs
            // last.
            foreach (GameObject stat in statics)
            {
                CollisionDetector detector = Global.AddComponentIfNotExisting<CollisionDetector>(stat);
                detector.MaterialHasCollided = this.MaterialHasCollided;
                detector.MaterialIsColliding = this.MaterialIsColliding;
                detector.gameObject.layer = staticcollissionlayer;
                detector.CollissionChecker = this;
            }
            // These null checks are cached here, so signals assigned after Awake are ignored.
            resetsignal = ResetCollissions != null;
            detectedsignal = DetectedCollissions != null;
        }

        List<string> GetGroups()
        {
            return Global.GetGroups();
        }

        public void OnCollission(CollisionDetector detector)
        {
           
            // The input rises only on a detector's first hit and stays true until a reset.
            if (!Collided.Contains(detector))
            {
                Collided.Add(detector);
                if (detectedsignal)
                {
                    DetectedCollissions.Value = true;
                }
            }

        }


        [Button("Reset", EButtonEnableMode.Always)]
        public void ResetCollission()
        {
            foreach (CollisionDetector collisiondetector in Collided)
            {
                collisiondetector.ResetCollission();
            }
            // Each detector has already cleared its own state and materials, so only the list
            // remains to empty.
            Collided.Clear();
            if (detectedsignal)
            {
                DetectedCollissions.Value = false;
            }
        }

        public List<BehaviorInterfaceConnection> GetConnections()
        {
            // Always returns two entries, even when a signal is unassigned. GetSignals drops the
            // null ones, so with only DetectedCollissions set it returns one signal.
            return new List<BehaviorInterfaceConnection>
            {
                new BehaviorInterfaceConnection { Name = nameof(ResetCollissions), Signal = ResetCollissions },
                new BehaviorInterfaceConnection { Name = nameof(DetectedCollissions), Signal = DetectedCollissions }
            };
        }

        public List<Signal> GetSignals()
        {
            return GetConnections().FindAll(c => c.Signal != null).ConvertAll(c => c.Signal);
        }

        private void FixedUpdate()
        {
            // While the output is held true, this resets on every physics step, so any new
            // collision is cleared on the next step.
            if (resetsignal && ResetCollissions.Value)
            {
                ResetCollission();
            }
        }
    }
}
