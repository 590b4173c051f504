/*
 * Runs the warehouse scene, in which orders sent as JSON strings on a PLC signal drive a stacker
 * crane PLC that moves parts between the conveyor positions and the rack compartments. RunCrane
 * steps the scene while collecting the crane's status changes, Log captures console output so a
 * test can check that no error was printed, and Kind classifies an order by its pick location. The
 * tests cover the full store-and-retrieve cycle, the order format and the crane's status
 * sequences, a second order sender, the manager's dispatch conditions and clicks on compartments.
 */
using dalnebex;
using Newtonsoft.Json.Linq;
using Scene;
using UnityEngine;
using Xunit;

namespace Tests.Warehouse;

public class WarehouseTests
{
    /// <summary>Steps the scene, recording every status the crane PLC passes through.</summary>
    static List<string> RunCrane(WarehouseScene scene, float seconds, Func<bool> until = null)
    {
        var statuses = new List<string> { scene.Crane.Status };
        // seconds / fixedDeltaTime caps the steps, e.g. 20 s at a 0.02 s step gives up to 1000;
        // until ends the run early once it holds after a step.
        for (int i = 0; i < seconds / Time.fixedDeltaTime; i++)
        {
            Host.Step();
            // Only changes are recorded, so the list is the sequence of distinct consecutive
            // statuses, starting with the one before the first step.
            if (scene.Crane.Status != statuses[^1])
                statuses.Add(scene.Crane.Status);
            if (until?.Invoke() ?? false)
                break;
        }
        return statuses;
    }

    /// <summary>What the scripts log from here on, their exceptions included.</summary>
    static StringWriter Log()
    {
        var log = new StringWriter();
        // The redirect is not undone here, so later console output also goes to this writer.
        Console.SetOut(log);
        return log;
    }

    static string Kind(string order) =>
        JObject.Parse(order)["tasks"][0]["params"]["locationId"].ToString().StartsWith("PICK-") ? "in" : "out";

    [Fact]
    public void WarehouseScene_StoresAndRetrievesPartsAlternatelyByCraneOrders()
    {
        var scene = WarehouseScene.Build();
        var orders = new List<string>();
        for (int i = 0; i < 1500; i++)
        {
            Host.Step();
            // An empty string means no order yet; an order text is recorded once however many
            // steps it stays.
            if (scene.Order.SignalOrder.Value != "" && (orders.Count == 0 || orders[^1] != scene.Order.SignalOrder.Value))
                orders.Add(scene.Order.SignalOrder.Value);
        }

        Assert.True(scene.Device.Stored >= 3 && scene.Device.Retrieved >= 3, $"stored {scene.Device.Stored}, retrieved {scene.Device.Retrieved}");
        Assert.Equal(scene.Device.Retrieved, scene.Crane.statCounterOutbound.Count);
        // Order ids run HostOrder_1, HostOrder_2, … with no gaps or repeats.
        Assert.Equal(Enumerable.Range(1, orders.Count).Select(n => "HostOrder_" + n), orders.Select(o => JObject.Parse(o)["orderId"].ToString()));
        // With parts waiting inbound and room to retrieve, outbound and inbound alternate.
        var kinds = orders.Select(Kind).ToList();
        Assert.All(kinds.Zip(kinds.Skip(1)), pair => Assert.NotEqual(pair.First, pair.Second));
        // Every compartment the manager counts as occupied holds its part, unless the crane carries it.
        var fixedParts = UnityEngine.Object.FindObjectsByType<Fixer>(FindObjectsSortMode.None).Sum(f => f.MUSFixed.Count);
        Assert.InRange(scene.Manager.occupiedCompartments.Count - fixedParts, 0, 1);
    }

