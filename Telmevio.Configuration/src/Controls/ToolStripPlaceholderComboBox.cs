using System.Windows.Forms;

namespace Telmevio.Controls
{
    /// <summary>
    /// Hosts a ComboBoxTree in a tool strip.
    /// </summary>
    public class ToolStripPlaceholderComboBox : ToolStripControlHost
    {
        public ToolStripPlaceholderComboBox()
            : base(new ComboBoxTree())
        {
        }

        public ComboBoxTree ComboBoxTree => (ComboBoxTree)Control;
    }
}
