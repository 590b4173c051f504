/*
 * Turns a mesh into a convex trigger and swaps its materials to show collision state: colliding
 * now, collided earlier, or untouched. Start builds the material lists, so it must run before any
 * trigger callback. Entering a trigger records the other object, updates the display and, if a
 * checker was set before Start, reports this detector to it. Leaving clears only the
 * current-contact flag, and a reset clears everything and restores the original look.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace dalnebex
{
    public class CollisionDetector : MonoBehaviour
    {
        /// <summary>
        /// The three lists are parallel. Each has one entry per material slot of the renderer, and
        /// the two state lists repeat a single material in every slot.
        /// </summary>
        List<Material> materialsstandard = new ();
        List<Material> materialsiscolliding = new ();
        List<Material> materialshascollided = new ();
        public Material MaterialIsColliding;
        public Material MaterialHasCollided;
        public bool HasCollided = false;
        public bool IsColliding = false;
        [ReadOnly]
        public List<GameObject> CollidedWith;

        MeshRenderer meshrenderer;
        MeshCollider meshcollider;
        [ReadOnly]
        public CollissionChecker CollissionChecker;
        /// <summary>
        /// Cached once in Start, so a checker assigned after Start is never notified.
        /// </summary>
        bool collisioncheckernotnull;

        private void Awake()
        {
            CollidedWith = new List<GameObject>();
        }

        void Start()
        {
           
          meshrenderer = GetComponent<MeshRenderer>();
            
            if (meshrenderer != null)
            {
                meshcollider = Global.AddComponentIfNotExisting<MeshCollider>(gameObject);
                meshcollider.convex = true;
                meshcollider.isTrigger = true;
                
                // The renderer's starting materials become the standard look that a reset
                // restores.
                meshrenderer.GetMaterials(materialsstandard);
              
                for (int i = 0; i < materialsstandard.Count; i++)
                {
                    materialshascollided.Add(MaterialHasCollided);
                    materialsiscolliding.Add(MaterialIsColliding);
                }
            }
            collisioncheckernotnull = CollissionChecker !=null;
        }

        private void OnTriggerEnter(Collider other)
        {
            HasCollided = true;
            IsColliding = true;
            // Repeated contacts with the same object are not added again.
            if (!CollidedWith.Contains(other.gameObject))
            {
                CollidedWith.Add(other.gameObject);
            }
            ChangeDisplay();
            if (collisioncheckernotnull)
            {
                CollissionChecker.OnCollission(this);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            // HasCollided stays true, so after enter then exit the display switches to the
            // has-collided materials.
            IsColliding = false;
            ChangeDisplay();
        }

        [Button("Reset", EButtonEnableMode.Always)]
        public void ResetCollission()
        {
            IsColliding = false;
            HasCollided = false;
            CollidedWith.Clear();
            ChangeDisplay();
        }

        void ChangeDisplay()
        {
           
           
            // IsColliding takes priority over HasCollided. The last branch covers the only
            // remaining case, both flags false.
            if (IsColliding)
            {
                meshrenderer.materials = materialsiscolliding.ToArray();
            }
            else if (HasCollided)
            {
                meshrenderer.materials = materialshascollided.ToArray();
            }
            else if (!IsColliding && !HasCollided)
            {
                meshrenderer.materials = materialsstandard.ToArray();
            }
        }
    }
}
