// Stand-in for the FastColoredTextBox code editor control, which is not served. It is a plain
// multi-line text box with the members that the text editor dialog's designer sets; the syntax
// highlighting is not rebuilt, so Language and the colours are kept and not drawn.
using System.Drawing;
using System.Windows.Forms;

namespace FastColoredTextBoxNS
{
    /// <summary>The languages whose syntax the box would highlight.</summary>
    public enum Language
    {
        Custom,
        HTML
    }

    public class FastColoredTextBox : TextBox
    {
        public FastColoredTextBox()
        {
            Multiline = true;
            AcceptsTab = true;
            ScrollBars = ScrollBars.Both;
            WordWrap = false;
        }

        public Language Language { get; set; }

        public Size AutoScrollMinSize { get; set; }

        public Brush BackBrush { get; set; }

        public Color DisabledColor { get; set; }

        public Padding Paddings { get; set; }

        public Color SelectionColor { get; set; }
    }
}
