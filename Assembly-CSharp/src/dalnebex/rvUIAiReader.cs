/*
 * Reveals content as a coroutine, showing a growing prefix of it, and hides the icon once the
 * whole text is shown. shown adds CharactersPerSecond × deltaTime each frame and is truncated. At
 * 100 per second and 0.02 s frames, two characters appear per frame, so a 10-character text is
 * complete after five frames.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// The AI answer panel: Read types content into the text at CharactersPerSecond while the
    /// icon plays.
    /// </summary>
    public class rvUIAiReader : dalnebexBehavior
    {
        public string content;
        public TextMeshProUGUI text;
        public GameObject icon;
        public float CharactersPerSecond = 100f;

        public void ClearText()
        {
            text.text = "";
        }

        public void PlayIcon()
        {
            if (icon != null)
                icon.SetActive(true);
        }

        public IEnumerator Read()
        {
            float shown = 0;
            while (shown < content.Length)
            {
                shown += CharactersPerSecond * Time.deltaTime;
                text.text = content.Substring(0, Mathf.Min(content.Length, (int)shown));
                yield return null;
            }
            if (icon != null)
                icon.SetActive(false);
        }
    }
}