    [Fact]
    public void CranePLC_ParsesTheOrderAndRunsTheConveyorAndCompartmentPaths()
    {
        var scene = WarehouseScene.Build(s => s.Manager.Cranes.Clear());
        var log = Log();
        // Arguments are pick X, Y, Z then drop X, Y, Z, matching the PICK and DROP locations
        // asserted below.
        scene.Order.DriveTo(-1000f, 200f, 0, 600.5f, 420.25f, 0);

        var order = JObject.Parse(scene.Order.SignalOrder.Value);
        Assert.DoesNotContain(" ", scene.Order.SignalOrder.Value);
        Assert.Equal("HostOrder_1", order["orderId"].ToString());
        Assert.Equal("PICK-1000.200", order["tasks"][0]["params"]["locationId"].ToString());
        // X and Y are joined by '.', so fractions are written with ',': 600.5 becomes 600,5.
        Assert.Equal("DROP600,5.420,25", order["tasks"][1]["params"]["locationId"].ToString());

        Host.Step();
        Assert.Equal((-1000f, 200f), (scene.Crane.DestinationX.Value, scene.Crane.DestinationY.Value));
        var inbound = RunCrane(scene, 20, () => scene.Crane.Status == "waiting");
        Assert.Equal(new[] { "drivetoPickUp", "pickUpInbound", "drivetoDrop", "arrivedAtDrop", "PlaceInCompartment", "MUset", "placedInCompartment", "waiting" }, inbound);
        // After placing, the crane's destination Y sits 20 below the drop Y: 420.25 − 20 = 400.25.
        Assert.Equal((600.5f, 420.25f - 20f), (scene.Crane.DestinationX.Value, scene.Crane.DestinationY.Value));
        Assert.True(scene.Crane.StackerCraneReady.Value);

        // The same order again is ignored; a new one runs the compartment-to-conveyor path.
        scene.Crane.SignalOrder.Value = scene.Order.SignalOrder.Value + " ";
        scene.Crane.SignalOrder.Value = order.ToString();
        Assert.Single(RunCrane(scene, 2));
        // This order picks from the rack and drops at the first pick position, so it runs the
        // outbound path and brings statCounterOutbound to 1.
        scene.Order.DriveTo(600.5f, 400f, 0, -1000f, 200f, 0);
        var outbound = RunCrane(scene, 20, () => scene.Crane.Status == "waiting" && scene.Crane.StackerCraneReady.Value);
        Assert.Equal(new[] { "waiting", "drivetoPickUp", "MoveInCompartment", "MUlifted", "removeFromCompartment", "drivetoDrop", "arrivedAtDrop", "dropOutbound", "waiting" }, outbound);
        Assert.Equal(1, scene.Crane.statCounterOutbound.Count);
        // The manager did not send this crane: its ready edges free none.
        Assert.DoesNotContain("Error", log.ToString());
    }

    [Fact]
    public void StackerCraneSEWPLC_SendsAnOrderTheCranePLCRunsAndNoneWhenDisabled()
    {
        StackerCraneSEWPLC sew = null;
        var scene = WarehouseScene.Build(s =>
        {
            s.Manager.Cranes.Clear();
            sew = s.Crane.gameObject.AddComponent<StackerCraneSEWPLC>();
            sew.SignalOrder = s.Crane.SignalOrder;
        });
        Host.Step();
        // With a '.' decimal separator a fractional X must still reach the PLC whole.
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        sew.DriveTo(600.5f, 400f, 0, -1000f, 200f, 0);
        var order = JObject.Parse(sew.SignalOrder.Value);
        Assert.Equal(("HostOrder_1", "PICK600,5.400", "DROP-1000.200"), (order["orderId"].ToString(),
            order["tasks"][0]["params"]["locationId"].ToString(), order["tasks"][1]["params"]["locationId"].ToString()));
        Host.Step();
        Assert.Equal(("drivetoPickUp", 600.5f, 400f), (scene.Crane.Status, scene.Crane.DestinationX.Value, scene.Crane.DestinationY.Value));

        sew.enabled = false;
        sew.DriveTo(0, 0, 0, 0, 0, 0);
        // A disabled sender numbers no new order, so the id stays at 1.
        Assert.Equal(1, sew.CurrentOrderID);
    }

