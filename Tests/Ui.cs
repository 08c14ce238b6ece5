using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Runs the WinForms message loop in tests, as the program's own loop would.</summary>
	static class Ui
	{
		public static readonly string Stubs = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs") + "/";

		public static void Pump(Func<bool> done, int ms = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Hands a window message to a control as the message loop does: PreProcessMessage first,
		/// then WndProc when the control takes it (a key it claims, a character, the mouse).
		/// </summary>
		public static void Send(Control c, int msg, int wparam, int lparam = 0)
		{
			Message m = Message.Create(c.Handle, msg, (IntPtr)wparam, (IntPtr)lparam);
			if (!c.PreProcessMessage(ref m))
				typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { m });
		}

		public static T Find<T>(Control c, string name) where T : Control
		{
			return (T)c.Controls.Find(name, true)[0];
		}

		public static Bitmap Snap(Control c)
		{
			Bitmap bmp = new Bitmap(c.Width, c.Height);
			c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
			return bmp;
		}
	}
}
