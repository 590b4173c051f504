/*
 * Builds an HMI scene in code, and Run steps it while printing each change it sees. Build creates
 * a camera with mouse navigation and an HMIErrorManager wired to an error window, an AI reader
 * panel, a selection highlight and colours. It also adds three parts, each carrying one HMIError
 * of a different type, and an AutoErrorTrigger given the manager and a timing range. All of the UI
 * starts inactive. Run behaves like a user: it inspects the first error, asks the AI, then
 * resolves errors.
 */
using System;
using System.Globalization;
using dalnebex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Scene.SceneKit;

namespace Scene
{
    /// <summary>
    /// The HMI: machine parts with errors of each type, the error manager with its UI, the camera
    /// with its navigation, and AutoErrorTrigger raising errors.
    /// </summary>
    public class HMIScene
    {
        public HMIErrorManager Manager;
        public AutoErrorTrigger Auto;
        public Camera Camera;
        public Material Highlight;

        public static HMIScene Build(Action<HMIScene> configure = null)
        {
            var scene = new HMIScene();
            // Everything is created inside the LoadScene callback, and configure runs last in it,
            // so callers can change fields before the scene wakes.
            Host.LoadScene(() =>
            {
                scene.Camera = Add<Camera>("Main Camera", null, new Vector3(0, 5, -10));
                scene.Camera.tag = "MainCamera";
                var navigation = scene.Camera.gameObject.AddComponent<SceneMouseNavigation>();
                Obj("EventSystem").AddComponent<EventSystem>();
                // The materials are named so that Run's printout can tell Highlight from Steel on
                // a part's renderer.
                scene.Highlight = new Material(Shader.Find("Highlight")) { name = "Highlight" };
                var steel = new Material(Shader.Find("Standard")) { name = "Steel" };

                var manager = scene.Manager = Add<HMIErrorManager>("HMIErrorManager");
                manager.uiRoot = Obj("UI");
                manager.errorWindow = Obj("ErrorWindow", manager.uiRoot);
                manager.errorCodeText = Add<TextMeshProUGUI>("Code", manager.errorWindow);
                manager.objectText = Add<TextMeshProUGUI>("Object", manager.errorWindow);
                manager.titleText = Add<TextMeshProUGUI>("Title", manager.errorWindow);
                manager.errorIcon = Add<Image>("Icon", manager.errorWindow);
                manager.inspectButton = Add<Button>("Inspect", manager.errorWindow);
                manager.askAIButton = Add<Button>("AskAI", manager.errorWindow);
                manager.resolveButton = Add<Button>("Resolve", manager.errorWindow);
                manager.notificationIcon = Add<Image>("Notification");
                manager.notificationIcon.gameObject.SetActive(false);
                manager.coloredElements = new[] { manager.notificationIcon, Add<Image>("Frame", manager.errorWindow) };
                var reader = manager.aiReader = Add<rvUIAiReader>("AIReader", manager.uiRoot);
                reader.text = Add<TextMeshProUGUI>("Text", reader.gameObject);
                reader.icon = Obj("Icon", reader.gameObject);
                var slide = reader.gameObject.AddComponent<RectTransformLerp>();
                slide.PositionIn = new Vector2(0, 0);
                slide.PositionOut = new Vector2(400, 0);
                reader.gameObject.SetActive(false);
                manager.errorWindow.SetActive(false);
                manager.uiRoot.SetActive(false);
                var highlight = Add<HighlightSelectionManager>("Selection");
                highlight.HighlightMaterial = scene.Highlight;
                manager.highlights = new AbstractSelectionManager[] { highlight };
                manager.blinkMaterial = new Material(Shader.Find("Blink"));
                manager.sceneMouseNavigation = navigation;
                manager.infoColor = Color.blue;
                manager.warningColor = Color.yellow;
                manager.errorColor = Color.red;
                manager.lerp = 0.05f;

                // Each part gets one error, named by its code, with a camera target 1 up and 3
                // back. For example, Crane gets the summary "The crane reports W-202. Check it and
                // resolve."
                void Part(string name, Vector3 position, HMIError.ErrorType type, bool popup, string code)
                {
                    var part = Add<HMIObject>(name, null, position);
                    Add<MeshRenderer>("Body", part.gameObject).sharedMaterial = steel;
                    var error = Add<HMIError>(code, part.gameObject);
                    error.errorCode = code;
                    error.errorType = type;
                    error.IsPopup = popup;
                    error.errorDescription = name + ": " + type;
                    error.errorSummary = "The " + name.ToLowerInvariant() + " reports " + code + ". Check it and resolve.";
                    error.cameraTarget = Add<CameraTarget>("View", part.gameObject, new Vector3(0, 1, -3));
                    error.cameraTarget.camera = scene.Camera;
                }
                // There is one error of each type; the warning is the only one not set as a popup.
                Part("Conveyor", new Vector3(-4, 0, 0), HMIError.ErrorType.Error, true, "E-101");
                Part("Crane", new Vector3(0, 0, 4), HMIError.ErrorType.Warning, false, "W-202");
                Part("Lift", new Vector3(4, 0, 0), HMIError.ErrorType.Info, true, "I-303");

                scene.Auto = Add<AutoErrorTrigger>("AutoErrorTrigger");
                scene.Auto.manager = manager;
                scene.Auto.timing = new Vector2(0.5f, 1.5f);
                configure?.Invoke(scene);
            });
            return scene;
        }

