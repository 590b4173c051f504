/*
 * Drives one stacker crane through a pick-and-drop cycle from JSON orders read off a PLC text
 * signal. Each fixed step, CheckNextOrder parses the signal and, on a new orderId, stores the pick
 * and drop coordinates. FixedUpdate then steps a string state machine: it pulses the X/Y axis
 * starts, runs the Z axis into or out of a compartment or runs the transfer chain at a conveyor
 * station, and sets StackerCraneReady when the cycle ends. A negative X marks a conveyor station,
 * and any other X marks a rack compartment. Statistics components record states, counts and cycle
 * times.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dalnebex;
using UnityEngine;

namespace dalnebex
{
    public class StackerCranePLC : dalnebexBehavior
    {
        public WarehouseManager warehouseManager;
        [ReadOnly]
        public string Status = "waiting";
        public PLCInputText SignalOrder;
        public PLCOutputBool StartOutboundProcess;
        public PLCOutputBool StartInboundProcess;
        public PLCOutputBool StackerCraneReady;

        public PLCOutputBool StartxAxis;
        public PLCOutputFloat DestinationX;
        public PLCInputBool ArrivedAtX;
        public PLCInputBool XAxisIsDriving;

        public PLCOutputBool StartYAxis;
        public PLCOutputFloat DestinationY;
        public PLCInputBool ArrivedAtY;
        public PLCInputBool YAxisIsDriving;
        [Tooltip("use mm")]
        public float LiftingHightPickUpCompartment;

        public PLCOutputBool ZAxisGrip;
        public PLCOutputBool ZAxisPickUp;
        public PLCInputBool MuLoaded;
        public PLCOutputBool StartMoveInCompartment;
        public PLCInputBool ZAxisIsInCompartment;
        public PLCOutputBool StartMoveOutCompartment;
        public PLCInputBool ZAxisPickedUpFromCompartment;
        public PLCOutputBool zAxisChainNegativeDirection;
        public PLCOutputBool zAxisChainPositiveDirection;
        public PLCInputBool MuUnloaded;

        [ReadOnly]
        public string lastorderid;
        [ReadOnly]
        public string currentorderid;

        /// <summary>
        /// Pick and drop coordinates from the last new order, in the order's units; z is -850 for a
        /// compartment and 0 for a conveyor station.
        /// </summary>
        float xStartPos;
        float yStartPos;
        float zStartPos;
        float xDestPos;
        float yDestPos;
        float zDestPos;

        /// <summary>
        /// Set by CheckNextOrder on a new orderId and consumed only in the waiting state.
        /// </summary>
        bool nextOrder;



        public StatStates statStates;
        public StatOutput statCounterInbound;
        public StatOutput statCounterOutbound;
        public StatCycleTime statCycleTime;

        void Start()
        {
            StartxAxis.Value = false;
            DestinationX.Value = 0;
            StartYAxis.Value = false;
            DestinationY.Value = 0;
            StartMoveInCompartment.Value = false;
            StartMoveOutCompartment.Value = true;
            zAxisChainNegativeDirection.Value = false;
            zAxisChainPositiveDirection.Value = false;
        }
        void FixedUpdate()
        {
            // The order is checked before the switch, so a new order seen in the waiting state
            // starts the move in the same step.
            CheckNextOrder();
            switch (Status)
            {
                case "waiting":
                    statStates.State("Waiting");
                    if (nextOrder)
                    {
                        StackerCraneReady.Value = false;
                        DestinationX.Value = xStartPos;
                        DestinationY.Value = yStartPos;
                        StartxAxis.Value = true;
                        StartYAxis.Value = true;
                        Status = "drivetoPickUp";
                        nextOrder = false;
                        // Start signals are pulses that drop after 0.5 s, and the arrival checks
                        // below wait for that drop.
                        Invoke("ResetStartSignalAxisXY", 0.5f);
                    }
                    break;
                case "drivetoPickUp":
                    statCycleTime.StartCycle();
                    statStates.State("Moving");
                    // Requiring both start signals to be off stops stale arrival flags from the
                    // previous position from counting as arrival during the first 0.5 s of a move.
                    if (ArrivedAtX.Value && ArrivedAtY.Value && !XAxisIsDriving.Value && !YAxisIsDriving.Value &&
                    !StartxAxis.Value && !StartYAxis.Value)
                    {
                        StartxAxis.Value = false;
                        StartYAxis.Value = false;
                        // A non-zero z (-850) means the part sits in a compartment; z 0 means it
                        // waits on the inbound conveyor, so the transfer chain pulls it aboard.
                        if (zStartPos != 0)
                        {
                            StartMoveInCompartment.Value = true;
                            Status = "MoveInCompartment";
                        }
                        else
                        {
                            zAxisChainPositiveDirection.Value = true;
                            StartInboundProcess.Value = true;
                            Status = "pickUpInbound";
                            statStates.State("LoadingFromInbound");
                        }
                    }
                    break;
                case "MoveInCompartment":
                    statStates.State("LoadingFromStorage");
                    if (ZAxisIsInCompartment.Value)
                    {
                        ZAxisPickUp.Value = true;
                        ZAxisGrip.Value = true;
                        StartMoveInCompartment.Value = false;
                        // The crane lifts the part off the compartment floor by
                        // LiftingHightPickUpCompartment before the Z axis retracts.
                        DestinationY.Value = yStartPos + LiftingHightPickUpCompartment;
                        StartYAxis.Value = true;
                        Status = "MUlifted";
                    }
                    break;
                case "PlaceInCompartment":
                    statStates.State("UnloadingToStorage");
                    if (ZAxisIsInCompartment.Value)
                    {
                        ZAxisPickUp.Value = false;
                        ZAxisGrip.Value = false;
                        StartMoveInCompartment.Value = false;
                        // Mirror of the pick: the crane lowers by the lifting height to set the
                        // part down before the Z axis retracts.
                        DestinationY.Value = yDestPos - LiftingHightPickUpCompartment;
                        StartYAxis.Value = true;
                        Status = "MUset";
                    }
                    break;

                // Once Y stops at the lifted height, the Z axis is sent back out of the
                // compartment with the part.
                case "MUlifted":
                    if (ArrivedAtY.Value && !YAxisIsDriving.Value)
                    {
                        StartYAxis.Value = false;
                        StartMoveOutCompartment.Value = true;
                        Status = "removeFromCompartment";
                    }
                    break;

                case "MUset":
                    if (ArrivedAtY.Value && !YAxisIsDriving.Value)
                    {
                        StartYAxis.Value = false;
                        StartMoveOutCompartment.Value = true;
                        Status = "placedInCompartment";
                    }
                    break;

                case "removeFromCompartment":
                    if (ZAxisPickedUpFromCompartment.Value)
                    {
                        StartMoveOutCompartment.Value = false;
                        Status = "drivetoDrop";
                    }
                    break;

                // A storage drop ends the cycle here once Z is out again; an outbound drop ends in
                // dropOutbound instead.
                case "placedInCompartment":
                    if (ZAxisPickedUpFromCompartment.Value)
                    {
                        statCycleTime.StopCycle();
                        StartMoveOutCompartment.Value = false;
                        Status = "waiting";
                        StackerCraneReady.Value = true;
                    }
                    break;

                case "pickUpInbound":
                    // The conveyor reports the part loaded, so the crane grips and holds it, stops
                    // the chain and ends the inbound handshake.
                    if (MuLoaded.Value)
                    {
                        ZAxisGrip.Value = true;
                        ZAxisPickUp.Value = true;
                        zAxisChainPositiveDirection.Value = false;
                        StartInboundProcess.Value = false;
                        Status = "drivetoDrop";
                    }
                    break;
                case "drivetoDrop":
                    // Both paths pass through here; only a transport into a compartment counts
                    // as inbound.
                    if (zDestPos != 0)
                        statCounterInbound.Output(1);

                    statStates.State("Moving");
                    // This state lasts one fixed step: it issues the drop destination and a fresh
                    // start pulse, then waits in arrivedAtDrop.
                    DestinationX.Value = xDestPos;
                    DestinationY.Value = yDestPos;
                    StartxAxis.Value = true;
                    StartYAxis.Value = true;
                    Status = "arrivedAtDrop";
                    Invoke("ResetStartSignalAxisXY", 0.5f);
                    break;
                case "arrivedAtDrop":
                    if (ArrivedAtX.Value && ArrivedAtY.Value && !XAxisIsDriving.Value && !YAxisIsDriving.Value &&
                    !StartxAxis.Value && !StartYAxis.Value)
                    {
                        StartxAxis.Value = false;
                        StartYAxis.Value = false;
                        if (zDestPos != 0)
                        {
                            StartMoveInCompartment.Value = true;
                            Status = "PlaceInCompartment";
                        }
                        else
                        {
                            ZAxisPickUp.Value = false;
                            ZAxisGrip.Value = false;
                            StartOutboundProcess.Value = true;
                            // DropRight selects which chain direction unloads the part;
                            // dropOutbound switches off the same direction.
                            if (warehouseManager.DropRight)
                            {
                                zAxisChainPositiveDirection.Value = true;
                            }
                            else
                            {
                                zAxisChainNegativeDirection.Value = true;
                            }
                            Status = "dropOutbound";
                        }

                    }
                    break;
                case "dropOutbound":
                    statStates.State("UnloadingToOutbound");
                    if (MuUnloaded.Value)
                    {
                        // Cycle time and the outbound count are recorded only after the conveyor
                        // reports the part unloaded.
                        statCycleTime.StopCycle();
                        statCounterOutbound.Output(1);

                        if (warehouseManager.DropRight)
                        {
                            zAxisChainPositiveDirection.Value = false;
                        }
                        else
                        {
                            zAxisChainNegativeDirection.Value = false;
                        }
                        Status = "waiting";
                        StackerCraneReady.Value = true;
                    }
                    break;
                default:

                    break;
            }
        }
        /// <summary>
        /// Parses the order text every fixed step while it is non-empty, and malformed JSON makes
        /// JObject.Parse throw. Only an orderId that differs from the last one is taken, so
        /// rewriting the same order does nothing. A location id is a 4-character prefix, X, a dot,
        /// then Y, with commas as decimal separators read by the German culture: PICK1500,5.2000
        /// gives x 1500.5 and y 2000.
        /// </summary>
        void CheckNextOrder()
        {
            if (SignalOrder.Value != "")
            {
                JObject order = JObject.Parse(SignalOrder.Value);


                string orderId = order["orderId"].ToString();
                if (lastorderid != orderId)
                {
                    lastorderid = orderId;
                    string startstr = order["tasks"][0]["params"]["locationId"].ToString();
                    string deststr = order["tasks"][1]["params"]["locationId"].ToString();
                    string xpart = startstr.Substring(4, startstr.IndexOf('.') - 4);
                    xStartPos = float.Parse(xpart, CultureInfo.GetCultureInfo("de-DE"));
                    string ypart = startstr.Substring(startstr.IndexOf('.') + 1);
                    yStartPos = float.Parse(ypart, CultureInfo.GetCultureInfo("de-DE"));
                    // A compartment is worked at Z -850; a negative X stands for a conveyor
                    // station, worked at Z 0.
                    zStartPos = -850;
                    if (xStartPos < 0)
                    {
                        zStartPos = 0;
                    }
                    xpart = deststr.Substring(4, deststr.IndexOf('.') - 4);
                    xDestPos = float.Parse(xpart, CultureInfo.GetCultureInfo("de-DE"));
                    ypart = deststr.Substring(deststr.IndexOf('.') + 1);
                    yDestPos = float.Parse(ypart, CultureInfo.GetCultureInfo("de-DE"));
                    zDestPos = -850;
                    if (xDestPos < 0)
                    {
                        zDestPos = 0;
                    }
                    nextOrder = true;
                }
            }
        }

        /// <summary>
        /// Called by Invoke 0.5 s after each move start to end the start pulses.
        /// </summary>
        void ResetStartSignalAxisXY()
        {
            StartxAxis.Value = false;
            StartYAxis.Value = false;
        }
    }
}
