/*
 * Exercises the warehouse control scripts: the settings object handing its values to the storage
 * controller and delivery, the controller turning queued jobs into JSON orders for two cranes, the
 * delivery output, the beam sensor and the PLC-driven gripper. A shared builder loads a fresh
 * scene on each call and marks both cranes ready afterwards. A helper reduces a crane's order text
 * to its chain of location ids, so that runs can be compared as strings.
 */
using dalnebex;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Scene.SceneKit;

namespace Tests.Controls;

public class ControlTests
{
    /// <summary>
    /// Handles to the scene's parts, filled inside the load callback and returned by Build.
    /// </summary>
    class Warehouse
    {
        public Settings Settings;
        public PLC_Lagersteuerung Control;
        public StackerCraneOrder[] Cranes;
        public automaticallyGetBoxes Delivery;
    }

    /// <summary>The controller with two crane order components under it, configured by Settings.</summary>
    static Warehouse Build(Action<Settings> configure)
    {
        var w = new Warehouse();
        Host.LoadScene(() =>
        {
            w.Control = Add<PLC_Lagersteuerung>("Lagersteuerung");
            w.Cranes = new[] { 1, 2 }.Select(n =>
            {
                var crane = Add<StackerCraneOrder>("Crane" + n, w.Control.gameObject);
                crane.SignalOrder = Add<PLCInputText>("Order", crane.gameObject);
                // Each crane's ready output is added to the controller in crane order, so
                // CranesReady[0] belongs to Cranes[0].
                w.Control.CranesReady.Add(Add<PLCOutputBool>("Ready", crane.gameObject));
                return crane;
            }).ToArray();
            w.Delivery = Add<automaticallyGetBoxes>("Delivery");
            w.Delivery.getBoxesBool = Add<PLCOutputBool>("GetBoxes", w.Delivery.gameObject);
            w.Delivery.trigger_RBG_bereit = Add<PLCOutputBool>("Ready", w.Delivery.gameObject);
            var s = w.Settings = Add<Settings>("Settings");
            s.Lagersteuerung = w.Control;
            s.AutomaticDelivery = w.Delivery;
            // One sensor for each of the seven sensor fields on Settings; the first test checks
            // that their rays end up hidden.
            var sensors = Enumerable.Range(1, 7).Select(n => Add<Sensor>("Sensor" + n)).ToArray();
            (s.sensor1, s.sensor2, s.sensor3, s.sensor4, s.sensor5, s.sensor6, s.sensor7) =
                (sensors[0], sensors[1], sensors[2], sensors[3], sensors[4], sensors[5], sensors[6]);
            s.NumberOfBoxesPerSide = 2;
            s.SetSeeds = true;
            // Fixed seeds with SetSeeds on make runs repeatable, which the second test checks by
            // comparing two runs.
            s.seedsForRandomSimulation = new[] { 1, 2, 3 };
            // The caller's changes run last, so they override the defaults set above.
            configure(s);
        });
        // Set after loading, so both cranes are ready before the first step.
        foreach (var ready in w.Control.CranesReady)
            ready.Value = true;
        return w;
    }

    /// <summary>
    /// An empty order text gives an empty string; otherwise two tasks with locationIds PICK-500.0
    /// and DROP3.1 give "PICK-500.0 -&gt; DROP3.1".
    /// </summary>
    static string Order(StackerCraneOrder crane) => crane.SignalOrder.Value == "" ? "" :
        string.Join(" -> ", JObject.Parse(crane.SignalOrder.Value)["tasks"].Select(t => t["params"]["locationId"].ToString()));

    [Fact]
    public void Settings_HandsItsValuesOnAndItsButtonsQueueJobsForTheCranes()
    {
        var w = Build(s =>
        {
            s.GripPositionOnConveyorInMM = 350;
            s.MinimalColumnDistanceOfRbgs = 2;
            s.AutomaticDeliveryEnabled = true;
        });
        // A minimal distance of 2 columns becomes 2 times Delta_X in the controller; safe mode
        // stays off because the builder does not set it.
        Assert.Equal((2, 350f, 2 * w.Control.Delta_X, false, true), (w.Control.BoxesPerSide, w.Control.ArmExtensionOnConveyor, w.Control.minDistanceRBGs, w.Control.safeMode, w.Control.SetSeeds));
        Assert.Same(w.Settings.seedsForRandomSimulation, w.Control.seedsForRandomSimulation);
        Assert.True(w.Delivery.automaticallyGetBoxesEnabled);
        Assert.All(new[] { w.Settings.sensor1, w.Settings.sensor7 }, s => Assert.False(s.ShowSensorLinerenderer));

        Host.Step();
        // With these settings, one press queues two jobs.
        Host.PressButton(w.Settings, "GetBoxes");
        Assert.Equal(2, w.Control.QueuedJobs);
        Host.Step();
        // Both jobs end at the conveyor, closer than the least distance: the second crane waits.
        Assert.Matches(@"^PICK\d+\.\d+ -> DROP-500\.0$", Order(w.Cranes[0]));
        Assert.Equal("", Order(w.Cranes[1]));
        // Taking the first crane's ready away does not let the second crane start.
        w.Control.CranesReady[0].Value = false;
        Host.Step();
        Assert.Equal("", Order(w.Cranes[1]));
        w.Control.CranesReady[0].Value = true;
        // Once the first crane is ready again it takes order 2, and the second crane still has
        // none.
        Host.Step();
        Assert.Equal((2, 0), (w.Cranes[0].CurrentOrderID, w.Cranes[1].CurrentOrderID));

        // Put jobs start at the conveyor too, where the first crane still works.
        Host.PressButton(w.Settings, "PutBoxes");
        // Both put jobs stay queued and the second crane stays idle.
        Host.Step();
        Assert.Equal((2, 0), (w.Control.QueuedJobs, w.Cranes[1].CurrentOrderID));
    }

