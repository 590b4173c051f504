using System;

namespace dalnebex
{
    /// <summary>
    /// Links a behavior's signal field to the signal that an interface provides.
    /// </summary>
    [Serializable]
    public class BehaviorInterfaceConnection
    {
        public string Name;
        public Signal Signal;
    }
}
