/*
 * Two enums: AccessMode separates read-write from read-only access, and ShMType lists two ShM
 * kinds.
 */
namespace RENSAVIK.IndustrialConnector.ShM
{
    public enum AccessMode
    {
        ReadWrite,
        ReadOnly
    }
    public enum ShMType
    {
        RFShM,
        Y200
    }
}
