namespace dalnebex
{
    /// <summary>
    /// A float input of the PLC: the simulation writes it, the PLC reads it.
    /// </summary>
    public class PLCInputFloat : Signal<float>
    {
        public override bool IsInput => true;
    }
}
