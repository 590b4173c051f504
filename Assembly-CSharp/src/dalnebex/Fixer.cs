using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Holds the MUs placed in its area (a compartment, a conveyor end): a part left there is
    /// fixed under this object, and one that a gripper takes is let go.
    /// </summary>
    public class Fixer : dalnebexBehavior
    {
        [ReadOnly]
        public List<MU> MUSFixed = new List<MU>();

        readonly List<MU> musInArea = new List<MU>();

        public void Fix(MU mu)
        {
            if (!MUSFixed.Contains(mu))
                MUSFixed.Add(mu);
            mu.transform.SetParent(transform, true);
        }

        void OnTriggerEnter(Collider other)
        {
            var mu = other.GetComponentInParent<MU>();
            if (mu != null && !musInArea.Contains(mu))
                musInArea.Add(mu);
        }

        void OnTriggerExit(Collider other)
        {
            var mu = other.GetComponentInParent<MU>();
            if (mu != null)
                musInArea.Remove(mu);
        }

        void FixedUpdate()
        {
            // A part that a gripper holds belongs to the gripper; one that nothing holds stays
            // here.
            MUSFixed.RemoveAll(mu => mu == null || mu.transform.parent != transform);
            foreach (var mu in musInArea)
            {
                if (mu != null && mu.GetComponentInParent<Grip>() == null)
                    Fix(mu);
            }
        }
    }
}
