/*
 * Fires random scene errors one after another through the error manager. Update polls
 * IsReadyForNext, which allows a new error only when no popup is active and the current error is
 * absent or only a warning. The coroutine then waits a random delay, restores any unresolved
 * current error, triggers a randomly picked HMIError and waits again before allowing the next run.
 */
using System.Collections;
using UnityEngine;
namespace dalnebex
{
    public class AutoErrorTrigger : MonoBehaviour
    {
        public Vector2 timing;

        public HMIErrorManager manager;
        public HMIError[] errors;
        public HMIError error;
        /// <summary>
        /// Set before the coroutine starts and cleared at its end, so Update never runs two
        /// routines at once.
        /// </summary>
        private bool busy = false;
        void Start()
        {
            errors = FindObjectsByType<HMIError>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        void Update()
        {
            if (IsReadyForNext() == true && busy == false)
            {
                busy = true;
                StartCoroutine(ErrorTriggerRoutine());
            }
        }

        bool IsReadyForNext()
        {
            if (manager.IsErrorActive == true)
                return false;
            if (manager.currentError == null)
                return true;
            if (manager.currentError.errorType == HMIError.ErrorType.Warning)
                return true;
            return false;
        }


        IEnumerator ErrorTriggerRoutine()
        {
            // timing.x is the shortest and timing.y the longest delay in seconds; with (5, 10) the
            // wait is anywhere from 5 to 10 seconds.
            yield return new WaitForSeconds(Random.Range(timing.x, timing.y));

            if (manager.currentError != null && manager.currentError.resolved == false)
            {
                // Waits for the manager to finish restoring the earlier error, including its panel
                // animation, before the next error replaces it.
                yield return manager.RestoreRoutine();

            }


            // The int overload excludes the upper bound, so the index runs from 0 to Length - 1.
            int index = Random.Range(0, errors.Length);
            error = errors[index];
            error.Trigger();

            yield return new WaitForSeconds(Random.Range(timing.x, timing.y));
            busy = false;
        }

    }
}
