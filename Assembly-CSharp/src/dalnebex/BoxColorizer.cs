/*
 * Tints every child MeshRenderer, either with the colour of the tooltip entry RandomTooltipContent
 * picked or back to white. Init must run before SetColor. It reads content.current, which
 * RandomTooltipContent fills in Awake, so that entry is already set by the time Start runs.
 */
using NaughtyAttributes;
using UnityEngine;

namespace dalnebex
{
    public class BoxColorizer : MonoBehaviour
    {
        RandomTooltipContent content;
       MeshRenderer[] renderers;
        MaterialPropertyBlock propertyBlock;
        public Color contentColor;

        void Start()
        {
            Init();
        } 

        public void Init()
        {
            content = GetComponent<RandomTooltipContent>();
            renderers = GetComponentsInChildren<MeshRenderer>();

            propertyBlock =  new MaterialPropertyBlock();
            contentColor = content.current.color;
        }

        [Button]
        public void SetContentColor()
        {
            SetColor(contentColor);
        }

        [Button]
        public void RestoreColor()
        {
            SetColor(Color.white);
        }
    

        void SetColor(Color color)
        {
            foreach (MeshRenderer renderer in renderers)
            {
                // Reads the renderer's existing block first, so only _BaseColor changes and other
                // per-renderer overrides are kept.
                renderer.GetPropertyBlock(propertyBlock);
                propertyBlock.SetColor("_BaseColor", color);
                renderer.SetPropertyBlock(propertyBlock);
            }
        }
    }
}
