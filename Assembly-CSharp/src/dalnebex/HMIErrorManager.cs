/*
 * Keeps the one current error and drives its UI. Trigger stores the error, fills the window texts,
 * colours the icon, coloured elements and blink material by severity, rewires the three buttons,
 * and opens the window for popup errors. LateUpdate re-applies or removes highlights every frame,
 * depending on resolved. Inspect switches the camera into follow mode, which ends on a click
 * outside the UI or on restore and then flies back through StartFlight. RestoreRoutine hides the
 * UI and marks the error resolved. It waits for the AI panel to slide out before clearing the
 * current error and IsErrorActive.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using dalnebex;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace dalnebex
{
    public class HMIErrorManager : MonoBehaviour
    {
        [Foldout("References")]
        public GameObject uiRoot;
        [Foldout("References")]
        public GameObject errorWindow;
        [Foldout("References")]
        public TextMeshProUGUI errorCodeText;
        [Foldout("References")]
        public TextMeshProUGUI objectText;
        [Foldout("References")]
        public TextMeshProUGUI titleText;
        [Foldout("References")]
        public Image errorIcon;
        [Foldout("References")]
        public Button inspectButton;
        [Foldout("References")]
        public Button askAIButton;
        [Foldout("References")]
        public Button resolveButton;
        [Foldout("References")]
        public rvUIAiReader aiReader;
        [Foldout("References")]
        public AbstractSelectionManager[] highlights;
        [Foldout("References")]
        public Image[] coloredElements;
        [Foldout("References")]
        public Image notificationIcon;
        [Foldout("References")]
        public Material blinkMaterial;
        [Foldout("References")]
        public SceneMouseNavigation sceneMouseNavigation;

        [Foldout("Settings")]
        public Color infoColor;
        [Foldout("Settings")]
        public Color warningColor;
        [Foldout("Settings")]
        public Color errorColor;
        [Foldout("Settings")]
        public float lerp = 0.01f;

        /// <summary>
        /// Null before the first trigger and after a completed restore; AutoErrorTrigger reads it
        /// to decide when to fire again.
        /// </summary>
        public HMIError currentError;

        /// <summary>
        /// True from an Inspect click until a scene click or a restore; while true, FixedUpdate
        /// moves the camera and mouse navigation stays off.
        /// </summary>
        private bool isFollowingTarget = false;
        /// <summary>
        /// Set only when the window pops up and cleared only at the end of RestoreRoutine, so a
        /// non-popup error never sets it.
        /// </summary>
        public bool IsErrorActive = false;

        void LateUpdate()
        {
            // Runs after every Update, so a resolve made this frame removes the highlights in the
            // same frame.
            CheckHighlighting();
        }

        void Update()
        {
            if (isFollowingTarget)
            {
                // Clicks on UI elements do not end follow mode, so the window's buttons stay
                // usable while following.
                bool hittingUI = EventSystem.current.IsPointerOverGameObject();
                if (Input.GetMouseButtonDown(0) && !hittingUI)
                {
                    isFollowingTarget = false;
                    sceneMouseNavigation.enabled = true;
                    // Flies the camera to the target pose through navigation now that Follow no
                    // longer drives it.
                    currentError.cameraTarget.StartFlight();


                }
            }
        }

        void FixedUpdate()
        {

            if (isFollowingTarget)
            {
                // Applied once per physics step, so the approach speed depends on the fixed
                // timestep as well as on lerp.
                currentError.cameraTarget.Follow(lerp);
            }
        }

        public void Trigger(HMIError error)
        {
            // Replaces any earlier error without resolving it; its highlights are removed here,
            // as CheckHighlighting only handles the current error.
            if (currentError != null && currentError != error)
                RemoveHighlighting(currentError);
            currentError = error;
            currentError.resolved = false;
            SetErrorType(error.errorType);
            errorCodeText.text = BuildErrorText(error);
            objectText.text = error.errorDescription;

            inspectButton.onClick.RemoveAllListeners();
            // Mouse navigation is turned off so it does not move the camera against Follow.
            inspectButton.onClick.AddListener(() =>
            {
                // what to do on inspect
                sceneMouseNavigation.enabled = false;
                isFollowingTarget = true;

            });

            askAIButton.onClick.RemoveAllListeners();
            // The lambda captures this error, so Ask AI reads the summary of the error that set up
            // the button.
            askAIButton.onClick.AddListener(() => StartCoroutine(AskAIRoutine(error)));

            resolveButton.onClick.RemoveAllListeners();
            // what to do on clear anomaly
            resolveButton.onClick.AddListener(() => StartCoroutine(RestoreRoutine()));

            ShowNotificationIcon(error);
            SetBlinkColor(error.errorType);

            // Non-popup errors only show the notification icon and blink colour; PopUpWindow is
            // public and can open the window later.
            if (error.IsPopup == true)
                PopUpWindow();

        }

        void ShowNotificationIcon(HMIError error)
        {
            notificationIcon.gameObject.SetActive(true);
            ColorizeElements(error.errorType);
        }

        public void HideNotificationIcon()
        {
            notificationIcon.gameObject.SetActive(false);
            // Hiding the icon also resets the coloured elements to the info colour.
            ColorizeElements(HMIError.ErrorType.Info);
        }

        public void PopUpWindow()
        {
            // Does nothing when there is no error or it is already resolved, so a stale call
            // cannot reopen the window.
            if (currentError != null && currentError.resolved == false)
            {
                errorWindow.SetActive(true);
                uiRoot.SetActive(true);
                AddHighlighting(currentError);
                IsErrorActive = true;
            }
        }

        void SetErrorType(HMIError.ErrorType type)
        {
            // A value outside the three cases leaves the icon and title as they were.
            switch (type)
            {
                case HMIError.ErrorType.Error:
                    errorIcon.color = errorColor;
                    titleText.text = "Error";
                    break;
                case HMIError.ErrorType.Warning:
                    errorIcon.color = warningColor;
                    titleText.text = "Warning";
                    break;
                case HMIError.ErrorType.Info:
                    errorIcon.color = infoColor;
                    titleText.text = "Info";
                    break;
            }
        }

        void ColorizeElements(HMIError.ErrorType type)
        {
            // White is kept only for a value outside the three enum cases.
            Color color = Color.white;
            switch (type)
            {
                case HMIError.ErrorType.Error:
                    color = errorColor;
                    break;
                case HMIError.ErrorType.Warning:
                    color = warningColor;
                    break;
                case HMIError.ErrorType.Info:
                    color = infoColor;
                    break;
            }
            foreach (var element in coloredElements)
            {
                element.color = color;
            }
        }

        void SetBlinkColor(HMIError.ErrorType type)
        {
            Color blinkColor = Color.white;
            switch (type)
            {
                case HMIError.ErrorType.Error:
                    blinkColor = errorColor;
                    break;
                case HMIError.ErrorType.Warning:
                    blinkColor = warningColor;
                    break;
                case HMIError.ErrorType.Info:
                    blinkColor = infoColor;
                    break;
            }
            // Sets the colour on the material itself, so every renderer using blinkMaterial blinks
            // in this colour.
            blinkMaterial.SetColor("_BlinkColor", blinkColor);
        }

        string BuildErrorText(HMIError error)
        {
            // Gives the error code, two spaces, then the local time in brackets in 24-hour format.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return error.errorCode + "  [" + timestamp + "]";
        }

        void CheckHighlighting()
        {
            if (currentError == null)
                return;

            // A resolved error has its highlights removed each frame and is not re-selected.
            if (currentError.resolved == true)
            {
                RemoveHighlighting(currentError);
                return;
            }

            AddHighlighting(currentError);
        }

        void AddHighlighting(HMIError error)
        {
            // Selects every renderer of the error in every highlight manager.
            foreach (var renderer in error.renderers)
            {
                foreach (var hl in highlights)
                    hl.Select(renderer);
            }
        }

        void RemoveHighlighting(HMIError error)
        {
            foreach (var renderer in error.renderers)
            {
                foreach (var hl in highlights)
                    hl.Deselect(renderer);
            }

        }

        public void Restore()
        {
            StartCoroutine(RestoreRoutine());
        }

        public IEnumerator RestoreRoutine()
        {
            // Kept so the end of the routine can tell whether another error was triggered during
            // the wait.
            HMIError restored = currentError;
            // if we are in inspection mode, reset back to watching in perspective
            if (isFollowingTarget == true)
            {
                isFollowingTarget = false;
                sceneMouseNavigation.enabled = true;
                // Assumes currentError is set, since follow mode can only start from the Inspect
                // button that Trigger wires.
                currentError.cameraTarget.StartFlight();
            }

            // hide ui stuff
            errorWindow.SetActive(false);
            HideNotificationIcon();

            if (currentError != null)
                currentError.resolved = true;

            if (currentError != null)
                RemoveHighlighting(currentError);

            // Waits for the AI panel's slide-out animation, even if Ask AI was never pressed.
            yield return aiReader.transform.GetComponent<RectTransformLerp>().LerpOutRoutine();
            aiReader.gameObject.SetActive(false);
            // Cleared last, after the wait, so IsReadyForNext keeps returning false until the UI
            // is gone. An error triggered during the wait stays.
            if (currentError == restored)
            {
                uiRoot.SetActive(false);
                currentError = null;
                IsErrorActive = false;
            }
        }

        /// <summary>
        /// Flies the camera to the error's target, then waits until navigation stops interpolating.
        /// </summary>
        IEnumerator InspectRoutine(HMIError error)
        {
            error.cameraTarget.StartFlight();
            yield return error.cameraTarget.WaitUntilDone();
            yield return null;
        }

        /// <summary>
        /// Loads the error summary into the reader, shows and slides the panel in, and only then
        /// starts reading it out.
        /// </summary>
        IEnumerator AskAIRoutine(HMIError error)
        {
            aiReader.ClearText();
            aiReader.content = error.errorSummary;
            aiReader.gameObject.SetActive(true);
            aiReader.PlayIcon();
            yield return aiReader.transform.GetComponent<RectTransformLerp>().LerpInRoutine();
            yield return aiReader.Read();
        }
    }
}