        public static void Run(float seconds)
        {
            // A fixed seed keeps Unity's random sequence the same from run to run.
            UnityEngine.Random.InitState(7);
            var scene = Build();
            var m = scene.Manager;
            HMIError shown = null;
            bool window = false, inspected = false, asked = false, resolvedOnce = false;
            float openedAt = 0;
            // The time stamp is padded to six characters, so 1.50 prints as "  1.50s ".
            string t() => Time.time.ToString("F2", CultureInfo.InvariantCulture).PadLeft(6) + "s ";
            // This loop runs seconds / fixedDeltaTime times; 20 seconds at a 0.02 s step gives
            // 1000 iterations.
            for (int i = 0; i < seconds / Time.fixedDeltaTime; i++)
            {
                Host.Step();
                if (m.currentError != shown)
                {
                    shown = m.currentError;
                    Console.WriteLine(t() + (shown == null ? "error cleared"
                        : $"{m.titleText.text} raised: {m.errorCodeText.text} {m.objectText.text}, popup {shown.IsPopup}, icon {m.errorIcon.color}"));
                }
                // openedAt is reset on every open and every close, so the waits below count from
                // the latest window change.
                if (m.errorWindow.activeSelf != window)
                {
                    window = m.errorWindow.activeSelf;
                    openedAt = Time.time;
                    var body = shown?.renderers[0];
                    Console.WriteLine(t() + $"window {(window ? "open" : "closed")}" + (body != null ? $", {body.name} shows {body.sharedMaterial.name}" : ""));
                }
                if (!window)
                    continue;
                // Once, half a second after a window opens, Inspect is pressed and the camera is
                // printed. A click outside the UI follows, and its effect on the camera is printed
                // too.
                if (!inspected && Time.time > openedAt + 0.5f)
                {
                    inspected = true;
                    m.inspectButton.onClick.Invoke();
                    Host.RunFor(1);
                    Console.WriteLine(t() + $"Inspect: camera follows to {scene.Camera.transform.position}, target {shown.cameraTarget.transform.position}");
                    Host.Click(overUI: false);
                    Host.RunFor(1.5f);
                    Console.WriteLine(t() + $"click in the scene: camera flew to {scene.Camera.transform.position}");
                }
                else if (inspected && !asked)
                {
                    asked = true;
                    m.askAIButton.onClick.Invoke();
                    Host.RunFor(2);
                    Console.WriteLine(t() + $"Ask AI: \"{m.aiReader.text.text}\"");
                }
                else if (Time.time > openedAt + 1f)
                {
                    m.resolveButton.onClick.Invoke();
                    if (!resolvedOnce)
                    {
                        resolvedOnce = true;
                        Host.RunFor(1);
                        Console.WriteLine(t() + $"Resolve: window {m.errorWindow.activeSelf}, UI {m.uiRoot.activeSelf}, error active {m.IsErrorActive}, {shown.renderers[0].name} shows {shown.renderers[0].sharedMaterial.name}");
                    }
                }
            }
        }
    }
}
