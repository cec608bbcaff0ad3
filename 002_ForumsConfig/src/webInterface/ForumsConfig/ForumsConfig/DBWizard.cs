/*
 * Runs a three-step Windows Forms wizard that collects a database choice, its connection string or
 * file path, and an initial forum admin account, then creates the database schema. Every text box
 * change and radio button change calls CheckReadyToSetup. That method copies the trimmed inputs
 * into cached fields through UpdateValues and enables the setup button only when the values the
 * selected database needs are filled in. The setup button checks that the passwords match, shows a
 * DBConfirm dialog, and then calls the setup routine for the selected database. For SQL Server,
 * that routine reads embedded script resources, fills in the admin placeholders and runs the
 * scripts over OleDb. On success, SetupSuccess closes the form with DialogResult Yes or No,
 * depending on the user's answer.
 */
using System;
using System.IO;
using System.Drawing;
using System.Data.OleDb;
using System.ComponentModel;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;

namespace Mongoose.ForumsConfig
{
	/// <summary>
	/// Modal setup form; the caller reads its DialogResult and ConnectionInformation once it
	/// closes.
	/// </summary>
	public class DBWizard : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label52;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton rdoDB_SQLServer;
		private System.Windows.Forms.RadioButton rdoDB_VistaDB;
		private System.Windows.Forms.RadioButton rdoDB_MySQL;
		private System.Windows.Forms.Panel pnlConnString;
		private System.Windows.Forms.Panel pnlDBFile;
		private System.Windows.Forms.TextBox txtVistaDBFileLocation;
		private System.Windows.Forms.TextBox txtConnString;
		private System.Windows.Forms.Label lbl_pnlDBFile;
		private System.Windows.Forms.Button btnBrowse_pnlDBFile;
		private System.Windows.Forms.Label lblPnlConnString;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.TextBox txtAdminEmail;
		private System.Windows.Forms.TextBox txtAdminUserName;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox grpSection2;
		private System.Windows.Forms.GroupBox grpSection3;
		private System.Windows.Forms.GroupBox grpSection1;
    
		/// <summary>
		/// None marks "nothing chosen" and always keeps the setup button disabled.
		/// </summary>
		private enum DBType
		{
			SQL_Server,	
			VistaDB,
			MySQL,
			None
		}

		/// <summary>
		/// Decides which connection value ConnectionInformation returns, which value
		/// CheckReadyToSetup requires and which setup routine runs.
		/// </summary>
		private DBType selectedDB = DBType.None;
		private System.Windows.Forms.Button btnSetupNow;
		private System.Windows.Forms.Label label5;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Trimmed copies of the inputs, refreshed by UpdateValues; both connection string fields
		/// come from the same txtConnString box.
		/// </summary>
		private string ConnString_SQLServer = string.Empty;
		private string ConnString_MySQL = string.Empty;
		private string FileString_VistaDB = string.Empty;
		private string Admin_Username = string.Empty;
		private string Admin_Email = string.Empty;
		private string Admin_Password = string.Empty;
		private System.Windows.Forms.Button testConnButton;
		private System.Windows.Forms.Label testResultsLabel;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.TextBox txtPassConfirm;
        
