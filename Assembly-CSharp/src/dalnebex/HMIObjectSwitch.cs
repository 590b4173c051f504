/*
 * Collects every HMIObject in the scene at Start, including inactive ones, and hides them all.
 * EnableHMIObjects and DisableHMIObjects then switch that whole set on or off together. The list
 * is fixed at Start, so objects created later are not affected.
 */
using UnityEngine;

namespace dalnebex
{
    public class HMIObjectSwitch : MonoBehaviour
    {
        private HMIObject[] hmiObjects;

        void Start()
        {
            hmiObjects = FindObjectsByType<HMIObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            if (hmiObjects.Length == 0)
            {
                Debug.LogWarning("No HMIObject components found in children.");
            }

            DisableHMIObjects();
        }

        public void EnableHMIObjects()
        {
            foreach (var obj in hmiObjects)
            {
                obj.gameObject.SetActive(true);
            }
        }

        public void DisableHMIObjects()
        {
            foreach (var obj in hmiObjects)
            {
                obj.gameObject.SetActive(false);
            }
        }

    }
}
