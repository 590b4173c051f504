using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Turns the signals under a GameObject into JSON, name to value. Only the values that changed
    /// since they were last sent or received are taken, so two sides never echo each other.
    /// </summary>
    public class SignalSender
    {
        readonly GameObject root;
        readonly Dictionary<string, object> known = new Dictionary<string, object>();

        public SignalSender(GameObject root)
        {
            this.root = root;
        }

        /// <summary>
        /// The changed values as a JSON object, or null when nothing changed.
        /// </summary>
        public string GetChangedSignalsJson()
        {
            var changed = new JObject();
            foreach (var signal in root.GetComponentsInChildren<Signal>(true))
            {
                var value = signal.GetValue();
                if (known.TryGetValue(signal.name, out var last) && Equals(last, value))
                    continue;
                known[signal.name] = value;
                changed[signal.name] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
            return changed.Count == 0 ? null : changed.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Takes every value as changed at the next call, as a side that just joined needs.
        /// </summary>
        public void ResendAll()
        {
            known.Clear();
        }

        /// <summary>
        /// Records values that arrived from the other side as known there.
        /// </summary>
        public void Received(Dictionary<string, object> values)
        {
            foreach (var pair in values)
                known[pair.Key] = pair.Value;
        }
    }
}
