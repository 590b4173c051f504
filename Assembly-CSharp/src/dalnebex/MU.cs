namespace dalnebex
{
    /// <summary>
    /// A moving unit: a part or box that grippers take and fixers hold.
    /// </summary>
    public class MU : dalnebexBehavior
    {
    }
}
