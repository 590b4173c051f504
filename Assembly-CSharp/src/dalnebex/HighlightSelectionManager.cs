/*
 * Swaps a renderer's shared materials for slots of the one highlight material and keeps the
 * originals per renderer; Deselect puts them back and then forgets the renderer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Shows a selected renderer in the highlight material and gives it its own materials back
    /// when deselected.
    /// </summary>
    public class HighlightSelectionManager : AbstractSelectionManager
    {
        public Material HighlightMaterial;

        readonly Dictionary<Renderer, Material[]> selected = new Dictionary<Renderer, Material[]>();

        public override void Select(Renderer renderer)
        {
            // A repeated Select stops here, so the saved set stays the original materials and not
            // the highlight.
            if (renderer == null || selected.ContainsKey(renderer))
                return;
            var materials = renderer.sharedMaterials;
            selected[renderer] = materials;
            // Always at least one slot, so a renderer without materials still shows highlighted;
            // three materials give three slots.
            var highlighted = new Material[Mathf.Max(1, materials.Length)];
            for (int i = 0; i < highlighted.Length; i++)
                highlighted[i] = HighlightMaterial;
            renderer.sharedMaterials = highlighted;
        }

        public override void Deselect(Renderer renderer)
        {
            if (renderer == null || !selected.TryGetValue(renderer, out var materials))
                return;
            renderer.sharedMaterials = materials;
            selected.Remove(renderer);
        }
    }
}