    [Fact]
    public void Manager_DispatchesNothingWithoutAFreeCraneOrAFreeCompartment()
    {
        var noCrane = WarehouseScene.Build(s => s.Manager.Cranes.Clear());
        Host.RunFor(5);
        // With no cranes nothing is sent and the one arriving part stays queued.
        Assert.Equal("", noCrane.Order.SignalOrder.Value);
        Assert.Single(noCrane.Manager.partsWaitingInbound);

        // A full rack and an occupied outbound: the waiting part has nowhere to go.
        var full = WarehouseScene.Build(s =>
        {
            s.Manager.PercentageFillLevelAtStart = 100;
            s.Chains.MuOut.Value = true;
        });
        Host.RunFor(5);
        Assert.Equal("", full.Order.SignalOrder.Value);
        Assert.Single(full.Manager.partsWaitingInbound);
        // At 100 % fill all 12 compartments start occupied.
        Assert.Equal(12, full.Manager.occupiedCompartments.Count);
    }

    [Fact]
    public void ClickedCompartment_FullQueuedOnceForRemovalEmptyOnceForInbound()
    {
        var scene = WarehouseScene.Build(s => s.Manager.Cranes.Clear());
        Host.Step();
        var fixers = UnityEngine.Object.FindObjectsByType<Fixer>(FindObjectsSortMode.None);
        var full = fixers.First(f => f.MUSFixed.Count > 0);
        var empty = fixers.First(f => f.MUSFixed.Count == 0);

        Host.ClickObject(full.gameObject);
        // Clicking the same compartment twice queues it only once.
        Host.ClickObject(full.gameObject);
        Host.ClickObject(empty.gameObject);
        Host.ClickObject(empty.gameObject);

        Assert.Single(scene.Manager.UserDefinedPartsToRemove);
        Assert.Single(scene.Manager.UserDefinedCompartmentsForInbound);
        // A full compartment goes to the removal list and an empty one to the inbound list, so the
        // two lists hold different compartments.
        Assert.NotEqual(scene.Manager.UserDefinedPartsToRemove[0], scene.Manager.UserDefinedCompartmentsForInbound[0]);
        Assert.Contains(scene.Manager.UserDefinedPartsToRemove[0], scene.Manager.occupiedCompartments);

        // Clicked while a transport changes them: the compartment being emptied still shows its
        // part, the one being filled is still empty. Neither click may send the crane there again.
        var busy = WarehouseScene.Build();
        var log = Log();
        var compartments = UnityEngine.Object.FindObjectsByType<Fixer>(FindObjectsSortMode.None);
        // Fixer positions are scaled by 1000 to PLC units and the nearest is taken, since a
        // destination can sit off a compartment's exact point, as with the 20 offset above.
        Fixer Target() => compartments.OrderBy(f => Mathf.Abs(f.transform.localPosition.x * 1000 - busy.Crane.DestinationX.Value)
            + Mathf.Abs(f.transform.localPosition.y * 1000 - busy.Crane.DestinationY.Value)).First();
        Host.Step();
        var emptied = Target();
        Host.ClickObject(emptied.gameObject);
        RunCrane(busy, 10, () => Kind(busy.Order.SignalOrder.Value) == "in" && busy.Crane.Status == "arrivedAtDrop");
        var filled = Target();
        Host.ClickObject(filled.gameObject);
        Assert.Equal((1, 1), (busy.Manager.UserDefinedPartsToRemove.Count, busy.Manager.UserDefinedCompartmentsForInbound.Count));
        // Running on until the fifth order gives the queued clicks time to be served.
        RunCrane(busy, 20, () => busy.Order.CurrentOrderID == 5);

        Assert.DoesNotContain("Error", log.ToString());
        Assert.All(compartments, f => Assert.InRange(f.MUSFixed.Count, 0, 1));
        // No compartment is listed twice as occupied.
        Assert.Equal(busy.Manager.occupiedCompartments.Distinct(), busy.Manager.occupiedCompartments);
    }
}
