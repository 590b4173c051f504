namespace dalnebex
{
    /// <summary>
    /// Puts its GameObject into the named group; an object may carry several.
    /// </summary>
    public class Group : dalnebexBehavior
    {
        public string GroupName;
    }
}
