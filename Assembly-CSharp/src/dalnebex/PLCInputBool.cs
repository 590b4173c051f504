namespace dalnebex
{
    /// <summary>
    /// A bool input of the PLC: the simulation writes it, the PLC reads it.
    /// </summary>
    public class PLCInputBool : Signal<bool>
    {
        public override bool IsInput => true;
    }
}
