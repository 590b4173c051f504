/*
 * Assembles the warehouse scene in code, and Run steps it for a given time while printing changes
 * to the order, crane status and occupancy. Build makes the Compartment and MU prefabs and a
 * WarehouseManager with a 4 by 3 rack. It adds a crane with its order, PLC and statistics, a
 * carriage whose grip follows ZAxisGrip, a chain PLC, and a CraneDevice that answers both PLCs.
 * Each signal is a component on a child of one Signals object. Assigning the same instance to
 * several fields is how the PLCs, the manager and the device all share one value.
 */
using System;
using System.Globalization;
using System.Linq;
using dalnebex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Scene.SceneKit;

namespace Scene
{
    /// <summary>
    /// The warehouse: manager, crane order, crane PLC, chain PLC, their signals, the compartment
    /// and MU prefabs, and the device stand-in for the crane and chain hardware.
    /// </summary>
    public class WarehouseScene
    {
        public WarehouseManager Manager;
        public StackerCraneOrder Order;
        public StackerCranePLC Crane;
        public WarehousePLC Chains;
        public CraneDevice Device;

        /// <summary>
        /// configure may change the scene before it wakes, as an edited scene file would.
        /// </summary>
        public static WarehouseScene Build(Action<WarehouseScene> configure = null)
        {
            var scene = new WarehouseScene();
            Host.LoadScene(() =>
            {
                var compartment = Obj("Compartment");
                compartment.AddComponent<BoxCollider>();
                compartment.AddComponent<ClickHandlerComparment>();
                // The compartment prefab is registered under a name, while the MU prefab is handed
                // over by reference as MUResource and MUPrefab.
                Host.MakePrefab(compartment, "Compartment");
                var muPrefab = Obj("MU");
                muPrefab.AddComponent<MU>();
                muPrefab.AddComponent<BoxCollider>();
                Host.MakePrefab(muPrefab);

                var warehouse = Obj("Warehouse");
                var signals = Obj("Signals", warehouse);
                // Local helper: each signal becomes its own child of Signals, named after the
                // field it fills.
                T Sig<T>(string name) where T : Signal => Add<T>(name, signals);

                var manager = scene.Manager = warehouse.AddComponent<WarehouseManager>();
                Obj("Compartments", warehouse);
                // The rack has 4 columns and 3 rows; each compartment is 0.6 wide, 0.4 high and
                // 0.8 deep.
                manager.CompartmentColumns = 4;
                manager.CompartmentRows = 3;
                manager.CompartmentWidth = 0.6f;
                manager.CompartmentHeight = 0.4f;
                manager.CompartmentDepth = 0.8f;
                manager.MUResource = muPrefab;
                manager.PickUpPoint = Obj("PickUpPoint", warehouse, new Vector3(-1f, 0.2f, 0));
                manager.DropPoint = Obj("DropPoint", warehouse, new Vector3(-1f, 0.2f, 0));

                var crane = Obj("StackerCrane", warehouse);
                var order = scene.Order = crane.AddComponent<StackerCraneOrder>();
                // The crane PLC receives this same text signal, so whatever is written to it is
                // seen by both. Run parses it as JSON.
                order.SignalOrder = Sig<PLCInputText>("SignalOrder");
                manager.Cranes.Add(order);

                var plc = scene.Crane = crane.AddComponent<StackerCranePLC>();
                plc.warehouseManager = manager;
                plc.SignalOrder = order.SignalOrder;
                plc.StartOutboundProcess = Sig<PLCOutputBool>("StartOutboundProcess");
                plc.StartInboundProcess = Sig<PLCOutputBool>("StartInboundProcess");
                // A single ready signal is shared by the PLC and the manager.
                plc.StackerCraneReady = manager.StackerCraneReady = Sig<PLCOutputBool>("StackerCraneReady");
                plc.StartxAxis = Sig<PLCOutputBool>("StartxAxis");
                plc.DestinationX = Sig<PLCOutputFloat>("DestinationX");
                plc.ArrivedAtX = Sig<PLCInputBool>("ArrivedAtX");
                plc.XAxisIsDriving = Sig<PLCInputBool>("XAxisIsDriving");
                plc.StartYAxis = Sig<PLCOutputBool>("StartYAxis");
                plc.DestinationY = Sig<PLCOutputFloat>("DestinationY");
                plc.ArrivedAtY = Sig<PLCInputBool>("ArrivedAtY");
                plc.YAxisIsDriving = Sig<PLCInputBool>("YAxisIsDriving");
                plc.LiftingHightPickUpCompartment = manager.LiftingHightPickUpCompartment;
                plc.ZAxisGrip = Sig<PLCOutputBool>("ZAxisGrip");
                plc.ZAxisPickUp = Sig<PLCOutputBool>("ZAxisPickUp");
                plc.MuLoaded = Sig<PLCInputBool>("MuLoaded");
                plc.StartMoveInCompartment = Sig<PLCOutputBool>("StartMoveInCompartment");
                plc.ZAxisIsInCompartment = Sig<PLCInputBool>("ZAxisIsInCompartment");
                plc.StartMoveOutCompartment = Sig<PLCOutputBool>("StartMoveOutCompartment");
                plc.ZAxisPickedUpFromCompartment = Sig<PLCInputBool>("ZAxisPickedUpFromCompartment");
                plc.zAxisChainNegativeDirection = Sig<PLCOutputBool>("zAxisChainNegativeDirection");
                plc.zAxisChainPositiveDirection = Sig<PLCOutputBool>("zAxisChainPositiveDirection");
                plc.MuUnloaded = Sig<PLCInputBool>("MuUnloaded");
                // The two StatOutput counters are separate components on the same object; only the
                // field that holds each one tells them apart.
                plc.statStates = crane.AddComponent<StatStates>();
                plc.statCounterInbound = crane.AddComponent<StatOutput>();
                plc.statCounterOutbound = crane.AddComponent<StatOutput>();
                plc.statCycleTime = crane.AddComponent<StatCycleTime>();

                var carriage = Obj("Carriage", warehouse);
                // PickPLCToBool links ZAxisGrip to the carriage's Grip, and CraneDevice receives
                // the same Grip as Carriage.
                var pick = carriage.AddComponent<PickPLCToBool>();
                pick.Pick = plc.ZAxisGrip;
                pick.grip = carriage.AddComponent<Grip>();

                var chains = scene.Chains = Obj("Chains", warehouse).AddComponent<WarehousePLC>();
                manager.WarehousePLC = chains;
                chains.warehouseManager = manager;
                // The chain PLC reuses the crane PLC's process start signals instead of having its
                // own.
                chains.StartInboundProcess = plc.StartInboundProcess;
                chains.SensorBoxOnChain = Sig<PLCInputBool>("SensorBoxOnChain");
                chains.SensorBoxBeforeChain = Sig<PLCInputBool>("SensorBoxBeforeChain");
                chains.SensorPartInbound = Add<Sensor>("SensorPartInbound", warehouse, new Vector3(-2f, 0.2f, 0));
                // The inbound sensor's occupancy is tied to SensorBoxBeforeChain, which
                // CraneDevice checks before it runs the inbound chain.
                chains.SensorPartInbound.SensorOccupied = chains.SensorBoxBeforeChain;
                chains.StartInboundDrive = Sig<PLCOutputBool>("StartInboundDrive");
                chains.StartInboundConverter = Sig<PLCOutputBool>("StartInboundConverter");
                chains.ConverterChainUp = Sig<PLCOutputBool>("ConverterChainUp");
                chains.ConverterChainDown = Sig<PLCOutputBool>("ConverterChainDown");
                chains.ConverterChainDrive = Sig<PLCOutputBool>("ConverterChainDrive");
                chains.ChainLiftInIsAtPosition = Sig<PLCInputFloat>("ChainLiftInIsAtPosition");
                chains.StartOutboungProcess = plc.StartOutboundProcess;
                chains.MuOut = Sig<PLCInputBool>("MuOut");
                chains.StartOutboundDrive = Sig<PLCOutputBool>("StartOutboundDrive");
                chains.StartOutboundConverter = Sig<PLCOutputBool>("StartOutboundConverter");
                chains.ConverterOutChainUp = Sig<PLCOutputBool>("ConverterOutChainUp");
                chains.ConverterOutChainDown = Sig<PLCOutputBool>("ConverterOutChainDown");
                chains.ConverterOutChainDrive = Sig<PLCOutputBool>("ConverterOutChainDrive");
                chains.ChainLiftIsAtPosition = Sig<PLCInputFloat>("ChainLiftIsAtPosition");
                // CraneDevice compares these by value, writing 100 or 0 into
                // ChainLiftIsAtPosition.
                chains.ChainLiftPositionUp = 100;
                chains.ChainLiftPositionDown = 0;

                var device = scene.Device = Obj("Device").AddComponent<CraneDevice>();
                device.Crane = plc;
                device.Chains = chains;
                device.Carriage = pick.grip;
                device.MUPrefab = muPrefab;
                // configure runs after all wiring is done, so it can replace any field before the
                // scene wakes.
                configure?.Invoke(scene);
            });
            return scene;
        }

