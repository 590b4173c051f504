/*
 * One legend row, made of a symbol image and a label. SetColor allows a missing symbol, while
 * SetContent requires both the label and the symbol.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace dalnebex
{
    public class LegendItem : MonoBehaviour
    {
        public Image symbol;
        public TextMeshProUGUI label;
        public Color color;

        public void SetColor(Color newColor)
        {
            color = newColor;
            if (symbol != null)
            {
                symbol.color = color;
            }
        }

        public void SetContent(string id, Color color)
        {
            this.color = color;
            label.text = id;
            symbol.color = color;
        }
    }
}
