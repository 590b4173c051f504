namespace dalnebex
{
    /// <summary>
    /// Base of the interfaces that exchange their signals through a shared-memory image.
    /// </summary>
    public class InterfaceSHMBaseClass : InterfaceBaseClass
    {
    }
}
