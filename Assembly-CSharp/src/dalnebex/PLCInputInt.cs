namespace dalnebex
{
    /// <summary>
    /// A int input of the PLC: the simulation writes it, the PLC reads it.
    /// </summary>
    public class PLCInputInt : Signal<int>
    {
        public override bool IsInput => true;
    }
}
