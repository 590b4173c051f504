using System;
using UnityEngine;

namespace dalnebex
{
    [Serializable]
    public class SignalStatus
    {
        public bool Connected;
    }

    /// <summary>
    /// A PLC signal on its own GameObject, named by that object. Interfaces find the signals under
    /// them and keep Status.Connected up to date.
    /// </summary>
    public class Signal : dalnebexBehavior
    {
        public SignalStatus Status = new SignalStatus();
        /// <summary>
        /// Import data (symbol, address, datatype) when an interface made this signal.
        /// </summary>
        [HideInInspector]
        public InterfaceSignal Origin;

        public virtual bool IsInput => false;
        public virtual InterfaceSignal.TYPE Type => InterfaceSignal.TYPE.UNKNOWN;
        public virtual object GetValue() => null;
        public virtual void SetValue(object value)
        {
        }
    }

    /// <summary>
    /// A signal holding one value of type T.
    /// </summary>
    public class Signal<T> : Signal
    {
        public T Value;

        public override InterfaceSignal.TYPE Type =>
            typeof(T) == typeof(bool) ? InterfaceSignal.TYPE.BOOLEAN :
            typeof(T) == typeof(float) ? InterfaceSignal.TYPE.FLOAT :
            typeof(T) == typeof(int) ? InterfaceSignal.TYPE.DOUBLE : InterfaceSignal.TYPE.UNKNOWN;

        public override object GetValue() => Value;

        public override void SetValue(object value)
        {
            Value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
