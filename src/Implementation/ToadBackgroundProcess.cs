/*
 * Exposes a background process to plugins through IBackgroundProcess. The work is delegated to a
 * BackgroundProcess that runs one SimpleBackgroundTask. Description, cancel permission, step
 * counts and the processing flag read and write that task directly. A cancel request on the task
 * is re-raised as this object's Cancelled event.
 */
using System;

namespace Quest.Toad.Implementation
{
	public class ToadBackgroundProcess : Quest.Toad.Interface.IBackgroundProcess, IDisposable
	{
		private Quest.Toad.Processing.BackgroundProcess process;
		private Quest.Toad.Processing.SimpleBackgroundTask backgroundTask;
		private object tag = null;

		public ToadBackgroundProcess()
		{
			// The task is assigned inside the constructor argument, so the field and the process
			// refer to the same task instance.
			process = new Quest.Toad.Processing.BackgroundProcess(backgroundTask = new Quest.Toad.Processing.SimpleBackgroundTask("", -1));
			// Re-raises the cancel request with this wrapper as sender and null event args.
			// Nothing happens when no one has subscribed.
			backgroundTask.CancelInvoked += delegate(object sender, EventArgs args)
			{
				if (this.Cancelled != null)
				{
					this.Cancelled(this, null);
				}
			};
		}

		/// <summary>
		/// Disposes the process only; the task is not disposed separately here.
		/// </summary>
		public void Dispose()
		{
			process.Dispose();
		}

		#region IBackgroundProcess Members

		public string Description
		{
			get
			{
				return backgroundTask.Description;
			}
			set
			{
				backgroundTask.Description = value;
			}
		}

		public bool CanCancel
		{
			get
			{
				return backgroundTask.CanCancel;
			}
			set
			{
				backgroundTask.CanCancel = value;
			}
		}

		public int TotalSteps
		{
			get
			{
				return backgroundTask.TotalSteps;
			}
			set
			{
				backgroundTask.TotalSteps = value;
			}
		}

		public bool Processing
		{
			get
			{
				return backgroundTask.Processing;
			}
			set
			{
				backgroundTask.Processing = value;
			}
		}

		public int FinishedSteps
		{
			get
			{
				return backgroundTask.FinishedSteps;
			}
			set
			{
				backgroundTask.FinishedSteps = value;
			}
		}

		public event EventHandler Cancelled;

		/// <summary>
		/// Tag is stored on this wrapper, not on the task.
		/// </summary>
		public object Tag
		{
			get
			{
				return this.tag;
			}
			set
			{
				this.tag = value;
			}
		}
		#endregion
	}
}
