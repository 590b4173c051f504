using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Statistics: how long a machine spent in each state, with the state it is in now.
    /// </summary>
    public class StatStates : dalnebexBehavior
    {
        [ReadOnly]
        public string CurrentState = "";

        public readonly Dictionary<string, float> SecondsInState = new Dictionary<string, float>();

        float stateStart;

        /// <summary>
        /// Reports the current state; it may be called every step with the same name.
        /// </summary>
        public void State(string name)
        {
            if (name == CurrentState)
                return;
            if (CurrentState != "")
            {
                SecondsInState.TryGetValue(CurrentState, out var seconds);
                SecondsInState[CurrentState] = seconds + Time.time - stateStart;
            }
            CurrentState = name;
            stateStart = Time.time;
        }
    }
}
