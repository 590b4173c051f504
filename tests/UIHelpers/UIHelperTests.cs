/*
 * Checks small UI helpers in scenes built with SceneKit: a tooltip filled from a list of contents
 * plus a timestamp, a colorizer that tints child renderers in the chosen content's colour, a
 * legend entry, and a label kept over a world target either once or every frame.
 */
using dalnebex;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene.SceneKit;

namespace Tests.UIHelpers;

public class UIHelperTests
{
    [Fact]
    public void RandomTooltipContent_FillsTheTooltipAndBoxColorizerTintsInItsColour()
    {
        RandomTooltipContent content = null;
        BoxColorizer colorizer = null;
        Host.LoadScene(() =>
        {
            var box = Obj("Box");
            box.AddComponent<RuntimeTooltip>().text = Add<TextMeshProUGUI>("Tooltip", box);
            content = box.AddComponent<RandomTooltipContent>();
            // Either content may be chosen; the assertions read content.current rather than
            // assuming which.
            content.daysSpan = 2;
            content.tooltipContents = new[]
            {
                new TooltipContent { id = "A", lines = new[] { "Part A", "steel" }, color = Color.red },
                new TooltipContent { id = "B", lines = new[] { "Part B" }, color = Color.green },
            };
            colorizer = box.AddComponent<BoxColorizer>();
            Add<MeshRenderer>("Body", box);
            Add<MeshRenderer>("Lid", box);
        });
        Host.Step();
        var lines = content.GetComponent<RuntimeTooltip>().lines;
        // The tooltip lines are the chosen content's lines followed by one timestamp line.
        Assert.Equal(content.current.lines, lines.Take(lines.Count - 1));
        var stamp = DateTime.ParseExact(lines[^1], "yyyy-MM-dd HH:mm:ss", null);
        // The timestamp lies at most daysSpan (2) days back, with 2 seconds of slack for the
        // seconds-only format and elapsed time.
        Assert.InRange(stamp, DateTime.Now.AddDays(-2).AddSeconds(-2), DateTime.Now);
        Assert.Equal(string.Join("\n", lines), content.GetComponent<RuntimeTooltip>().text.text);

        var block = new MaterialPropertyBlock();
        // Colour is applied through each child MeshRenderer's property block under _BaseColor, so
        // the check reads every block back.
        Host.PressButton(colorizer, "SetContentColor");
        Assert.All(colorizer.GetComponentsInChildren<MeshRenderer>(), r =>
        {
            r.GetPropertyBlock(block);
            Assert.Equal(content.current.color, block.GetColor("_BaseColor"));
        });
        Host.PressButton(colorizer, "RestoreColor");
        colorizer.GetComponentInChildren<MeshRenderer>().GetPropertyBlock(block);
        // After RestoreColor the block holds white for _BaseColor.
        Assert.Equal(Color.white, block.GetColor("_BaseColor"));
    }

    [Fact]
    public void LegendItem_ColoursItsSymbolAndLabelsIt()
    {
        LegendItem item = null;
        Host.LoadScene(() =>
        {
            item = Add<LegendItem>("Legend");
            item.symbol = Add<Image>("Symbol", item.gameObject);
            item.label = Add<TextMeshProUGUI>("Label", item.gameObject);
        });
        item.SetColor(Color.green);
        Assert.Equal(Color.green, item.symbol.color);
        item.SetContent("Shelf 4", Color.blue);
        // SetContent sets the label text and a colour that reaches both the symbol image and the
        // item's color field.
        Assert.Equal(("Shelf 4", Color.blue, Color.blue), (item.label.text, item.symbol.color, item.color));
    }

    [Fact]
    public void rvUIFollowObject_PlacesTheLabelOverItsTargetOnceOrEveryFrame()
    {
        rvUIFollowObject label = null, moving = null;
        Transform target = null;
        RectTransform canvas = null;
        Host.LoadScene(() =>
        {
            var camera = Add<Camera>("Main Camera");
            camera.tag = "MainCamera";
            canvas = Obj("Canvas").AddComponent<RectTransform>();
            canvas.gameObject.AddComponent<Canvas>();
            // With the canvas at (960, 540), Expected turns the target's screen point into a
            // canvas-relative position plus the (0, 20) offset.
            canvas.position = new Vector3(960, 540, 0);
            target = Obj("Target", null, new Vector3(1, 0, 10)).transform;
            label = Add<rvUIFollowObject>("Label", canvas.gameObject);
            moving = Add<rvUIFollowObject>("Moving", canvas.gameObject);
            foreach (var l in new[] { label, moving })
            {
                (l.target, l.canvas, l.offset) = (target, canvas.GetComponent<Canvas>(), new Vector2(0, 20));
            }
            moving.dynamic = true;
        });
        Vector2 Expected() => (Vector2)Camera.main.WorldToScreenPoint(target.position) - new Vector2(960, 540) + new Vector2(0, 20);
        Host.Step();
        var first = Expected();
        // The target at (1, 0, 10) lies right of the view's centre and level with it, so x is
        // positive and y is just the offset.
        Assert.True(first.x > 0 && first.y == 20);
        Assert.Equal(first, label.GetComponent<RectTransform>().anchoredPosition);

        target.position = new Vector3(-1, 1, 10);
        Host.Step();
        // The non-dynamic label keeps its first placement after the target moves, while the
        // dynamic one is placed again.
        Assert.Equal(first, label.GetComponent<RectTransform>().anchoredPosition);
        Assert.Equal(Expected(), moving.GetComponent<RectTransform>().anchoredPosition);
    }
}
