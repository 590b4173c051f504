using UnityEngine.Events;

namespace dalnebex
{
    /// <summary>
    /// A toggle in the toolbar; what it switches is wired to its two events.
    /// </summary>
    public class rvUIToolbarButton : dalnebexBehavior
    {
        public UnityEvent OnToggleOn = new UnityEvent();
        public UnityEvent OnToggleOff = new UnityEvent();
    }
}
