/*
 * Builds a scene with a collision checker, a crane and a rack in named groups, then drives trigger
 * events, the reset signal and the reset button through it. The first step is expected to set up
 * detectors, layers and trigger colliders. Entering and leaving a trigger should swap the crane's
 * materials and raise the detected signal, and both reset paths should clear that again.
 */
using dalnebex;
using UnityEngine;
using Xunit;
using static Scene.SceneKit;

namespace Tests.Collisions;

public class CollisionTests
{
    [Fact]
    public void CollissionChecker_DetectsInTheGroupsSwapsMaterialsAndResets()
    {
        CollissionChecker checker = null;
        MeshRenderer crane = null, rack = null;
        // Kept outside the scene so the reset can be checked to restore this exact instance, not
        // just a material with the same name.
        var standard = new Material(Shader.Find("Standard"));
        Host.LoadScene(() =>
        {
            checker = Add<CollissionChecker>("Collisions");
            checker.StaticCollissionGroup = "Rack";
            checker.DynamicCollissionGroup = "Crane";
            checker.MaterialIsColliding = new Material(Shader.Find("Colliding"));
            checker.MaterialHasCollided = new Material(Shader.Find("Collided"));
            checker.ResetCollissions = Add<PLCOutputBool>("Reset", checker.gameObject);
            checker.DetectedCollissions = Add<PLCInputBool>("Detected", checker.gameObject);
            crane = Add<MeshRenderer>("Crane");
            crane.gameObject.AddComponent<Group>().GroupName = "Crane";
            rack = Add<MeshRenderer>("Rack");
            rack.gameObject.AddComponent<Group>().GroupName = "Rack";
            // Two material slots, so the swaps below are checked on every slot rather than just
            // the first.
            crane.sharedMaterials = rack.sharedMaterials = new[] { standard, standard };
        });
        Host.Step();
        Assert.Equal(new List<string> { "Crane", "Rack" }, Global.GetGroups());
        var detector = crane.GetComponent<CollisionDetector>();
        Assert.NotNull(rack.GetComponent<CollisionDetector>());
        // The static group's object is expected on layer 6 and the dynamic group's on layer 7.
        Assert.Equal((6, 7), (rack.gameObject.layer, crane.gameObject.layer));
        Assert.True(crane.GetComponent<MeshCollider>().isTrigger && crane.GetComponent<MeshCollider>().convex);

        // Enter and then exit: the crane shows the colliding material while touching and the
        // collided one afterwards, and its detector records the rack.
        Host.Trigger(crane.gameObject, rack.GetComponent<Collider>(), true);
        Assert.True(checker.DetectedCollissions.Value);
        Assert.All(crane.sharedMaterials, m => Assert.Equal("Colliding", m.name));
        Host.Trigger(crane.gameObject, rack.GetComponent<Collider>(), false);
        Assert.All(crane.sharedMaterials, m => Assert.Equal("Collided", m.name));
        Assert.Equal(new[] { rack.gameObject }, detector.CollidedWith);

        checker.ResetCollissions.Value = true;
        Host.Step();
        Assert.False(checker.DetectedCollissions.Value || detector.HasCollided);
        Assert.All(crane.sharedMaterials, m => Assert.Same(standard, m));
        // Lowered again so that the button path below is checked without the signal still asking
        // for a reset.
        checker.ResetCollissions.Value = false;

        Host.Trigger(crane.gameObject, rack.GetComponent<Collider>(), true);
        // A fresh collision is cleared by the inspector button alone, which also empties the
        // checker's Collided list.
        Host.PressButton(checker, "ResetCollission");
        Assert.False(checker.DetectedCollissions.Value);
        Assert.Empty(checker.Collided);

        // Its PLC signals, by the field that holds each.
        Assert.Equal(new[] { ("ResetCollissions", (Signal)checker.ResetCollissions), ("DetectedCollissions", checker.DetectedCollissions) },
            checker.GetConnections().Select(c => (c.Name, c.Signal)));
        // GetSignals lists the same signals, in the same order, as GetConnections.
        Assert.Equal(new Signal[] { checker.ResetCollissions, checker.DetectedCollissions }, checker.GetSignals());
    }
}
