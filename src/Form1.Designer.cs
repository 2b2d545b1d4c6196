namespace DuplicateLoginManager.Server
{
	partial class Form1
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabClients = new System.Windows.Forms.TabPage();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnUsername = new System.Windows.Forms.ColumnHeader();
			this.columnHostname = new System.Windows.Forms.ColumnHeader();
			this.columnIP = new System.Windows.Forms.ColumnHeader();
			this.columnLoggedIn = new System.Windows.Forms.ColumnHeader();
			this.columnLoggedOut = new System.Windows.Forms.ColumnHeader();
			this.columnState = new System.Windows.Forms.ColumnHeader();
			this.tabSettings = new System.Windows.Forms.TabPage();
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.buttonSave = new System.Windows.Forms.Button();
			this.broadcastTimer = new System.Windows.Forms.Timer(this.components);
			this.tabControl1.SuspendLayout();
			this.tabClients.SuspendLayout();
			this.tabSettings.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabClients);
			this.tabControl1.Controls.Add(this.tabSettings);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Name = "tabControl1";
			// 
			// tabClients
			// 
			this.tabClients.Controls.Add(this.listView1);
			this.tabClients.Name = "tabClients";
			this.tabClients.Text = "Clients";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnUsername,
			this.columnHostname,
			this.columnIP,
			this.columnLoggedIn,
			this.columnLoggedOut,
			this.columnState});
			this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.listView1.FullRowSelect = true;
			this.listView1.Name = "listView1";
			this.listView1.View = System.Windows.Forms.View.Details;
			this.columnUsername.Text = "Username";
			this.columnHostname.Text = "Hostname";
			this.columnIP.Text = "IP";
			this.columnLoggedIn.Text = "Logged in";
			this.columnLoggedOut.Text = "Logged out";
			this.columnState.Text = "State";
			// 
			// tabSettings
			// 
			this.tabSettings.Controls.Add(this.propertyGrid1);
			this.tabSettings.Controls.Add(this.buttonSave);
			this.tabSettings.Name = "tabSettings";
			this.tabSettings.Text = "Settings";
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.propertyGrid1.Name = "propertyGrid1";
			// 
			// buttonSave
			// 
			this.buttonSave.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Text = "Save";
			this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
			// 
			// broadcastTimer
			// 
			this.broadcastTimer.Tick += new System.EventHandler(this.broadcastTimer_Tick);
			// 
			// Form1
			// 
			this.ClientSize = new System.Drawing.Size(640, 400);
			this.Controls.Add(this.tabControl1);
			this.Name = "Form1";
			this.Text = "Duplicate Login Manager Server";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
			this.tabControl1.ResumeLayout(false);
			this.tabClients.ResumeLayout(false);
			this.tabSettings.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabClients;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnUsername;
		private System.Windows.Forms.ColumnHeader columnHostname;
		private System.Windows.Forms.ColumnHeader columnIP;
		private System.Windows.Forms.ColumnHeader columnLoggedIn;
		private System.Windows.Forms.ColumnHeader columnLoggedOut;
		private System.Windows.Forms.ColumnHeader columnState;
		private System.Windows.Forms.TabPage tabSettings;
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Button buttonSave;
		private System.Windows.Forms.Timer broadcastTimer;
	}
}
