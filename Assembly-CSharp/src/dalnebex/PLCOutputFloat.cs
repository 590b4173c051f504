namespace dalnebex
{
    /// <summary>
    /// A float output of the PLC: the PLC writes it, the simulation reads it.
    /// </summary>
    public class PLCOutputFloat : Signal<float>
    {
    }
}
