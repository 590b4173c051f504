/*
 * Checks the HMI error display built by HMIScene: raising an error with its window, highlight and
 * AI summary, resolving it, the automatic error trigger, camera inspection, and the switch that
 * shows or hides the HMI objects. Most of these build the scene with the automatic trigger off, so
 * errors appear only when raised here. Helpers find an error by its code and report which material
 * its first renderer shows.
 */
using dalnebex;
using Scene;
using UnityEngine;
using Xunit;

namespace Tests.HMI;

public class HMITests
{
    static HMIScene Quiet() => HMIScene.Build(s => s.Auto.enabled = false);

    /// <summary>
    /// Includes inactive objects, so errors are found even while their parts are hidden.
    /// </summary>
    static HMIError Error(string code) =>
        UnityEngine.Object.FindObjectsByType<HMIError>(FindObjectsInactive.Include, FindObjectsSortMode.None).First(e => e.errorCode == code);

    /// <summary>
    /// In this scene the name is Highlight while the error is shown and selected, and Steel
    /// otherwise.
    /// </summary>
    static string Shown(HMIError error) => error.renderers[0].sharedMaterial.name;

    [Fact]
    public void HMIScene_ErrorIsShownExplainedByAIAndResolved()
    {
        var scene = Quiet();
        var m = scene.Manager;
        Host.Step();
        var error = Error("E-101");
        // The error and its part's highlight use the same renderer, so the highlight material
        // appears on the error's part.
        Assert.Same(error.GetComponentInParent<HMIObject>().highlight.renderers[0], error.renderers[0]);

        // The inspector button raises the error, and the manager shows it on the next step.
        Host.PressButton(error, "Trigger");
        Host.Step();
        Assert.Equal("Error", m.titleText.text);
        // The code text starts with the code and two spaces before a bracket.
        Assert.StartsWith("E-101  [", m.errorCodeText.text);
        Assert.Equal("Conveyor: Error", m.objectText.text);
        Assert.Equal(Color.red, m.errorIcon.color);
        Assert.Equal(Color.red, m.blinkMaterial.GetColor("_BlinkColor"));
        Assert.All(m.coloredElements, e => Assert.Equal(Color.red, e.color));
        Assert.True(m.errorWindow.activeSelf && m.uiRoot.activeSelf && m.notificationIcon.gameObject.activeSelf && m.IsErrorActive);
        Assert.Equal("Highlight", Shown(error));

        // After two seconds the AI reader shows the error's summary at the origin, with its icon
        // hidden.
        m.askAIButton.onClick.Invoke();
        Host.RunFor(2);
        Assert.Equal(error.errorSummary, m.aiReader.text.text);
        Assert.True(m.aiReader.gameObject.activeSelf);
        Assert.False(m.aiReader.icon.activeSelf);
        Assert.Equal(new Vector2(0, 0), ((RectTransform)m.aiReader.transform).anchoredPosition);

        // Resolving closes every panel, clears the current error and restores the part's material,
        // and the coloured elements turn blue.
        m.resolveButton.onClick.Invoke();
        Host.RunFor(1);
        Assert.False(m.errorWindow.activeSelf || m.uiRoot.activeSelf || m.notificationIcon.gameObject.activeSelf || m.aiReader.gameObject.activeSelf);
        Assert.Null(m.currentError);
        Assert.False(m.IsErrorActive);
        Assert.True(error.resolved);
        Assert.Equal("Steel", Shown(error));
        Assert.All(m.coloredElements, e => Assert.Equal(Color.blue, e.color));
    }

    [Fact]
    public void Manager_NonPopupOnlyNotifiesAndHighlightIsReappliedUntilResolved()
    {
        var scene = Quiet();
        var m = scene.Manager;
        Host.Step();
        var warning = Error("W-202");
        // A warning raised directly does not pop up; only the notification icon shows.
        warning.Trigger();
        Host.Step();
        Assert.False(m.errorWindow.activeSelf || m.IsErrorActive);
        Assert.True(m.notificationIcon.gameObject.activeSelf);
        Assert.Equal("Warning", m.titleText.text);

        // Opening the window by hand makes the warning the active error.
        m.PopUpWindow();
        Assert.True(m.errorWindow.activeSelf && m.IsErrorActive);
        // Something else deselects the part: the manager selects it again in the next frame.
        m.highlights[0].Deselect(warning.renderers[0]);
        Assert.Equal("Steel", Shown(warning));
        Host.Step();
        Assert.Equal("Highlight", Shown(warning));

        // Restore removes the highlight within a second, and afterwards the window no longer
        // opens.
        m.Restore();
        Host.RunFor(1);
        Assert.Equal("Steel", Shown(warning));
        m.PopUpWindow();
        Assert.False(m.errorWindow.activeSelf);
    }

