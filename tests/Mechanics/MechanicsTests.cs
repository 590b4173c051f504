/*
 * Builds small scenes with SceneKit and Host and checks three mechanics: a drive running at a
 * PLC-set speed, follower parts that take their pose from a rotating crank or aim at a target, and
 * a drive UI logger that shows live values and opens its document in the PDF viewer. Each test
 * creates its objects inside Host.LoadScene and keeps them in locals so the assertions can reach
 * them after the scene has run.
 */
using dalnebex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Xunit;
using static Scene.SceneKit;

namespace Tests.Mechanics;

public class MechanicsTests
{
    [Fact]
    public void Drive_MovesAtTheSpeedThePLCSets()
    {
        Drive drive = null;
        Drive_Speed speed = null;
        Host.LoadScene(() =>
        {
            drive = Add<Drive>("Axis", null, new Vector3(1, 0, 0));
            speed = drive.gameObject.AddComponent<Drive_Speed>();
            speed.Speed = Add<PLCOutputFloat>("Speed", drive.gameObject);
        });
        speed.Speed.Value = 100;
        Host.Step();
        // The start is sampled after one step, so the 100 units are measured over the one-second
        // run that follows.
        var start = drive.CurrentPosition;
        Host.RunFor(1);
        Assert.Equal(100, drive.CurrentSpeed);
        Assert.Equal(100, drive.CurrentPosition - start, 2);
        // Position is in units a thousand times smaller than the transform's: a CurrentPosition of
        // 100 puts the axis at x = 1.1.
        Assert.Equal(1f + drive.CurrentPosition / 1000f, drive.transform.localPosition.x, 5);
    }

    [Fact]
    public void Followers_CrankSliderAndAimingTrackTheLeadingDrive()
    {
        Drive crank = null;
        Follow_translation slider = null;
        Follow_trans_rot rod = null;
        Follow_lid lid = null;
        Upper_cylinder cylinder = null;
        GameObject target = null;
        Host.LoadScene(() =>
        {
            crank = Add<Drive>("Crank", null, new Vector3(0, 0.5f, 0));
            crank.Rotational = true;
            // At 90 degrees per second the one-second run below turns the crank a quarter turn,
            // which angle_readoff reports.
            crank.TargetSpeed = 90;
            slider = Add<Follow_translation>("Slider");
            slider.leadingMovement = crank.gameObject;
            rod = Add<Follow_trans_rot>("Rod");
            rod.leadingMovement = crank.gameObject;
            target = Obj("Target", null, new Vector3(3, 4, 0));
            lid = Add<Follow_lid>("Lid");
            lid.AimAt = target;
            cylinder = Add<Upper_cylinder>("Cylinder", null, new Vector3(3, 0, 0));
            cylinder.AimAt = target;
        });
        Host.RunFor(1);
        // After 90 degrees the slider has dropped from r + L to sqrt(L^2 - r^2).
        Assert.Equal(90, slider.angle_readoff, 2);
        // With 0.985 = 0.95 + 0.035, the expected y is sqrt(L² − r²) measured from the starting
        // height r + L, about −0.0357.
        Assert.Equal(Mathf.Sqrt(0.95f * 0.95f - 0.035f * 0.035f) - 0.985f, slider.transform.position.y, 4);
        Assert.Equal(0.5f + Mathf.Sqrt(0.095f * 0.095f - 0.035f * 0.035f), rod.transform.position.y, 4);
        // asin(0.035 / 0.095) is about 21.6 degrees; the rod reports it as angle_of_this_part, and
        // its rotation is that tilt about x after a 90-degree turn about y.
        var tilt = Mathf.Asin(0.035f / 0.095f) * Mathf.Rad2Deg;
        Assert.Equal(tilt, rod.angle_of_this_part, 2);
        Assert.True(Quaternion.Euler(tilt, 90, 0) == rod.transform.rotation);
        // From the origin the target direction (3, 4, 0) normalises to (0.6, 0.8, 0); the cylinder
        // at (3, 0, 0) points straight up at it.
        Assert.True((lid.transform.forward - new Vector3(0.6f, 0.8f, 0)).magnitude < 1e-4f);
        Assert.True((cylinder.transform.forward - Vector3.up).magnitude < 1e-4f);
    }

    [Fact]
    public void DriveUILogger_ShowsTheDriveEveryFrameAndOpensItsDocumentInThePDFViewer()
    {
        DriveUILogger logger = null;
        PDFViewer viewer = null;
        Host.LoadScene(() =>
        {
            viewer = Add<PDFViewer>("PDFViewer");
            viewer.canvas = Add<Canvas>("Canvas", viewer.gameObject);
            Add<CanvasWebViewPrefab>("WebView", viewer.canvas.gameObject);
            viewer.canvas.gameObject.SetActive(false);
            logger = Add<DriveUILogger>("Hoist");
            logger.drive = Add<Drive>("Axis", logger.gameObject);
            logger.drive.TargetSpeed = 250;
            (logger.id, logger.type, logger.temperature, logger.documentationLink) = ("M-7", "Servo", 40, "docs/hoist.pdf");
            logger.nameText = Add<TextMeshProUGUI>("Name", logger.gameObject);
            logger.idText = Add<TextMeshProUGUI>("Id", logger.gameObject);
            logger.typeText = Add<TextMeshProUGUI>("Type", logger.gameObject);
            logger.velocityText = Add<TextMeshProUGUI>("Velocity", logger.gameObject);
            logger.positionText = Add<TextMeshProUGUI>("Position", logger.gameObject);
            logger.temperatureText = Add<TextMeshProUGUI>("Temperature", logger.gameObject);
            logger.documentationButton = Add<Button>("Docs", logger.gameObject);
        });
        Host.RunFor(2);
        // Two seconds at target speed 250 put the position at 500, and both texts read as plain
        // integers.
        Assert.Equal(("Hoist", "M-7", "Servo", "250", "500"), (logger.nameText.text, logger.idText.text, logger.typeText.text, logger.velocityText.text, logger.positionText.text));
        // Temperature is only asserted to stay within 0.29 of the configured 40.
        Assert.InRange(float.Parse(logger.temperatureText.text), 39.71f, 40.29f);

        logger.documentationButton.onClick.Invoke();
        Assert.True(viewer.canvas.gameObject.activeSelf);
        Assert.Equal("docs/hoist.pdf", viewer.path);
        // The relative documentationLink is resolved against streamingAssetsPath and loaded as a
        // file URL into the web view under the viewer.
        Assert.Equal("file://" + Path.Combine(Application.streamingAssetsPath, "docs/hoist.pdf"), viewer.GetComponentInChildren<CanvasWebViewPrefab>().WebView.Url);
        Host.PressButton(viewer, "Hide");
        Assert.False(viewer.canvas.gameObject.activeSelf);
    }
}
