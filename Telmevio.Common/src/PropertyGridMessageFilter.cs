using System.Windows.Forms;

namespace Telmevio.Common
{
	/// <summary>	Filter that handles MouseUp events. Adds the MouseButton state to the default functionality 		of System.Windows.Forms.IMessageFilter	</summary>
	public class PropertyGridMessageFilter : IMessageFilter
	{
		public Control Control;
		public MouseEventHandler MouseUp;

		public PropertyGridMessageFilter(Control c, MouseEventHandler meh)
		{
			Control = c;
			MouseUp = meh;
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (Control.IsDisposed == false && m.HWnd == Control.Handle && MouseUp != null)
			{
				MouseButtons button = MouseButtons.None;
				switch (m.Msg)
				{
					case 0x0202: // WM_LBUTTONUP
						button = MouseButtons.Left;
						break;

					case 0x0205: // WM_RBUTTONUP
						button = MouseButtons.Right;
						break;
				}

				if (button != MouseButtons.None)
				{
					MouseEventArgs e = new MouseEventArgs(button,
										1, // clicks
										(short)(m.LParam.ToInt64() & 0xFFFF),
										(short)((m.LParam.ToInt64() >> 16) & 0xFFFF),
										0); // delta
					MouseUp(Control, e);
				}
			}

			return false;
		}
	}
}