        public static void Run(float seconds)
        {
            var scene = Build();
            var status = "";
            var order = "";
            int occupied = -1;
            bool clicked = false;
            // Rounding keeps float error from costing a step; 120 s at 0.02 s gives 6000 steps.
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++)
            {
                Host.Step();
                var t = Time.time.ToString("F2", CultureInfo.InvariantCulture).PadLeft(7);
                // A line is printed only when a value differs from the last one seen. The order
                // JSON must hold orderId and at least two tasks whose params have a locationId,
                // printed as first -> second.
                if (scene.Order.SignalOrder.Value != order)
                {
                    order = scene.Order.SignalOrder.Value;
                    var json = JObject.Parse(order);
                    var tasks = json["tasks"];
                    Console.WriteLine($"{t}s order {json["orderId"]}: {tasks[0]["params"]["locationId"]} -> {tasks[1]["params"]["locationId"]}");
                }
                if (scene.Crane.Status != status)
                {
                    status = scene.Crane.Status;
                    Console.WriteLine($"{t}s crane {status}");
                }
                if (scene.Manager.occupiedCompartments.Count != occupied)
                {
                    occupied = scene.Manager.occupiedCompartments.Count;
                    Console.WriteLine($"{t}s occupied compartments: {occupied}");
                }
                // Once time reaches 3 s, the first compartment holding a part is clicked; First
                // throws if none is full by then.
                if (!clicked && Time.time >= 3f)
                {
                    clicked = true;
                    var full = UnityEngine.Object.FindObjectsByType<Fixer>(FindObjectsSortMode.None).First(f => f.MUSFixed.Count > 0);
                    Host.ClickObject(full.gameObject);
                    Console.WriteLine($"{t}s clicked full compartment at {full.transform.localPosition}: queued for removal {string.Join(", ", scene.Manager.UserDefinedPartsToRemove)}");
                }
            }
            // Stored and Retrieved are counted by CraneDevice itself, while the rack count comes
            // from the manager, so the two sources can be compared.
            Console.WriteLine($"parts stored: {scene.Device.Stored}, parts retrieved: {scene.Device.Retrieved}, in the rack: {scene.Manager.partsInWarehouse.Count}");
        }
    }
}
