/*
 * Shows a progress window for a web merge run by WebMergeManager, starting either the manager's
 * own merge on a new thread or a caller-supplied action on the thread pool once the form loads.
 * The manager's progress, status and completion events arrive on that background thread and are
 * marshalled onto the UI thread with Invoke before any control is touched. Subscriptions are made
 * in InitializeDialog and removed when the form is disposed, so the manager stops calling into the
 * dialog once it is gone. The OK button and the title-bar controls are switched on only when the
 * manager reports completion.
 */
using FTM.Shared;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Threading;

namespace FTM.Research.Views
{
    public class WebMergeProgressDialog : Form
    {

		#region Constructor

		// progress bar appears while the manager's merge is executed
		public WebMergeProgressDialog(WebMergeManager manager)
		{
			// _action stays null here, so OnLoad runs the manager's own merge.
			InitializeDialog(manager);
		}

		// modal progress bar which appears while the given action is executed
		public WebMergeProgressDialog(WebMergeManager manager, Action action)
		{
		    _action = action;
		    // The action replaces the manager's merge, but progress and completion still reach the
		    // dialog only through the manager's events.
		    InitializeDialog(manager);
			// set modal dialog to center of the screen
			StartPosition = FormStartPosition.CenterScreen;
		}
		#endregion

		#region Methods

		private void InitializeDialog(WebMergeManager manager)
		{
			InitializeComponent();
			_manager = manager;

			// attach to merge event to update progress bar
			_manager.ProgressCountChanged += manager_ProgressCountChanged;
			_manager.MergeStatusChanged += manager_MergeStatusChanged;
			_manager.MergeComplete += _manager_MergeComplete;

			// Set the maximum of the progress bar.
			this.progressBar1.Maximum = 100;

			// Unsubscribing on Disposed keeps the manager from invoking into a destroyed form
			// after the dialog closes.
			Disposed += WebMergeProgressDialog_Disposed;
		}

		private void WebMergeProgressDialog_Disposed(object sender, EventArgs e)
		{
			// detach from merge events
			_manager.ProgressCountChanged -= manager_ProgressCountChanged;
			_manager.MergeStatusChanged -= manager_MergeStatusChanged;
			_manager.MergeComplete -= _manager_MergeComplete;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		    // Work starts only here, after the window handle exists, so the first events can
		    // already be marshalled with Invoke.
		    if (_action != null)
		    {
		        Task.Run(_action).ContinueWith(t =>
		        {
		            // a failed action raises no completion event, so enable closing here
		            if (t.Exception != null)
		                _manager_MergeComplete(this, EventArgs.Empty);
		        }, TaskContinuationOptions.OnlyOnFaulted);
		    }
		    else
		    {
		        // run merge process using another thread
                Thread progressThread = new Thread(PerformMerge);
                progressThread.Start();

		    }
		}

		private void _manager_MergeComplete(object sender, EventArgs e)
		{
			// Invoke needs a window handle, so a completion that arrives before the handle exists
			// or after it is gone is dropped.
			if (!IsHandleCreated)
				return;

			Action action = () => { buttonOK.Enabled = true; ControlBox = true; };
			// ControlBox starts false, so the title-bar close box appears only after this runs.
			if (InvokeRequired)
				this.Invoke(action);
			else
				action();
		}

		// update status
		private void manager_MergeStatusChanged(object sender, EventArgs<string> status)
		{
			// Invoke blocks the worker until the label is updated, so status messages are shown in
			// the order they were raised.
			if (InvokeRequired)
				this.Invoke(new Action<string>(UpdateStatus),status.Data);
			else
				UpdateStatus(status.Data);
		}

		private void manager_ProgressCountChanged(object sender, EventArgs<int> e)
		{
			if (InvokeRequired)
				this.Invoke(new Action<int>(SetProgressBar), e.Data);
			else
				SetProgressBar(e.Data);
		}

		// runs the merge; progress and status are reported to this dialog through the manager's events
		public void PerformMerge()
		{
			_manager.PerformMerge();
		}

		// update progress bar
		public void SetProgressBar(int percent)
		{
			// Maximum is 100, so callers must pass a percentage; ProgressBar throws for a value
			// outside its Minimum to Maximum range.
			progressBar1.Value = percent;
		}

		//update status
		public void UpdateStatus(string status)
		{
			labelMergeItem.Text = status;
		}

		#endregion

		#region Events

		private void buttonOK_Click(object sender, EventArgs e)
		{
			// The button is both AcceptButton and CancelButton, and its DialogResult is Cancel, so
			// Enter and Esc also reach it and a modal caller sees Cancel.
			Close();
		}

		#endregion

		#region Private Methods

		private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(WebMergeProgressDialog));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelMergeItem = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // labelMergeItem
            // 
            resources.ApplyResources(this.labelMergeItem, "labelMergeItem");
            this.labelMergeItem.AutoEllipsis = true;
            this.labelMergeItem.MaximumSize = new System.Drawing.Size(340, 0);
            this.labelMergeItem.Name = "labelMergeItem";
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // WebMergeProgressDialog
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonOK;
            this.ControlBox = false;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelMergeItem);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebMergeProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();


        }

		#endregion

		#region Variables

		private WebMergeManager _manager;
		private readonly Action _action;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label labelMergeItem;
		private System.Windows.Forms.Button buttonOK;

		#endregion

		protected override void Dispose(bool disposing)
		{
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
