namespace dalnebex
{
    /// <summary>
    /// Statistics: counts the parts that passed.
    /// </summary>
    public class StatOutput : dalnebexBehavior
    {
        [ReadOnly]
        public int Count;

        public void Output(int number)
        {
            Count += number;
        }
    }
}
