using System;
using UnityEngine;

namespace dalnebex
{
    [Serializable]
    public class HMIHighlight
    {
        public Renderer[] renderers;
    }

    /// <summary>
    /// A machine part shown on the HMI; its renderers are what gets highlighted for its errors.
    /// Left empty, they are the renderers under this object.
    /// </summary>
    public class HMIObject : dalnebexBehavior
    {
        public HMIHighlight highlight = new HMIHighlight();

        void Awake()
        {
            if (highlight.renderers == null || highlight.renderers.Length == 0)
                highlight.renderers = GetComponentsInChildren<Renderer>(true);
        }
    }
}
