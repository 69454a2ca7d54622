/*
 * A topmost marquee dialog that is hidden and shown again rather than closed; the constructor
 * forces its window handle and wraps the show and hide methods in two delegates.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace LanratiaLifeMonitorUI
{
	public class ScanningDialogForm : Form
	{
		public delegate void ShowFromThread();

		public delegate void HideFromThread();

		public ShowFromThread showDelegate;
		public HideFromThread hideDelegate;

		public ScanningDialogForm()
		{
			bool initialized = false;
			try
			{
				showDelegate = new ShowFromThread(this.ShowFromThreadMethod);
				hideDelegate = new HideFromThread(this.HideFromThreadMethod);

				this.InitializeComponent();
				// If building the controls did not already create the handle, CreateHandle creates
				// it here, so the form has a window before it is first shown.
				if (this.IsHandleCreated) initialized = true;
				else
				{
					CreateHandle();
					initialized = true;
				}
			}
			finally
			{
				// Disposes the partly built form when any step above throws, because initialized
				// then stays false.
				if (!initialized) base.Dispose(true);
			}
		}

		public void ShowFromThreadMethod()
		{
			// Recentres on every show, even if the user moved the dialog last time.
			CenterToScreen();
			this.Show();
		}

		public void HideFromThreadMethod()
		{
			this.Hide();
		}

		private Label label1;

		private ProgressBar progressBar1;

		private Button button1;

		/// <summary>
		///  Required designer variable.
		/// </summary>
		private Container components;

		private void DisposeComponents()
		{
			if (components != null) components.Dispose();
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 39);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(376, 25);
			this.label1.TabIndex = 0;
			this.label1.Text = "Searching for Lanratia LifeMonitors...";
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(26, 89);
			this.progressBar1.MarqueeAnimationSpeed = 50;
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(696, 50);
			this.progressBar1.Step = 1;
			this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 1;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button1.Location = new System.Drawing.Point(603, 175);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(119, 47);
			this.button1.TabIndex = 2;
			this.button1.Text = "Dismiss";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// ScanningDialogForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(12.0F, 25.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.button1;
			this.ClientSize = new System.Drawing.Size(752, 253);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.TopMost = true;
			this.Name = "ScanningDialogForm";
			this.ShowIcon = false;
			this.Text = "Lanratia LifeMonitor";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					// Base disposal still runs if releasing the container throws.
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Hides instead of closing, so this instance can be shown again; Esc also lands here
			// through CancelButton.
			this.Hide();
		}
	}
}
