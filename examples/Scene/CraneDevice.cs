// A plain stand-in for the device, i.e. the crane's axes and the chain conveyors with their
// sensors (not rebuilt: no drives, no physics). It answers the PLCs' start and chain outputs with
// arrival, loaded/unloaded and chain sensor inputs after StepsPerMove steps, moves the carriage,
// and sends the trigger messages that the parts' colliders would.
using System.Linq;
using dalnebex;
using UnityEngine;

namespace Scene
{
    /// <summary>
    /// Each FixedUpdate it reads the PLCs' output signals, writes their input signals after fixed
    /// step counts, places the carriage at the commanded destination, and raises trigger events
    /// through Host. Those events make the components on the carriage, compartments and sensor
    /// react as if colliders had touched.
    /// </summary>
    public class CraneDevice : MonoBehaviour
    {
        public StackerCranePLC Crane;
        public WarehousePLC Chains;
        public Grip Carriage;
        public GameObject MUPrefab;
        public int StepsPerMove = 50;
        public float ArrivalInterval = 6f;
        public int Stored;
        public int Retrieved;

        /// <summary>
        /// Each countdown is -1 while idle. A move starts when it is set to a step count.
        /// forkPosition runs from 0 (out) to StepsPerMove / 2 (in the compartment).
        /// </summary>
        int xSteps = -1, ySteps = -1, loadSteps = -1, unloadSteps = -1, forkPosition;
        int chainSteps = -1, liftSteps = -1, leaveSteps = -1;
        bool lastStartX, lastStartY;
        float nextArrival;
        MU inbound, carried, outbound;
        Fixer compartment;

        /// <summary>
        /// Edge detection: true only on the step the output goes from false to true, so a start
        /// signal held high begins just one move. Each signal needs its own last flag.
        /// </summary>
        static bool Rising(PLCOutputBool signal, ref bool last)
        {
            bool rising = signal.Value && !last;
            last = signal.Value;
            return rising;
        }

        /// <summary>
        /// Counts down a running move; true on the step it ends.
        /// </summary>
        static bool Done(ref int steps)
        {
            if (steps < 0)
                return false;
            // Post-decrement: with steps = 2 the calls return false, false, true and leave steps
            // at -1. A move therefore lasts steps + 1 fixed steps and then stays idle until it is
            // restarted.
            return steps-- == 0;
        }

        static Collider Body(MU mu) => mu.GetComponent<Collider>();

        void FixedUpdate()
        {
            CraneAxes();
            Fork();
            InboundChain();
            OutboundChain();
        }

        void CraneAxes()
        {
            if (Rising(Crane.StartxAxis, ref lastStartX))
            {
                Crane.ArrivedAtX.Value = false;
                Crane.XAxisIsDriving.Value = true;
                xSteps = StepsPerMove;
            }
            if (Rising(Crane.StartYAxis, ref lastStartY))
            {
                Crane.ArrivedAtY.Value = false;
                Crane.YAxisIsDriving.Value = true;
                // With StepsPerMove 50, X arrives after 51 steps and Y after 13, because 50 / 4 is
                // 12 in integer division.
                ySteps = StepsPerMove / 4;
            }
            if (Done(ref xSteps))
            {
                Crane.ArrivedAtX.Value = true;
                Crane.XAxisIsDriving.Value = false;
            }
            if (Done(ref ySteps))
            {
                Crane.ArrivedAtY.Value = true;
                Crane.YAxisIsDriving.Value = false;
            }
            // Each step the carriage is set to the destinations divided by 1000, whether or not
            // the axes have arrived. For example, DestinationX 1200 puts it at local x 1.2.
            Carriage.transform.localPosition = new Vector3(Crane.DestinationX.Value / 1000f, Crane.DestinationY.Value / 1000f, 0);
        }

        /// <summary>
        /// The fork moves in while StartMoveInCompartment is set and back out while
        /// StartMoveOutCompartment is.
        /// </summary>
        void Fork()
        {
            int last = forkPosition;
            if (Crane.StartMoveInCompartment.Value)
                forkPosition = Mathf.Min(StepsPerMove / 2, forkPosition + 1);
            else if (Crane.StartMoveOutCompartment.Value)
                forkPosition = Mathf.Max(0, forkPosition - 1);
            // Both flags are derived from the fork position on every step.
            Crane.ZAxisIsInCompartment.Value = forkPosition == StepsPerMove / 2;
            Crane.ZAxisPickedUpFromCompartment.Value = forkPosition == 0;
            // This runs only on the step the fork reaches full depth, and the Fixer nearest the
            // carriage is taken as the compartment. With an empty fork it takes that compartment's
            // first part; otherwise it drops the carried part there.
            if (forkPosition == StepsPerMove / 2 && last != forkPosition)
            {
                compartment = FindObjectsByType<Fixer>(FindObjectsSortMode.None)
                    .OrderBy(f => Vector3.Distance(f.transform.position, Carriage.transform.position)).First();
                if (carried == null)
                {
                    // The fork is under the part: it touches the fork and leaves the compartment's area.
                    carried = compartment.MUSFixed.First();
                    Host.Trigger(Carriage.gameObject, Body(carried), true);
                    Host.Trigger(compartment.gameObject, Body(carried), false);
                }
                else
                {
                    carried.transform.position = compartment.transform.position;
                    Host.Trigger(compartment.gameObject, Body(carried), true);
                }
            }
            // When the fork is back at 0 after a drop, the part that is now fixed in the
            // compartment is released from the carriage and counted as stored.
            if (forkPosition == 0 && last != 0 && compartment.MUSFixed.Contains(carried))
            {
                Host.Trigger(Carriage.gameObject, Body(carried), false);
                carried = null;
                Crane.MuLoaded.Value = false;
                Stored++;
            }
        }