    [Fact]
    public void AutoErrorTrigger_WaitsWhileAWindowIsOpenAndReplacesAnUnresolvedWarning()
    {
        // A fixed seed makes the automatic trigger's timing repeatable.
        UnityEngine.Random.InitState(3);
        var scene = HMIScene.Build();
        var m = scene.Manager;
        Host.Step();
        var warning = Error("W-202");
        // Only the warning can be raised, so each change from resolved to unresolved below counts
        // as one new raise.
        scene.Auto.errors = new[] { warning };
        int raised = 0;
        bool wasResolved = true;
        for (int i = 0; i < 400; i++)
        {
            Host.Step();
            if (wasResolved && !warning.resolved)
                raised++;
            wasResolved = warning.resolved;
        }
        // Nobody resolves the warning; each new one clears it first.
        Assert.True(raised >= 3, $"raised {raised}");

        // A pop-up error is now the only one the trigger can raise.
        scene.Auto.errors = new[] { Error("E-101") };
        Host.RunFor(5);
        var open = m.currentError;
        Assert.Equal("E-101", open.errorCode);
        // While its window is open no other error replaces it, even after ten more seconds.
        Host.RunFor(10);
        Assert.Same(open, m.currentError);
        Assert.True(m.IsErrorActive && !open.resolved);

        m.resolveButton.onClick.Invoke();
        // Half a second after resolving nothing is open, and within five more seconds the trigger
        // raises the next error.
        Host.RunFor(0.5f);
        Assert.Null(m.currentError);
        Host.RunFor(5);
        Assert.NotNull(m.currentError);
    }

    [Fact]
    public void CameraTarget_FollowsOnInspectFliesBackOnASceneClickAndCopiesViews()
    {
        var scene = Quiet();
        var m = scene.Manager;
        var camera = scene.Camera.transform;
        var navigation = scene.Camera.GetComponent<SceneMouseNavigation>();
        Host.Step();
        var error = Error("E-101");
        var target = error.cameraTarget.transform;
        error.Trigger();
        var before = Vector3.Distance(camera.position, target.position);

        // Inspecting turns off mouse navigation and moves the camera towards the error's target;
        // after half a second it is within half the starting distance but not yet there.
        m.inspectButton.onClick.Invoke();
        Host.RunFor(0.5f);
        Assert.False(navigation.enabled);
        Assert.InRange(Vector3.Distance(camera.position, target.position), 0.01f, before / 2);
        // A click on the UI leaves navigation off; only a click in the scene gives it back.
        Host.Click(overUI: true);
        Host.RunFor(0.5f);
        Assert.False(navigation.enabled);

        Host.Click(overUI: false);
        Host.Step();
        Assert.True(navigation.enabled && navigation.interpolatingToNewCameraPos);
        // WaitUntilDone keeps running while the camera still moves and finishes once the camera
        // reaches the target.
        var wait = error.cameraTarget.WaitUntilDone();
        Assert.True(wait.MoveNext());
        Host.RunFor(1.5f);
        Assert.False(wait.MoveNext());
        Assert.True(Vector3.Distance(camera.position, target.position) < 1e-3f);

        // The editor buttons: Preview puts the camera at the target, SetToView the target at the camera.
        var other = Error("I-303").cameraTarget;
        // Preview and SetToView copy the position in opposite directions.
        Host.PressButton(other, "Preview");
        Assert.Equal(other.transform.position, camera.position);
        camera.position = new Vector3(1, 2, 3);
        Host.PressButton(other, "SetToView");
        Assert.Equal(new Vector3(1, 2, 3), other.transform.position);
    }

    [Fact]
    public void HMIObjectSwitch_HidesAllAtStartAndManualHighlightTriggerShowsThemForOneFrame()
    {
        HMIObjectSwitch hmiSwitch = null;
        HMIScene.Build(s =>
        {
            s.Auto.enabled = false;
            hmiSwitch = SceneKit.Add<HMIObjectSwitch>("Switch");
            var button = SceneKit.Add<rvUIToolbarButton>("HighlightButton");
            button.OnToggleOn.AddListener(hmiSwitch.EnableHMIObjects);
            button.OnToggleOff.AddListener(hmiSwitch.DisableHMIObjects);
            SceneKit.Add<ManualHighlightTrigger>("ManualHighlight").button = button;
        });
        // The built scene holds three HMI objects, found including inactive ones because they get
        // hidden.
        var parts = UnityEngine.Object.FindObjectsByType<HMIObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        Assert.Equal(3, parts.Length);
        Host.Step();
        // The objects are active after the first step and hidden after the second.
        Assert.All(parts, p => Assert.True(p.gameObject.activeSelf));
        Host.Step();
        Assert.All(parts, p => Assert.False(p.gameObject.activeSelf));
        // Enabling shows them again at once.
        hmiSwitch.EnableHMIObjects();
        Assert.All(parts, p => Assert.True(p.gameObject.activeSelf));
    }
}
