namespace dalnebex
{
    /// <summary>
    /// A bool output of the PLC: the PLC writes it, the simulation reads it.
    /// </summary>
    public class PLCOutputBool : Signal<bool>
    {
    }
}