        void InboundChain()
        {
            // A new part spawns only when the previous inbound part has been taken, the drive is
            // on, and ArrivalInterval seconds have passed since the last spawn.
            if (inbound == null && Chains.StartInboundDrive.Value && Time.time >= nextArrival)
            {
                nextArrival = Time.time + ArrivalInterval;
                inbound = Instantiate(MUPrefab).GetComponent<MU>();
                inbound.transform.position = Chains.SensorPartInbound.transform.position;
                Host.Trigger(Chains.SensorPartInbound.gameObject, Body(inbound), true);
            }
            if (inbound != null && chainSteps < 0 && Chains.SensorBoxBeforeChain.Value &&
                Chains.StartInboundDrive.Value && Chains.StartInboundConverter.Value)
                chainSteps = StepsPerMove / 2;
            // When the chain move ends, the part leaves the inbound sensor and is reported as on
            // the chain.
            if (Done(ref chainSteps))
            {
                Host.Trigger(Chains.SensorPartInbound.gameObject, Body(inbound), false);
                Chains.SensorBoxOnChain.Value = true;
            }
            if (loadSteps < 0 && Crane.zAxisChainPositiveDirection.Value && Crane.StartInboundProcess.Value && Chains.SensorBoxOnChain.Value)
                loadSteps = StepsPerMove / 2;
            // Loading hands the part from the inbound chain to the carriage and sets the loaded
            // and unloaded flags for the crane PLC.
            if (Done(ref loadSteps))
            {
                carried = inbound;
                inbound = null;
                Host.Trigger(Carriage.gameObject, Body(carried), true);
                Chains.SensorBoxOnChain.Value = false;
                Crane.MuUnloaded.Value = false;
                Crane.MuLoaded.Value = true;
            }
        }

        void OutboundChain()
        {
            bool chainTurning = Crane.zAxisChainPositiveDirection.Value || Crane.zAxisChainNegativeDirection.Value;
            // Unloading starts only while the carriage holds a part, the outbound process is on,
            // the chain turns in either direction and the grip is open.
            if (unloadSteps < 0 && carried != null && Crane.StartOutboundProcess.Value && chainTurning && !Crane.ZAxisGrip.Value)
                unloadSteps = StepsPerMove / 2;
            if (Done(ref unloadSteps))
            {
                outbound = carried;
                carried = null;
                Host.Trigger(Carriage.gameObject, Body(outbound), false);
                // The part is moved to a fixed point, and MuOut tells the chain PLC that a part is
                // on the outbound chain.
                outbound.transform.position = new Vector3(-1.5f, 0, 0);
                Crane.MuLoaded.Value = false;
                Crane.MuUnloaded.Value = true;
                Chains.MuOut.Value = true;
                Retrieved++;
            }
            // The lift reaches down a quarter move after ConverterOutChainDown, but it reports up
            // on the same step that ConverterOutChainUp is set.
            if (liftSteps < 0 && Chains.ConverterOutChainDown.Value && Chains.ChainLiftIsAtPosition.Value != Chains.ChainLiftPositionDown)
                liftSteps = StepsPerMove / 4;
            if (Chains.ConverterOutChainUp.Value)
                Chains.ChainLiftIsAtPosition.Value = Chains.ChainLiftPositionUp;
            if (Done(ref liftSteps))
                Chains.ChainLiftIsAtPosition.Value = Chains.ChainLiftPositionDown;
            // After a full move on the outbound drive the part is destroyed, which clears MuOut
            // and frees outbound for the next unload.
            if (leaveSteps < 0 && outbound != null && Chains.StartOutboundDrive.Value && Chains.MuOut.Value)
                leaveSteps = StepsPerMove;
            if (Done(ref leaveSteps))
            {
                Destroy(outbound.gameObject);
                outbound = null;
                Chains.MuOut.Value = false;
            }
        }
    }
}
