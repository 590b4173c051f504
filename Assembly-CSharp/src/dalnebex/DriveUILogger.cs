/*
 * Shows one drive's details on a UI panel. Start writes the values that do not change: the
 * GameObject's name, id, type and starting temperature. It also wires the documentation button to
 * open the PDF viewer at documentationLink. Update refreshes speed and position from the Drive
 * every frame and redraws the temperature with a small oscillation added. Every text reference may
 * be left empty, but the button and drive must be set.
 */
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace dalnebex
{
    public class DriveUILogger : MonoBehaviour
    {
        public Drive drive;
        public string id;
        public string type;
        public float temperature;
        public string documentationLink;

        [Foldout("References")]
        public TextMeshProUGUI nameText;
        [Foldout("References")]
        public TextMeshProUGUI idText;
        [Foldout("References")]
        public TextMeshProUGUI typeText;
        [Foldout("References")]
        public TextMeshProUGUI velocityText;
        [Foldout("References")]
        public TextMeshProUGUI temperatureText;
        [Foldout("References")]
        public TextMeshProUGUI positionText;
        [Foldout("References")]
        public Button documentationButton;


        void Start()
        {
            if (nameText != null)
            {
                // name is the GameObject's own name, not a field of this class.
                nameText.text = name;
            }
            if (idText != null)
            {
                idText.text = id;
            }
            if (typeText != null)
            {
                typeText.text = type;
            }
            if (temperatureText != null)
            {
                temperatureText.text = temperature.ToString("F2");
            }

            // Clears earlier handlers so a second Start-like call cannot stack duplicate
            // listeners.
            documentationButton.onClick.RemoveAllListeners();
            documentationButton.onClick.AddListener(() =>
            {
                // Including inactive objects finds a viewer whose object is switched off; Show
                // then activates its canvas.
                PDFViewer viewer = FindFirstObjectByType<PDFViewer>(FindObjectsInactive.Include);
                viewer.Show(documentationLink);
            });
        }

        void Update()
        {
            if (velocityText != null)
            {
                // F0 rounds to a whole number, so 12.6 shows as 13.
                velocityText.text = drive.CurrentSpeed.ToString("F0");
            }

            if (positionText != null)
            {
                positionText.text = drive.CurrentPosition.ToString("F0");
            }

            if (temperatureText != null)
            {
                // The offset swings between -0.283847 and +0.283847 over about 6.28 seconds; a
                // base of 40 shows between 39.72 and 40.28.
                temperatureText.text = (temperature + Mathf.Sin(Time.time)*0.283847f).ToString("F2");
            }
        }
    }
}
