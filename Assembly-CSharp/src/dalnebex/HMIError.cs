/*
 * Describes one fault bound to a scene object: its code, texts, severity, popup flag and camera
 * target. Start takes the renderers from the parent HMIObject's highlight so the manager can
 * highlight them. Trigger passes this error to HMIErrorManager, which sets resolved to false;
 * restoring sets it back to true.
 */
using NaughtyAttributes;
using UnityEngine;

namespace dalnebex
{
    public class HMIError : MonoBehaviour
    {
        public enum ErrorType { Error, Warning, Info }

        public string errorCode;
        public string errorDescription;
        public string errorSummary;
        public ErrorType errorType;
        public bool IsPopup = false;

        [HideInInspector]
        public Renderer[] renderers;
        public CameraTarget cameraTarget;

        public bool resolved = true;

        HMIErrorManager manager;

        void Start()
        {
            HMIObject h = GetComponentInParent<HMIObject>();
            renderers = h.highlight.renderers;
            manager = FindFirstObjectByType<HMIErrorManager>();
        }

        [Button]
        public void Trigger()
        {
            // Looked up again here so the Trigger button also works before Start has run.
            manager = FindFirstObjectByType<HMIErrorManager>();
            manager.Trigger(this);
        }

    }
}
