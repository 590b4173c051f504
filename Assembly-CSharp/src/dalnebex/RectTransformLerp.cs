/*
 * The two public routines return coroutines that the caller must run. Each slide starts from
 * wherever the panel is at that moment, so a slide that follows an interrupted one carries on from
 * the midway point.
 */
using System.Collections;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Slides a UI panel between its out and in positions over Duration seconds.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectTransformLerp : dalnebexBehavior
    {
        public Vector2 PositionIn;
        public Vector2 PositionOut;
        public float Duration = 0.3f;

        public IEnumerator LerpInRoutine()
        {
            return LerpTo(PositionIn);
        }

        public IEnumerator LerpOutRoutine()
        {
            return LerpTo(PositionOut);
        }

        IEnumerator LerpTo(Vector2 target)
        {
            var rect = (RectTransform)transform;
            var start = rect.anchoredPosition;
            // Progress follows frame time; a Duration of 0 or less skips the loop and jumps
            // straight to the target.
            for (float t = 0; t < Duration; t += Time.deltaTime)
            {
                rect.anchoredPosition = Vector2.Lerp(start, target, t / Duration);
                yield return null;
            }
            // The last step in the loop stays below 1, so the exact target is set after it.
            rect.anchoredPosition = target;
        }
    }
}
