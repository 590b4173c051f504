using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// A gripper: while PickObjects is set it takes the MUs it touches and carries them as its
    /// children; PlaceObjects lets every held MU go where it is.
    /// </summary>
    public class Grip : dalnebexBehavior
    {
        public bool PickObjects;
        public bool PlaceObjects;
        [ReadOnly]
        public List<MU> PickedMUs = new List<MU>();

        readonly List<MU> musTouching = new List<MU>();

        void OnTriggerEnter(Collider other)
        {
            var mu = other.GetComponentInParent<MU>();
            if (mu != null && !musTouching.Contains(mu))
                musTouching.Add(mu);
        }

        void OnTriggerExit(Collider other)
        {
            var mu = other.GetComponentInParent<MU>();
            if (mu != null)
                musTouching.Remove(mu);
        }

        void FixedUpdate()
        {
            if (PickObjects)
            {
                foreach (var mu in musTouching)
                {
                    if (mu != null && !PickedMUs.Contains(mu))
                    {
                        mu.transform.SetParent(transform, true);
                        PickedMUs.Add(mu);
                    }
                }
            }
            if (PlaceObjects)
            {
                foreach (var mu in PickedMUs)
                {
                    if (mu != null)
                        mu.transform.SetParent(null, true);
                }
                PickedMUs.Clear();
            }
        }
    }
}
