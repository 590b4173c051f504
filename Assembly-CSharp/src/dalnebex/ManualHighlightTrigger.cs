/*
 * A frame after Start, invokes the toolbar button's toggle-on event, then its toggle-off event one
 * frame later.
 */
using System.Collections;
using UnityEngine;
namespace dalnebex
{
    public class ManualHighlightTrigger : MonoBehaviour
    {
        public rvUIToolbarButton button;
        void Start()
        {
            StartCoroutine(StartRoutine());
        }
        IEnumerator StartRoutine()
        {
            // Waiting one frame lets other components finish their own Start first.
            yield return null;
            button.OnToggleOn.Invoke();
            yield return null;
            button.OnToggleOff.Invoke();
        }

    }
}
