using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Marks renderers as selected; selecting twice is the same as once.
    /// </summary>
    public abstract class AbstractSelectionManager : dalnebexBehavior
    {
        public abstract void Select(Renderer renderer);
        public abstract void Deselect(Renderer renderer);
    }
}
