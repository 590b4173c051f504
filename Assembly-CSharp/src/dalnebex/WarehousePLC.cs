/*
 * Runs the inbound and outbound conveyor stations as two string state machines, stepped together
 * in each FixedUpdate. Inbound stops an arriving part before the transfer chain, lets it onto an
 * empty chain and reports it to the warehouse manager. It runs the chain from the rising edge of
 * StartInboundProcess until that signal drops. Outbound runs its chain on the rising edge of
 * StartOutboungProcess, lowers the chain once a part is on it and drives the part away. The checks
 * run one after another, so several transitions can happen in one step.
 */
using UnityEngine;

namespace dalnebex
{
    public class WarehousePLC : MonoBehaviour
    {
        public WarehouseManager warehouseManager;

        [Header("Inbound Signals")]
        public PLCOutputBool StartInboundProcess;
        public PLCInputBool SensorBoxOnChain;
        public PLCInputBool SensorBoxBeforeChain;
        public Sensor SensorPartInbound;
        public PLCOutputBool StartInboundDrive;
        public PLCOutputBool StartInboundConverter;
        public PLCOutputBool ConverterChainUp;
        public PLCOutputBool ConverterChainDown;
        public PLCOutputBool ConverterChainDrive;
        public PLCInputFloat ChainLiftInIsAtPosition;
        public float ChainLiftInPositionUp;
        public float ChainLiftInPositionDown;

        [Header("Outbound Signals")]
        public PLCOutputBool StartOutboungProcess;
        public PLCInputBool MuOut;
        public PLCOutputBool StartOutboundDrive;
        public PLCOutputBool StartOutboundConverter;
        public PLCOutputBool ConverterOutChainUp;
        public PLCOutputBool ConverterOutChainDown;
        public PLCOutputBool ConverterOutChainDrive;
        public PLCInputFloat ChainLiftIsAtPosition;
        public float ChainLiftPositionUp;
        public float ChainLiftPositionDown;


        [ReadOnly]
        public string InboundStatus = "waiting";
        [ReadOnly]
        public string OutboundStatus = "waiting";

        /// <summary>
        /// Values of the process signals from the previous fixed step, used to detect rising and
        /// falling edges.
        /// </summary>
        bool oldstartoutboundprocess;

        bool oldstartinboundprocess;

        


        void Start()
        {
            InboundStatus = "waiting";
            OutboundStatus = "waiting";
            //Inbound orders
            StartInboundDrive.Value = true;
            StartInboundConverter.Value = true;
            ConverterChainUp.Value = false;
            ConverterChainDown.Value = false;
            ConverterChainDrive.Value = false;

            //Outbound orders
            StartOutboundDrive.Value = false;
            StartOutboundConverter.Value = false;
            ConverterOutChainUp.Value = false;
            ConverterOutChainDown.Value = false;
            ConverterOutChainDrive.Value = false;
            // Reports an empty outbound place at start so the manager may send the first outbound
            // transport.
            if (!MuOut.Value)
            {
                warehouseManager.SignalOutboundEmpty();
            }
        }

