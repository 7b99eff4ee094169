/*
 * Windows Forms helpers that measure a grid's content height, turn on double buffering, run
 * actions on a control's UI thread, bring a form to the front, and pause and resume a control's
 * painting through WM_SETREDRAW. SuspendDrawing and ResumeDrawing are meant to be called as a pair
 * around bulk changes.
 */
using log4net;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Commons
{
	public static class FormUtils
	{
		private readonly static IntPtr HWND_TOPMOST = new IntPtr(-1);
		private readonly static IntPtr HWND_NOTOPMOST = new IntPtr(-2);
		private const UInt32 SWP_NOSIZE = 0x0001;
		private const UInt32 SWP_NOMOVE = 0x0002;
		private const UInt32 SWP_SHOWWINDOW = 0x0040;
		private const int WM_SETREDRAW = 11;

		[DllImport("user32.dll")]
		static extern bool SetWindowPos(
			 IntPtr hWnd,
			 IntPtr hWndInsertAfter,
			 int X, int Y, int cx, int cy,
			 uint uFlags);

		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessageA", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);

		public static void Lock(Control c, bool value)
		{
		}

		public static int GetDataGridViewHeight(DataGridView dataGridView)
		{
			// Adds the header height, when headers show, to the heights of visible rows bound to
			// an item, which leaves out the empty new-row line; e.g. a 25-pixel header and three
			// 22-pixel rows give 91.
			var result = (dataGridView.ColumnHeadersVisible ? dataGridView.ColumnHeadersHeight : 0) + dataGridView.Rows.OfType<DataGridViewRow>().Where(r => r.Visible && r.DataBoundItem != null).Sum(r => r.Height);
			return result;
		}


		public static void SetDoubleBuffered(Control c)
		{
			//not available on some remote sessions
			if (SystemInformation.TerminalServerSession)
				return;

			// DoubleBuffered is protected on Control, so it is set through reflection.
			PropertyInfo aProp = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance);
			aProp.SetValue(c, true, null);
		}


		/// <summary>
		/// Invoke blocks until the action has run on the UI thread. Every failure is logged and
		/// never passed to the caller, including a missing handle or a named thread other than
		/// MainGUI that needs no invoke. An error inside the action is logged once inside and again
		/// here.
		/// </summary>
		public static void InvokeIfRequired<T>(this T c, Action<T> action) where T : System.Windows.Forms.Control
		{
			try
			{
				if (!c.IsHandleCreated)
					throw new Exception("No handle created yet!");

				if (c.InvokeRequired)
				{
					Application.DoEvents();
					c.Invoke(new Action(() =>
					{
						try
						{
							action(c);
						}
						catch (Exception e)
						{
							LogManager.GetLogger(typeof(FormUtils)).Error("InvokeIfRequired failed", e);
							throw;
						}
					}));

				}
				else
				{
					if (!String.IsNullOrEmpty(Thread.CurrentThread.Name) && Thread.CurrentThread.Name != "MainGUI")
						throw new Exception("Not a GUI thread !");
					action(c);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(typeof(FormUtils)).Error("InvokeIfRequired failed", ex);
			}
		}

		public static void PlaceOnTop(this Form form)
		{
			// Turning TopMost on and straight off brings the form to the front without leaving it
			// above other windows.
			if (!form.TopMost)
			{
				form.TopMost = true;
				form.TopMost = false;
			}
		}

		public static void SuspendDrawing(this Control target)
		{
			try
			{
				// A WM_SETREDRAW of 0 stops the control from painting until ResumeDrawing sends 1;
				// errors are ignored.
				SendMessage(target.Handle, WM_SETREDRAW, 0, 0);
			}
			catch (Exception)
			{
			}
		}

		public static void ResumeDrawing(this Control target)
		{
			ResumeDrawing(target, true);
		}

		public static void ResumeDrawing(this Control target, bool redraw)
		{
			try
			{
				SendMessage(target.Handle, WM_SETREDRAW, 1, 0);
			
				if (redraw)
				{
					// Refresh repaints at once, since changes made while drawing was off were
					// never painted.
					target.Refresh();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
