using System.Collections.Generic;
using TMPro;

namespace dalnebex
{
    /// <summary>
    /// A tooltip whose lines are set while playing; they show in its text, one a line.
    /// </summary>
    public class RuntimeTooltip : dalnebexBehavior
    {
        public TextMeshProUGUI text;
        [ReadOnly]
        public List<string> lines = new List<string>();

        public void SetContent(string[] content)
        {
            lines = new List<string>(content);
            Show();
        }

        public void AddLine(string line)
        {
            lines.Add(line);
            Show();
        }

        void Show()
        {
            if (text != null)
                text.text = string.Join("\n", lines);
        }
    }
}
