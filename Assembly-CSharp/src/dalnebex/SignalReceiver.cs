using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Applies received JSON values to the signals of the same name under a GameObject.
    /// </summary>
    public class SignalReceiver
    {
        readonly GameObject root;

        public SignalReceiver(GameObject root)
        {
            this.root = root;
        }

        /// <summary>
        /// Sets each named signal; returns the values as the signals now hold them.
        /// </summary>
        public Dictionary<string, object> ApplySignals(string json)
        {
            var applied = new Dictionary<string, object>();
            var values = JObject.Parse(json);
            foreach (var signal in root.GetComponentsInChildren<Signal>(true))
            {
                if (!values.TryGetValue(signal.name, out var token))
                    continue;
                signal.SetValue(((JValue)token).Value);
                applied[signal.name] = signal.GetValue();
            }
            return applied;
        }
    }
}
