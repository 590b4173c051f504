using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Base of the interfaces to PLCs and other programs: owns the signals under it, one
    /// GameObject each, and tracks whether the connection is up.
    /// </summary>
    public class InterfaceBaseClass : dalnebexBehavior
    {
        [ReadOnly]
        public bool IsConnected;

        [HideInInspector]
        public List<InterfaceSignal> InterfaceSignals = new List<InterfaceSignal>();

        public virtual void OpenInterface()
        {
        }

        public virtual void CloseInterface()
        {
        }

        public void OnConnected()
        {
            IsConnected = true;
            SetSignalsConnected(true);
        }

        public void OnDisconnected()
        {
            IsConnected = false;
            SetSignalsConnected(false);
        }

        /// <summary>
        /// Rebuilds InterfaceSignals from the Signal components under this interface and counts
        /// inputs and outputs.
        /// </summary>
        public void UpdateInterfaceSignals(ref int inputs, ref int outputs)
        {
            inputs = 0;
            outputs = 0;
            InterfaceSignals.Clear();
            foreach (var signal in GetComponentsInChildren<Signal>(true))
            {
                var direction = signal.IsInput ? InterfaceSignal.DIRECTION.IN : InterfaceSignal.DIRECTION.OUT;
                var interfaceSignal = signal.Origin ?? new InterfaceSignal(signal.name, direction, signal.Type);
                interfaceSignal.Signal = signal;
                InterfaceSignals.Add(interfaceSignal);
                if (signal.IsInput)
                    inputs++;
                else
                    outputs++;
            }
        }

        /// <summary>
        /// Makes the signal object under this interface, named after the signal; an IN signal
        /// becomes a PLC input, any other a PLC output, and DOUBLE an int. An object of the same
        /// name is reused.
        /// </summary>
        public Signal AddSignal(InterfaceSignal interfaceSignal)
        {
            var input = interfaceSignal.Direction == InterfaceSignal.DIRECTION.IN;
            System.Type type;
            switch (interfaceSignal.Type)
            {
                case InterfaceSignal.TYPE.BOOLEAN:
                    type = input ? typeof(PLCInputBool) : typeof(PLCOutputBool);
                    break;
                case InterfaceSignal.TYPE.FLOAT:
                    type = input ? typeof(PLCInputFloat) : typeof(PLCOutputFloat);
                    break;
                default:
                    type = input ? typeof(PLCInputInt) : typeof(PLCOutputInt);
                    break;
            }

            var signalObject = Global.AddGameObjectIfNotExisting(interfaceSignal.Name, gameObject);
            var signal = (Signal)(signalObject.GetComponent(type) ?? signalObject.AddComponent(type));
            signal.Origin = interfaceSignal;
            interfaceSignal.Signal = signal;
            return signal;
        }

        public void Error(string text)
        {
            Debug.LogError(name + " - " + text);
        }

        void SetSignalsConnected(bool connected)
        {
            foreach (var signal in GetComponentsInChildren<Signal>(true))
                signal.Status.Connected = connected;
        }
    }
}
