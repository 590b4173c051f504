namespace dalnebex
{
    /// <summary>
    /// A int output of the PLC: the PLC writes it, the simulation reads it.
    /// </summary>
    public class PLCOutputInt : Signal<int>
    {
    }
}
