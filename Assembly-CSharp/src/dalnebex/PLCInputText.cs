namespace dalnebex
{
    /// <summary>
    /// A string input of the PLC: the simulation writes it, the PLC reads it.
    /// </summary>
    public class PLCInputText : Signal<string>
    {
        public PLCInputText()
        {
            // Unity stores an unset string as empty, which readers take as no text.
            Value = "";
        }

        public override bool IsInput => true;
    }
}