		public DBWizard()
		{
			// Starts as No, so closing the wizard before setup finishes reports No to the caller.
			this.DialogResult = DialogResult.No;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Database selection preset to SQL Server
			selectedDB = DBType.SQL_Server;

			// Both input panels dock-fill grpSection2, so whichever is brought to front is the one
			// the user sees.
			pnlConnString.BringToFront();
			this.grpSection2.Enabled = true;
			this.grpSection3.Enabled= true;
			// Sets the button state for the defaults; the email and password start empty, so the
			// button begins disabled.
			this.CheckReadyToSetup(null, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager res = new ResourceManager( typeof(DBWizard) );

			this.panel1 = new System.Windows.Forms.Panel();
			this.label52 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.grpSection1 = new System.Windows.Forms.GroupBox();
			this.rdoDB_MySQL = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.rdoDB_VistaDB = new System.Windows.Forms.RadioButton();
			this.rdoDB_SQLServer = new System.Windows.Forms.RadioButton();
			this.grpSection2 = new System.Windows.Forms.GroupBox();
			this.pnlConnString = new System.Windows.Forms.Panel();
			this.testResultsLabel = new System.Windows.Forms.Label();
			this.testConnButton = new System.Windows.Forms.Button();
			this.txtConnString = new System.Windows.Forms.TextBox();
			this.lblPnlConnString = new System.Windows.Forms.Label();
			this.pnlDBFile = new System.Windows.Forms.Panel();
			this.btnBrowse_pnlDBFile = new System.Windows.Forms.Button();
			this.lbl_pnlDBFile = new System.Windows.Forms.Label();
			this.txtVistaDBFileLocation = new System.Windows.Forms.TextBox();
			this.grpSection3 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.txtPassConfirm = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtAdminUserName = new System.Windows.Forms.TextBox();
			this.txtAdminEmail = new System.Windows.Forms.TextBox();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.btnSetupNow = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.grpSection1.SuspendLayout();
			this.grpSection2.SuspendLayout();
			this.pnlConnString.SuspendLayout();
			this.pnlDBFile.SuspendLayout();
			this.grpSection3.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.Add(this.label52);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(602, 40);
			this.panel1.TabIndex = 5;
			// 
			// label52
			// 
			this.label52.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label52.AutoSize = true;
			this.label52.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label52.Location = new System.Drawing.Point(394, 21);
			this.label52.Name = "label52";
			this.label52.Size = new System.Drawing.Size(209, 17);
			this.label52.TabIndex = 4;
			this.label52.Text = "Forums.NET Database Setup Wizard";
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.White;
			this.pictureBox1.Image = ((System.Drawing.Image)(res.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(7, 6);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(213, 26);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// grpSection1
			// 
			this.grpSection1.Controls.Add(this.rdoDB_MySQL);
			this.grpSection1.Controls.Add(this.label1);
			this.grpSection1.Controls.Add(this.rdoDB_VistaDB);
			this.grpSection1.Controls.Add(this.rdoDB_SQLServer);
			this.grpSection1.Location = new System.Drawing.Point(8, 56);
			this.grpSection1.Name = "grpSection1";
			this.grpSection1.Size = new System.Drawing.Size(584, 112);
			this.grpSection1.TabIndex = 6;
			this.grpSection1.TabStop = false;
			this.grpSection1.Text = "Step 1 - Select Database";
			// 
			// rdoDB_MySQL
			// 
			this.rdoDB_MySQL.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rdoDB_MySQL.Enabled = false;
			this.rdoDB_MySQL.Image = ((System.Drawing.Image)(res.GetObject("rdoDB_MySQL.Image")));
			this.rdoDB_MySQL.ImageAlign = System.Drawing.ContentAlignment.TopRight;
			this.rdoDB_MySQL.Location = new System.Drawing.Point(416, 40);
			this.rdoDB_MySQL.Name = "rdoDB_MySQL";
			this.rdoDB_MySQL.Size = new System.Drawing.Size(104, 64);
			this.rdoDB_MySQL.TabIndex = 2;
			this.rdoDB_MySQL.CheckedChanged += new System.EventHandler(this.DBSelectionChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(12, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Please select the type of database you would like to use with Forums.NET:";
			// 
			// rdoDB_VistaDB
			// 
			this.rdoDB_VistaDB.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rdoDB_VistaDB.Enabled = false;
			this.rdoDB_VistaDB.Image = ((System.Drawing.Image)(res.GetObject("rdoDB_VistaDB.Image")));
			this.rdoDB_VistaDB.Location = new System.Drawing.Point(200, 56);
			this.rdoDB_VistaDB.Name = "rdoDB_VistaDB";
			this.rdoDB_VistaDB.Size = new System.Drawing.Size(176, 32);
			this.rdoDB_VistaDB.TabIndex = 1;
			this.rdoDB_VistaDB.CheckedChanged += new System.EventHandler(this.DBSelectionChanged);
			// 
			// rdoDB_SQLServer
			// 
			this.rdoDB_SQLServer.Checked = true;
			this.rdoDB_SQLServer.Cursor = System.Windows.Forms.Cursors.Hand;
			this.rdoDB_SQLServer.Image = ((System.Drawing.Image)(res.GetObject("rdoDB_SQLServer.Image")));
			this.rdoDB_SQLServer.Location = new System.Drawing.Point(16, 56);
			this.rdoDB_SQLServer.Name = "rdoDB_SQLServer";
			this.rdoDB_SQLServer.Size = new System.Drawing.Size(144, 32);
			this.rdoDB_SQLServer.TabIndex = 0;
			this.rdoDB_SQLServer.TabStop = true;
			this.rdoDB_SQLServer.CheckedChanged += new System.EventHandler(this.DBSelectionChanged);
			// 
			// grpSection2
			// 
			this.grpSection2.BackColor = System.Drawing.SystemColors.Control;
			this.grpSection2.Controls.Add(this.pnlConnString);
			this.grpSection2.Controls.Add(this.pnlDBFile);
			this.grpSection2.Enabled = false;
			this.grpSection2.Location = new System.Drawing.Point(8, 176);
			this.grpSection2.Name = "grpSection2";
			this.grpSection2.Size = new System.Drawing.Size(584, 160);
			this.grpSection2.TabIndex = 7;
			this.grpSection2.TabStop = false;
			this.grpSection2.Text = "Step 2 - Connection Information";
			// 
			// pnlConnString
			// 
			this.pnlConnString.Controls.Add(this.testResultsLabel);
			this.pnlConnString.Controls.Add(this.testConnButton);
			this.pnlConnString.Controls.Add(this.txtConnString);
			this.pnlConnString.Controls.Add(this.lblPnlConnString);
			this.pnlConnString.DockPadding.All = 8;
			this.pnlConnString.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlConnString.Location = new System.Drawing.Point(3, 17);
			this.pnlConnString.Name = "pnlConnString";
			this.pnlConnString.Size = new System.Drawing.Size(578, 140);
			this.pnlConnString.TabIndex = 2;
			// 
			// testResultsLabel
			// 
			this.testResultsLabel.Location = new System.Drawing.Point(128, 112);
			this.testResultsLabel.Name = "testResultsLabel";
			this.testResultsLabel.Size = new System.Drawing.Size(432, 23);
			this.testResultsLabel.TabIndex = 5;
			this.testResultsLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// testConnButton
			// 
			this.testConnButton.Location = new System.Drawing.Point(16, 112);
			this.testConnButton.Name = "testConnButton";
			this.testConnButton.Size = new System.Drawing.Size(96, 23);
			this.testConnButton.TabIndex = 4;
			this.testConnButton.Text = "Test Connection";
			this.testConnButton.Click += new System.EventHandler(this.testConnButton_Click);
			// 
			// txtConnString
			// 
			this.txtConnString.Location = new System.Drawing.Point(15, 55);
			this.txtConnString.Multiline = true;
			this.txtConnString.Name = "txtConnString";
			this.txtConnString.Size = new System.Drawing.Size(544, 48);
			this.txtConnString.TabIndex = 3;
			this.txtConnString.Text = "server=SERVER;database=DATABASE;user id=USERNAME;password=PASSWORD;provider=sqlol" +
				"edb";
			this.txtConnString.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// lblPnlConnString
			// 
			this.lblPnlConnString.Location = new System.Drawing.Point(16, 9);
			this.lblPnlConnString.Name = "lblPnlConnString";
			this.lblPnlConnString.Size = new System.Drawing.Size(536, 47);
			this.lblPnlConnString.TabIndex = 3;
			this.lblPnlConnString.Text = "Please modify the ADO.NET connection string used to connect to your database." +
				"  The connection user should have sufficient rights to create tables and stored" +
				" procedures in the database.  All Forums.NET tables and stored procedures will " +
				"be created in the existing database that you specify:";
			// 
			// pnlDBFile
			// 
			this.pnlDBFile.Controls.Add(this.btnBrowse_pnlDBFile);
			this.pnlDBFile.Controls.Add(this.lbl_pnlDBFile);
			this.pnlDBFile.Controls.Add(this.txtVistaDBFileLocation);
			this.pnlDBFile.DockPadding.All = 8;
			this.pnlDBFile.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlDBFile.Location = new System.Drawing.Point(3, 17);
			this.pnlDBFile.Name = "pnlDBFile";
			this.pnlDBFile.Size = new System.Drawing.Size(578, 140);
			this.pnlDBFile.TabIndex = 3;
			// 
			// btnBrowse_pnlDBFile
			// 
			this.btnBrowse_pnlDBFile.Location = new System.Drawing.Point(488, 48);
			this.btnBrowse_pnlDBFile.Name = "btnBrowse_pnlDBFile";
			this.btnBrowse_pnlDBFile.TabIndex = 4;
			this.btnBrowse_pnlDBFile.Text = "Browse...";
			this.btnBrowse_pnlDBFile.Click += new System.EventHandler(this.btnBrowse_pnlDBFile_Click);
			// 
			// lbl_pnlDBFile
			// 
			this.lbl_pnlDBFile.Location = new System.Drawing.Point(16, 24);
			this.lbl_pnlDBFile.Name = "lbl_pnlDBFile";
			this.lbl_pnlDBFile.Size = new System.Drawing.Size(240, 16);
			this.lbl_pnlDBFile.TabIndex = 1;
			this.lbl_pnlDBFile.Text = "Please select the location of your VistaDB file:";
			// 
			// txtVistaDBFileLocation
			// 
			this.txtVistaDBFileLocation.Location = new System.Drawing.Point(16, 48);
			this.txtVistaDBFileLocation.Name = "txtVistaDBFileLocation";
			this.txtVistaDBFileLocation.Size = new System.Drawing.Size(464, 21);
			this.txtVistaDBFileLocation.TabIndex = 3;
			this.txtVistaDBFileLocation.Text = "";
			this.txtVistaDBFileLocation.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// grpSection3
			// 
			this.grpSection3.Controls.Add(this.label7);
			this.grpSection3.Controls.Add(this.txtPassConfirm);
			this.grpSection3.Controls.Add(this.label6);
			this.grpSection3.Controls.Add(this.txtPassword);
			this.grpSection3.Controls.Add(this.label5);
			this.grpSection3.Controls.Add(this.label4);
			this.grpSection3.Controls.Add(this.label3);
			this.grpSection3.Controls.Add(this.label2);
			this.grpSection3.Controls.Add(this.txtAdminUserName);
			this.grpSection3.Controls.Add(this.txtAdminEmail);
			this.grpSection3.Enabled = false;
			this.grpSection3.Location = new System.Drawing.Point(9, 352);
			this.grpSection3.Name = "grpSection3";
			this.grpSection3.Size = new System.Drawing.Size(584, 168);
			this.grpSection3.TabIndex = 8;
			this.grpSection3.TabStop = false;
			this.grpSection3.Text = "Step 3 - Enter admin information";
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(67, 136);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(51, 17);
			this.label7.TabIndex = 9;
			this.label7.Text = "Re-enter:";
			// 
			// txtPassConfirm
			// 
			this.txtPassConfirm.Location = new System.Drawing.Point(128, 136);
			this.txtPassConfirm.Name = "txtPassConfirm";
			this.txtPassConfirm.PasswordChar = '*';
			this.txtPassConfirm.Size = new System.Drawing.Size(104, 21);
			this.txtPassConfirm.TabIndex = 10;
			this.txtPassConfirm.Text = "";
			this.txtPassConfirm.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(63, 112);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(55, 17);
			this.label6.TabIndex = 7;
			this.label6.Text = "Password:";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(128, 112);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(104, 21);
			this.txtPassword.TabIndex = 8;
			this.txtPassword.Text = "";
			this.txtPassword.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(366, 61);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(184, 40);
			this.label5.TabIndex = 6;
			this.label5.Text = "Please note:  This admin user is a Forums.NET user, not a database user.";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 23);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(488, 30);
			this.label4.TabIndex = 5;
			this.label4.Text = "Forums.NET database setup requires that you create an initial Forums administrat" +
				"or account.    This information will be used to log into the forum as an admini" +
				"strator for the first time:    ";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(40, 87);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(78, 17);
			this.label3.TabIndex = 3;
			this.label3.Text = "Email Address:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(32, 61);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(93, 17);
			this.label2.TabIndex = 2;
			this.label2.Text = "Admin Username:";
			// 
			// txtAdminUserName
			// 
			this.txtAdminUserName.Location = new System.Drawing.Point(129, 59);
			this.txtAdminUserName.Name = "txtAdminUserName";
			this.txtAdminUserName.Size = new System.Drawing.Size(224, 21);
			this.txtAdminUserName.TabIndex = 5;
			this.txtAdminUserName.Text = "Administrator";
			this.txtAdminUserName.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// txtAdminEmail
			// 
			this.txtAdminEmail.Location = new System.Drawing.Point(129, 83);
			this.txtAdminEmail.Name = "txtAdminEmail";
			this.txtAdminEmail.Size = new System.Drawing.Size(224, 21);
			this.txtAdminEmail.TabIndex = 6;
			this.txtAdminEmail.Text = "";
			this.txtAdminEmail.TextChanged += new System.EventHandler(this.CheckReadyToSetup);
			// 
			// btnSetupNow
			// 
			this.btnSetupNow.Enabled = false;
			this.btnSetupNow.Location = new System.Drawing.Point(232, 528);
			this.btnSetupNow.Name = "btnSetupNow";
			this.btnSetupNow.Size = new System.Drawing.Size(144, 23);
			this.btnSetupNow.TabIndex = 7;
			this.btnSetupNow.Text = "Setup Database Now >";
			this.btnSetupNow.Click += new System.EventHandler(this.btnSetupNow_Click);
			// 
			// DBWizard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.ClientSize = new System.Drawing.Size(602, 560);
			this.Controls.Add(this.btnSetupNow);
			this.Controls.Add(this.grpSection3);
			this.Controls.Add(this.grpSection2);
			this.Controls.Add(this.grpSection1);
			this.Controls.Add(this.panel1);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(res.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "DBWizard";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Forums.NET Database Setup Wizard";
			this.panel1.ResumeLayout(false);
			this.grpSection1.ResumeLayout(false);
			this.grpSection2.ResumeLayout(false);
			this.pnlConnString.ResumeLayout(false);
			this.pnlDBFile.ResumeLayout(false);
			this.grpSection3.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		/// <summary>
		/// Reads the cached fields, so the value reflects the last UpdateValues call; gives an
		/// empty string while selectedDB is None.
		/// </summary>
		public string ConnectionInformation
		{
			get
			{
				if(selectedDB == DBType.SQL_Server)
					return ConnString_SQLServer;
				if(selectedDB == DBType.MySQL)
					return ConnString_MySQL;
				if(selectedDB == DBType.VistaDB)
					return FileString_VistaDB;
				
				return string.Empty;
			}
		}

		/// <summary>
		/// Fires for both the newly checked and the newly unchecked radio button, so it branches on
		/// whichever one is checked now.
		/// </summary>
		private void DBSelectionChanged(object sender, EventArgs e)
		{
			try
			{
				if(this.rdoDB_SQLServer.Checked)
				{
					// Microsoft SQL Server was selected
					selectedDB = DBType.SQL_Server;
					this.pnlConnString.BringToFront();
				}
				else if(this.rdoDB_VistaDB.Checked)
				{
					// VistaDB was selected
					selectedDB = DBType.VistaDB;
					this.pnlDBFile.BringToFront();
				}
				else if (rdoDB_MySQL.Checked)
				{
					// MySql Db was selected	
					selectedDB = DBType.MySQL;
					this.pnlConnString.BringToFront();
				}
				this.grpSection2.Enabled = true;
				this.grpSection3.Enabled= true;
				// Rechecks readiness because the required field differs per database: a file path
				// for VistaDB, the connection string otherwise.
				this.CheckReadyToSetup(null, EventArgs.Empty);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
			}
		}

		/// <summary>
		/// Wired to every input's TextChanged. Example: with VistaDB selected and an empty file
		/// path, the button stays disabled even if the connection string and admin fields are
		/// filled. The password confirmation is not checked here; ConfirmSetup compares it.
		/// </summary>
		private void CheckReadyToSetup(object sender, EventArgs e)
		{
			try
			{
				this.UpdateValues();

				// Check various required variables...
				bool readyForSetup = true;
				
				if(Admin_Username == "")
					readyForSetup = false;
				if(Admin_Email == "")
					readyForSetup = false;
				if(Admin_Password == "")
					readyForSetup = false;

				if(selectedDB == DBType.SQL_Server && ConnString_SQLServer == "")
					readyForSetup = false;
				if(selectedDB == DBType.MySQL && ConnString_MySQL == "")
					readyForSetup = false;
				if(selectedDB == DBType.VistaDB && FileString_VistaDB == "")
					readyForSetup = false;

				if(selectedDB == DBType.None)
					readyForSetup = false;

				// Setup button enabled based on all required fields being saturated
				this.btnSetupNow.Enabled = readyForSetup;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
			}
		}

		/// <summary>
		/// Trimming means whitespace-only input counts as empty. The confirmation box is not
		/// cached; ConfirmSetup reads it directly.
		/// </summary>
		private void UpdateValues()
		{
			ConnString_SQLServer = this.txtConnString.Text.Trim();
			ConnString_MySQL = this.txtConnString.Text.Trim();
			FileString_VistaDB = this.txtVistaDBFileLocation.Text.Trim();
			Admin_Username = this.txtAdminUserName.Text.Trim();
			Admin_Email = this.txtAdminEmail.Text.Trim();
			Admin_Password = this.txtPassword.Text.Trim();
		}
		
		private void btnBrowse_pnlDBFile_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Limits the dialog to .vdb files.
				this.openFileDialog1.Filter = "VistaDB Database File (*.vdb)|*.vdb";
				openFileDialog1.Multiselect = false;
			
				DialogResult result = openFileDialog1.ShowDialog(this);

				if(result == DialogResult.OK)
				{
					// Setting Text raises TextChanged, which reruns CheckReadyToSetup.
					this.txtVistaDBFileLocation.Text = this.openFileDialog1.FileName;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
			}
		}

		/// <summary>
		/// selectedDB holds one value, so at most one setup routine runs. A routine that returns
		/// false has already shown its error, and the wizard stays open for another try.
		/// </summary>
		private void btnSetupNow_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Perform the database setup
				if(this.ConfirmSetup())
				{
					if(selectedDB == DBType.SQL_Server && this.SetupSQLServer())
						this.SetupSuccess();

					if(selectedDB == DBType.MySQL && this.SetupMySQL())
						this.SetupSuccess();

					if(selectedDB == DBType.VistaDB && this.SetupVistaDB())
						this.SetupSuccess();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
			}
		}

		/// <summary>
		/// Returns true only when the passwords match and the user presses OK in DBConfirm; any
		/// other result leaves the database untouched.
		/// </summary>
		private bool ConfirmSetup()
		{
			try
			{
				// confirm passwords match

				if(this.Admin_Password != this.txtPassConfirm.Text.Trim())
				{
					MessageBox.Show("Passwords do not match.  Please re-enter passwords", "Invalid Entry!");
					return false;
				}

				string admin = Admin_Username;
				string email = Admin_Email;
				string db = "";
				string config = "";

				if(selectedDB == DBType.SQL_Server)
				{
					db = "Microsoft SQL Server";
					config = "Connection String: " + ConnString_SQLServer;
				}
				if(selectedDB == DBType.VistaDB)
				{
					db = "VistaDB";
					config = "VistaDB Database File: " + FileString_VistaDB;
				}
				if(selectedDB == DBType.MySQL)
				{
					db = "MySQL";
					config = "Connection String: " + ConnString_MySQL;
				}
				
				DBConfirm confirmForm = new DBConfirm(db, config, admin, email);
				DialogResult result = confirmForm.ShowDialog(this);

				if(result == DialogResult.OK)
					return true;
				else
					return false;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Records the user's choice in DialogResult before closing, so the caller learns whether
		/// to open the next wizard.
		/// </summary>
		private void SetupSuccess()
		{
			DialogResult launchWebConfigDialog = MessageBox.Show(
				"Forums.NET database setup is complete.  Would you like to load\nthe Forums.NET Web.config Configuration Wizard to configure Forums.NET options?", 
				"Database Setup Complete",
				MessageBoxButtons.YesNo);

			if(launchWebConfigDialog == DialogResult.Yes)
			{
				this.DialogResult = DialogResult.Yes;
				this.Close();
			}
			else
			{
				this.DialogResult = DialogResult.No;
				this.Close();
			}
		}
		
		/// <summary>
		/// Returns true only when both scripts run without an exception; any failure shows a
		/// message and returns false.
		/// </summary>
		private bool SetupSQLServer()
		{
			OleDbConnection dbConn = null;
			try
			{
				// Load the database SQL Scripts from resources
				string createTables = this.GetDBScript("sqlserver_tables.txt");
				string createSp = this.GetDBScript("sqlserver_stats_sp.txt");

				// Doubling single quotes keeps values intact inside SQL string literals: an input
				// of a'b is inserted as a''b.
				createTables = createTables.Replace("[ADMIN_NAME]", Admin_Username.Replace("'", "''"));
				createTables = createTables.Replace("[ADMIN_EMAIL]", Admin_Email.Replace("'", "''"));
				createTables = createTables.Replace("[ADMIN_PASS]", Admin_Password.Replace("'", "''"));

				// Connect using an OleDb Connection to the Database (requires connection string to use SQLOLEDB)
				dbConn = new OleDbConnection(this.txtConnString.Text);
				dbConn.Open();

				// Create the Tables
				OleDbCommand dbComm = new OleDbCommand(createTables, dbConn);
				dbComm.ExecuteNonQuery();

				// Create the Stored Procedures
				// SPs are created seperately to avoid "Invalid Object" errors in SQL Server
				dbComm.CommandText = createSp;
				dbComm.ExecuteNonQuery();
				
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
				return false;
			}
			finally
			{
				// Closes the connection on both success and failure; dbConn stays null if the
				// constructor throws.
				if(dbConn != null)
				{
					dbConn.Close();
				}
			}
		}
		
		private bool SetupMySQL()
		{
			// Currently only loads the scripts and returns true.
			try
			{
				// Load the database SQL Scripts from resources
				string createTables = this.GetDBScript("mysql_tables.txt");
				string createSp = this.GetDBScript("mysql_stats_sp.txt");
				
				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
				return false;
			}
		}
		
		private bool SetupVistaDB()
		{
			try
			{
				// Load the database SQL Scripts from resources
				string createTables = this.GetDBScript("vistadb_tables.txt");

				return true;
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Resource names take the form "ForumsConfig.scripts." plus the file name. A missing
		/// resource or read error yields an empty string rather than an exception, so callers
		/// always get a string.
		/// </summary>
		private string GetDBScript(string script)
		{
			try
			{
				Assembly asm = this.GetType().Assembly;
				Stream fileStream = asm.GetManifestResourceStream("ForumsConfig.scripts." + script);
				if(fileStream != null)
				{
					// Disposing the reader also disposes the underlying resource stream.
					using(StreamReader reader = new StreamReader(fileStream))
					{
						return reader.ReadToEnd();
					}
				}
				else
				{
					return string.Empty;
				}
				
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, "An application error has occurred:\n\n" + ex.Message);
				return string.Empty;
			}
			
		}
		
		private void testConnButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Opens and immediately closes a connection only to check that the string works;
				// nothing is run against the database.
				OleDbConnection dbConn = new OleDbConnection(this.txtConnString.Text);
				dbConn.Open();
				dbConn.Close();
				this.testResultsLabel.Text = "Success!";
			}
			catch(Exception ex)
			{
				// The label holds a short status while the message box carries the provider's
				// error text.
				this.testResultsLabel.Text = "Connection failed.  Please check the connection string.";
				MessageBox.Show(ex.Message, "Error connecting to database");
			}
		}
	}
}