        void FixedUpdate()
        {
            //prevent unclear situations - if inbound is disabled inbound receipt for this inbound station inactive
            if (InboundStatus == "waiting" && !SensorBoxBeforeChain.Value)
            {
                StartInboundDrive.Value = true;
            }

            // While a part waits for the crane, the infeed conveyor runs only until the next part
            // reaches the sensor before the chain.
            if (InboundStatus == "MuWaitingForRBG" && !SensorBoxBeforeChain.Value)
            {
                StartInboundDrive.Value = true;
            }
            if (InboundStatus == "MuWaitingForRBG" && SensorBoxBeforeChain.Value)
            {
                StartInboundDrive.Value = false;
            }            

            //if mu arrived at inflow conveyor stop drive
            if (InboundStatus == "waiting" && SensorBoxBeforeChain.Value)
            {
                StartInboundDrive.Value = false;
                InboundStatus = "waitingBeforeChain";
            }
            //take over of mu only if drivechain is empty
            if (InboundStatus == "waitingBeforeChain" && !SensorBoxOnChain.Value)
            {
                // Traced in one step: a part at the sensor with an empty chain goes from waiting
                // through waitingBeforeChain to WaitingForMU in a single FixedUpdate.
                StartInboundDrive.Value = true;
                InboundStatus = "WaitingForMU";
                StartInboundConverter.Value = true;
            }

            if (InboundStatus == "WaitingForMU" && SensorBoxOnChain.Value)
            {

                StartInboundConverter.Value = false;
                StartInboundDrive.Value = false;
                InboundStatus = "MuWaitingForRBG";
                // The part handed over is the object that last triggered the inbound sensor.
                this.warehouseManager.SignalPartIn(this.SensorPartInbound.LastTriggeredBy.GetComponent<MU>());

            }

            // Only a rising edge starts the chain, so a signal that is already high when the part
            // arrives does not start it.
            if (InboundStatus == "MuWaitingForRBG" && !oldstartinboundprocess && StartInboundProcess.Value)
            {
                ConverterChainDown.Value = false;
                ConverterChainUp.Value = true;
                ConverterChainDrive.Value = true;
                InboundStatus = "StartInBoundProcess";
            }


            //wait until Rack has got unit and then pull conveyor back and return to initial position
            if (InboundStatus == "StartInBoundProcess" && !StartInboundProcess.Value && oldstartinboundprocess)
            {
                // The chain stops and lowers on the falling edge of StartInboundProcess, which
                // ends the inbound cycle.
                ConverterChainDrive.Value = false;
                ConverterChainUp.Value = false;
                ConverterChainDown.Value = true;
                InboundStatus = "waiting";
            }
            // Stored after both edge checks, so the next step compares against this step's value.
            oldstartinboundprocess = StartInboundProcess.Value;

            //wait for outbound open 
            if (OutboundStatus == "waiting" && !oldstartoutboundprocess && StartOutboungProcess.Value)
            {
                //Client wants to become mu
                ConverterOutChainUp.Value = true;
                ConverterOutChainDown.Value = false;
                ConverterOutChainDrive.Value = true;
                StartOutboundDrive.Value = false;
                StartOutboundConverter.Value = false;
                OutboundStatus = "StartOutBoundProcess";
            }
            // Stored after the rising-edge check for the same reason.
            oldstartoutboundprocess = StartOutboungProcess.Value;
            // wait until unit is completely on chain
            if (OutboundStatus == "StartOutBoundProcess" && MuOut.Value)
            {

                ConverterOutChainDrive.Value = false;
                ConverterOutChainUp.Value = false;
                ConverterOutChainDown.Value = true;
                OutboundStatus = "MUAtChainEnd";
            }
            // This state is entered only in the check above and left in the same step, so the
            // lowering command is repeated and the state passes straight on to LoweringChain.
            if (OutboundStatus == "MUAtChainEnd")
            {
                ConverterOutChainDrive.Value = false;
                ConverterOutChainUp.Value = false;
                ConverterOutChainDown.Value = true;
                OutboundStatus = "LoweringChain";
            }
            // Waits for the lift to report the configured down position before the part is driven
            // off.
            if (OutboundStatus == "LoweringChain" && ChainLiftIsAtPosition.Value == ChainLiftPositionDown)
            {
                ConverterOutChainDown.Value = false;
                StartOutboundDrive.Value = true;
                StartOutboundConverter.Value = true;
                OutboundStatus = "MuMovingOut";
            }
            // start next mu
            if (OutboundStatus == "MuMovingOut" && !MuOut.Value)
            {
                // Clearing StartOutboungProcess here lets the next rising edge start another
                // outbound transport.
                StartOutboungProcess.Value = false;
                StartOutboundConverter.Value = false;
                OutboundStatus = "waiting";
                this.warehouseManager.SignalOutboundEmpty();
            }

            // While the place stays empty, the manager is told every fixed step, so a dispatch
            // that failed earlier is tried again.
            if (OutboundStatus == "waiting" && !MuOut.Value)
            {
                this.warehouseManager.SignalOutboundEmpty();
            }

            

        }
    }
}
