/*
 * Jobs are pairs of rack points in mm, pickup then drop-off, made from random compartments and the
 * conveyor point and kept in one first-in, first-out queue. Each physics step first clears the
 * crane jobs that have finished, then gives the queue head to idle, ready cranes in child order,
 * as MayStart allows. Start must run before FixedUpdate, because it sizes the per-crane arrays
 * from the cranes it finds, and CranesReady is read by the same index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Warehouse control: queues storing (put) and retrieving (get) jobs and hands them, oldest
    /// first, as DriveTo orders to the stacker cranes under it. A crane takes the next job once
    /// its ready signal has fallen and risen again after the last one.
    /// </summary>
    public class PLC_Lagersteuerung : dalnebexBehavior
    {
        [Header("Rack (mm)")]
        public int Columns = 10;
        public int Rows = 5;
        [Tooltip("column spacing")]
        public float Delta_X = 500;
        [Tooltip("row spacing")]
        public float Delta_Y = 400;
        public float CompartmentDepth = 850;
        [Tooltip("position of the conveyor in front of the first column")]
        public float ConveyorX = -500;
        public float ArmExtensionOnConveyor;

        [Header("Operation")]
        public int BoxesPerSide = 1;
        public bool automaticStoringEnabled;
        [Tooltip("least distance in x between the targets of two cranes")]
        public float minDistanceRBGs;
        [Tooltip("only one crane drives at a time")]
        public bool safeMode;
        public bool SetSeeds;
        public int[] seedsForRandomSimulation = new int[3];

        [Tooltip("ready signal of each crane, in the order of the cranes under this object")]
        public List<PLCOutputBool> CranesReady = new List<PLCOutputBool>();
        [ReadOnly]
        public int QueuedJobs;

        readonly Queue<Vector3[]> jobs = new Queue<Vector3[]>();
        IStackerCraneInterface[] cranes;
        Vector3[][] craneJobs;
        bool[] readyFell;
        System.Random columnRandom;
        System.Random rowRandom;
        System.Random sideRandom;

        void Start()
        {
            // The crane count found here sets the size of craneJobs and readyFell, and CranesReady
            // needs at least that many entries.
            cranes = GetComponentsInChildren<IStackerCraneInterface>();
            craneJobs = new Vector3[cranes.Length][];
            readyFell = new bool[cranes.Length];
            // With SetSeeds, entries 0, 1 and 2 of the seed array seed the three generators, so a
            // run repeats the same compartments; the array then needs three entries.
            columnRandom = SetSeeds ? new System.Random(seedsForRandomSimulation[0]) : new System.Random();
            rowRandom = SetSeeds ? new System.Random(seedsForRandomSimulation[1]) : new System.Random();
            sideRandom = SetSeeds ? new System.Random(seedsForRandomSimulation[2]) : new System.Random();
        }

        /// <summary>
        /// Queues BoxesPerSide jobs that bring boxes from random compartments to the conveyor.
        /// </summary>
        public void enqueue_get_boxes()
        {
            for (int i = 0; i < BoxesPerSide; i++)
                jobs.Enqueue(new[] { RandomCompartment(), Conveyor() });
            QueuedJobs = jobs.Count;
        }

        /// <summary>
        /// Queues BoxesPerSide jobs that take boxes from the conveyor into random compartments.
        /// </summary>
        public void enqueue_put_boxes()
        {
            for (int i = 0; i < BoxesPerSide; i++)
                jobs.Enqueue(new[] { Conveyor(), RandomCompartment() });
            QueuedJobs = jobs.Count;
        }

        Vector3 Conveyor()
        {
            // Every conveyor job has this x, so with minDistanceRBGs above 0, two jobs that both
            // touch the conveyor never run at once.
            return new Vector3(ConveyorX, 0, ArmExtensionOnConveyor);
        }

        Vector3 RandomCompartment()
        {
            // Each coordinate has its own generator. Example with the defaults: column 3, row 2
            // and side -1 give (1500, 800, -850).
            var column = columnRandom.Next(Columns);
            var row = rowRandom.Next(Rows);
            var side = sideRandom.Next(2) == 0 ? -1 : 1;
            return new Vector3(column * Delta_X, row * Delta_Y, side * CompartmentDepth);
        }

        void FixedUpdate()
        {
            // Automatic mode adds put jobs only, and only when the queue is empty.
            if (automaticStoringEnabled && jobs.Count == 0)
                enqueue_put_boxes();

            for (int i = 0; i < cranes.Length; i++)
            {
                bool ready = CranesReady[i].Value;
                if (craneJobs[i] != null)
                {
                    // The job is done once ready has fallen (the crane took it) and risen again.
                    readyFell[i] |= !ready;
                    if (readyFell[i] && ready)
                        craneJobs[i] = null;
                }
            }

            for (int i = 0; i < cranes.Length && jobs.Count > 0; i++)
            {
                // Only the queue head is tried, so a head that may not start holds back every
                // later job, even one that would fit.
                if (craneJobs[i] != null || !CranesReady[i].Value || !MayStart(jobs.Peek()))
                    continue;
                var job = jobs.Dequeue();
                QueuedJobs = jobs.Count;
                craneJobs[i] = job;
                // The ready level is still high from the last job, so it is cleared here; only a
                // fall after this DriveTo lets the job end.
                readyFell[i] = false;
                // The arguments are the pickup x, y and z, then the drop-off x, y and z.
                cranes[i].DriveTo(job[0].x, job[0].y, job[0].z, job[1].x, job[1].y, job[1].z);
            }
        }

        bool MayStart(Vector3[] job)
        {
            foreach (var running in craneJobs)
            {
                if (running == null)
                    continue;
                // In safe mode any running job blocks a start, so at most one crane holds a job.
                if (safeMode)
                    return false;
                foreach (var a in running)
                foreach (var b in job)
                {
                    // Each point of the running job is checked against each point of the new one.
                    // Example: with 600, targets at x 1500 and 2000 (500 apart) block the start,
                    // but 1500 and 2500 do not.
                    if (Mathf.Abs(a.x - b.x) < minDistanceRBGs)
                        return false;
                }
            }
            return true;
        }
    }
}