    [Fact]
    public void PLC_Lagersteuerung_SeedsRepeatSafeModeRunsOneCraneAutomaticStoringRefills()
    {
        // Builds a fresh scene on each call, so every run starts from the same seeds and state.
        string[] Run(bool safeMode)
        {
            var w = Build(s => s.SafeMode = safeMode);
            Host.Step();
            // Called directly instead of through the Settings button.
            w.Control.enqueue_put_boxes();
            Host.Step();
            return w.Cranes.Select(Order).ToArray();
        }
        var free = Run(false);
        // Put jobs begin at the conveyor location, which appears as -500.0 in the order text.
        Assert.All(free, o => Assert.StartsWith("PICK-500.0 -> DROP", o));
        // A second run with the same seeds gives the same orders.
        Assert.Equal(free, Run(false));
        var safe = Run(true);
        Assert.Equal(free[0], safe[0]);
        // Safe mode gives the first crane the same order as free mode and the second crane none.
        Assert.Equal("", safe[1]);

        // With automatic storing on, one step is enough for both cranes to get put orders, without
        // the test enqueuing anything.
        var auto = Build(s => s.AutomaticStoringEnabled = true);
        Host.Step();
        Assert.All(auto.Cranes, c => Assert.StartsWith("PICK-500.0", Order(c)));
    }

    [Fact]
    public void AutomaticallyGetBoxes_RisingReadyEdgeAndCheckboxSetTheOutput()
    {
        var w = Build(s => { });
        var d = w.Delivery;
        Host.Step();
        // A rising edge of ready while the checkbox is off leaves the output low.
        d.trigger_RBG_bereit.Value = true;
        Host.Step();
        Assert.False(d.getBoxesBool.Value);

        // Turning the checkbox on through the editor sets the output at once, without a step.
        Host.EditField(d, "automaticallyGetBoxesEnabled", true);
        Assert.True(d.getBoxesBool.Value);
        d.getBoxesBool.Value = false;
        // With ready still high the output is not set again: it follows edges, not the level.
        Host.Step();
        Assert.False(d.getBoxesBool.Value);
        d.trigger_RBG_bereit.Value = false;
        Host.Step();
        // A falling edge followed by a rising one sets the output again.
        d.trigger_RBG_bereit.Value = true;
        Host.Step();
        Assert.True(d.getBoxesBool.Value);
        // Turning the checkbox off clears the output at once.
        Host.EditField(d, "automaticallyGetBoxesEnabled", false);
        Assert.False(d.getBoxesBool.Value);
    }

    [Fact]
    public void Sensor_ReportsWhatEntersItsBeamAndShowsItsRayAsSet()
    {
        Sensor sensor = null;
        Collider part = null;
        Host.LoadScene(() =>
        {
            sensor = Add<Sensor>("Sensor");
            sensor.SensorOccupied = Add<PLCInputBool>("Occupied", sensor.gameObject);
            part = Add<BoxCollider>("Part");
        });
        Host.Step();
        // The ray is shown by default once the scene has run a step.
        Assert.True(sensor.GetComponent<LineRenderer>().enabled);
        Host.Trigger(sensor.gameObject, part, true);
        Assert.True(sensor.SensorOccupied.Value);
        Assert.Same(part.gameObject, sensor.LastTriggeredBy);
        Host.Trigger(sensor.gameObject, part, false);
        Assert.False(sensor.SensorOccupied.Value);
        // Leaving clears the occupied signal but keeps the last object that entered.
        Assert.Same(part.gameObject, sensor.LastTriggeredBy);
        sensor.ShowSensorLinerenderer = false;
        // The flag takes effect on the next step, not when it is assigned.
        Host.Step();
        Assert.False(sensor.GetComponent<LineRenderer>().enabled);
    }

    [Fact]
    public void PickPLCToBool_GripHoldsTheTouchedPartWhilePickAndReleasesItAfter()
    {
        PickPLCToBool pick = null;
        MU part = null;
        Host.LoadScene(() =>
        {
            pick = Add<PickPLCToBool>("Gripper");
            pick.grip = pick.gameObject.AddComponent<Grip>();
            pick.Pick = Add<PLCOutputBool>("Pick", pick.gameObject);
            // The part sits one unit along z from the gripper, so its offset can be checked after
            // the gripper moves.
            part = Add<MU>("Part", null, new Vector3(0, 0, 1));
            part.gameObject.AddComponent<BoxCollider>();
        });
        // The part touches the gripper first; Pick is then raised and a step runs.
        Host.Trigger(pick.gameObject, part.GetComponent<Collider>(), true);
        pick.Pick.Value = true;
        Host.Step();
        Assert.Same(pick.transform, part.transform.parent);
        pick.transform.position = new Vector3(2, 0, 0);
        // While parented the part keeps its offset: the gripper at (2,0,0) puts it at (2,0,1).
        Assert.Equal(new Vector3(2, 0, 1), part.transform.position);

        pick.Pick.Value = false;
        Host.Step();
        Assert.Null(part.transform.parent);
        // On release the part is unparented where it stands, and the grip's list of picked parts
        // is empty.
        Assert.Equal(new Vector3(2, 0, 1), part.transform.position);
        Assert.Empty(pick.grip.PickedMUs);
    }
}
