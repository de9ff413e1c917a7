using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Quest.Toad.ActionManagement;
using Quest.Toad.Host;
using Quest.Toad.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quest.Toad.Tests
{
	// Starts the host example once on a UI thread of its own; each test runs its steps there.
	internal static class Ui
	{
		/// <summary>
		/// Starts the host once per test run; tests share its main form and can't run in parallel.
		/// </summary>
		static Ui()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread thread = new Thread(() =>
			{
				Program.Start();
				Global.MainForm.Show();
				ready.Set();
				Application.Run(Global.MainForm);
			});
			// WinForms needs an STA thread; a background thread lets the test process exit.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start();
			// Invoke needs a shown form with a handle, so setup waits for it.
			ready.WaitOne();
		}

		public static void Run(Action steps)
		{
			Exception error = null;
			Global.MainForm.Invoke((Action)(() =>
			{
				try
				{
					steps();
				}
				catch (Exception exc)
				{
					error = exc;
				}
			}));
			if (error != null)
			{
				// Rethrows on the test thread, keeping the original stack trace.
				ExceptionDispatchInfo.Capture(error).Throw();
			}
		}

		public static void Click(string action) => ActionsRenderer.Entries.Last(entry => entry.Action.Name == action).Item.PerformClick();

		// Answers the next modal dialog as a user would: steps on it first, then the given result.
		public static IDisposable Answer(DialogResult result, Action<Form> steps = null)
		{
			// Polls every 50 ms, since the click blocks in the dialog's own message loop while
			// ticks still run; it answers once, then stops.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (sender, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
				if (dialog != null && timer.Enabled)
				{
					timer.Stop();
					steps?.Invoke(dialog);
					dialog.DialogResult = result;
				}
			};
			timer.Start();
			return timer;
		}
	}
}
