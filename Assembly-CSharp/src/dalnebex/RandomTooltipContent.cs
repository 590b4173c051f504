/*
 * Picks one random TooltipContent in Awake, writes its lines to the RuntimeTooltip on the same
 * object, and appends a timestamp up to daysSpan days in the past. BoxColorizer reads current for
 * its colour. current stays null when RuntimeTooltip is missing or the list is empty.
 */
using System;
using UnityEngine;

namespace dalnebex
{
    [Serializable]
    public class TooltipContent
    {
        public string id;
        public string[] lines;    
        public Color color;
    }
    
    public class RandomTooltipContent : MonoBehaviour
    {
        public TooltipContent[] tooltipContents;
        public TooltipContent current;
        public float daysSpan;
        public void Awake()
        {
            RuntimeTooltip runtimeTooltip = GetComponent<RuntimeTooltip>();
            if (runtimeTooltip == null)
            {
                Debug.LogError("RuntimeTooltip component not found on the GameObject.");
                return;
            }
            current = GetRandomTooltipContent();
            if (current == null)
                return;
            runtimeTooltip.SetContent(current.lines); 
            runtimeTooltip.AddLine(GetDateTimeString()); 
        }

        string GetDateTimeString()
        {
            // return now minus random days between 0 and daysSpan
            DateTime now = DateTime.Now;
            // The float overload gives fractional days, so with daysSpan 30 a value like 12.4
            // shifts the hours and minutes too.
            float daysAgo = UnityEngine.Random.Range(0, daysSpan);
            return now.AddDays(-daysAgo).ToString("yyyy-MM-dd HH:mm:ss");
        }

        public TooltipContent GetRandomTooltipContent()
        {
            
            if (tooltipContents == null || tooltipContents.Length == 0)
            {
                Debug.LogWarning("No tooltip contents available.");
                return null;
            }
            // The upper bound is excluded, so every entry from 0 to Length - 1 can be chosen.
            int randomIndex = UnityEngine.Random.Range(0, tooltipContents.Length);
            return tooltipContents[randomIndex];
        }

    }
}
