/*
 * Shows a topmost, centred message window that can close itself. The constructor sets the label
 * text. For a positive interval in milliseconds it starts timer1, whose first tick closes the
 * form; zero or a negative value leaves the form open until CloseForm is called.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace quameTor
{
	public class Status : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components = null;

		public Status(string Message, int TimerInterval)
		{
			InitializeComponent();

			if(TimerInterval > 0)
			{
				this.timer1.Interval = TimerInterval;
				this.timer1.Enabled = true;
			}
			
			this.lblMessage.Text = Message;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblMessage = new System.Windows.Forms.Label();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			this.lblMessage.ForeColor = System.Drawing.Color.White;
			this.lblMessage.Location = new System.Drawing.Point(16, 16);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(248, 56);
			this.lblMessage.TabIndex = 0;
			this.lblMessage.Text = "lblMessage";
			this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.timer1.Interval = 5000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			this.AutoScaleBaseSize = new System.Drawing.Size(7, 17);
			this.BackColor = System.Drawing.Color.SlateBlue;
			this.ClientSize = new System.Drawing.Size(274, 86);
			this.ControlBox = false;
			this.Controls.Add(this.lblMessage);
			this.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "Status";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.TopMost = true;
			this.ResumeLayout(false);

		}
		#endregion

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			this.Close();
		}

		public void CloseForm()
		{
			this.Close();
		}
	}
}
