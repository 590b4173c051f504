using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Statistics: the time from StartCycle to StopCycle. A StartCycle during a running cycle
    /// changes nothing.
    /// </summary>
    public class StatCycleTime : dalnebexBehavior
    {
        [ReadOnly]
        public int Cycles;
        [ReadOnly]
        public float LastCycleTime;
        [ReadOnly]
        public float AverageCycleTime;

        bool running;
        float cycleStart;

        public void StartCycle()
        {
            if (running)
                return;
            running = true;
            cycleStart = Time.time;
        }

        public void StopCycle()
        {
            if (!running)
                return;
            running = false;
            LastCycleTime = Time.time - cycleStart;
            AverageCycleTime = (AverageCycleTime * Cycles + LastCycleTime) / (Cycles + 1);
            Cycles++;
        }
    }
}
