/*
 * Walks a folder of email files and writes every attachment it finds into an output folder,
 * optionally sorted into subfolders by file type or by sender. Form1_Load loads settings from the
 * registry and the command line and, with -autorun, starts a run at once; otherwise btnGo_Click
 * starts one. DoExecuteNow checks both paths, then TraverseFolder visits each file and hands it to
 * DoStoreAttachments. DoStoreAttachments unpacks zips into a temp folder or parses a message,
 * saves its attachment list, then lets GetAttachments scan the body parts. Nested messages and
 * zips feed back into DoStoreAttachments. The fields TypeFolder, outcount, the run counters and
 * the current sender are shared by all these methods, and logs go to a ".emldetach" folder under
 * the output path.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using Dart.PowerTCP.Mail;
using System.IO;

using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Reflection;


namespace emldetach
{
	public class Form1 : System.Windows.Forms.Form
	{

		private System.Windows.Forms.Button btnGo;

		/// <summary>
		/// While false, every stage compares outcount with triallimit and stops at the limit. While
		/// true there is no limit, and Form1_Load titles the window as registered and hides the
		/// Purchase menu item.
		/// </summary>
		private bool xbitwise = false;
		private System.Windows.Forms.TextBox txtInPath;
		private System.Windows.Forms.TextBox txtOutPath;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.CheckBox chkIncludeSubDirs;
		private System.Windows.Forms.Button btnBrowseInputPath;
		private System.Windows.Forms.Button btnBrowseOutputPath;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.StatusBar statusBar1;
		private Dart.PowerTCP.Mail.Smtp smtp1;
		private System.Windows.Forms.MenuItem menuItem3;
		/// <summary>
		/// Counts attachments handled over the life of the form. Form1_Load zeroes it, but
		/// DoExecuteNow does not, so a second run in the same session starts from the first run's
		/// total.
		/// </summary>
		private int outcount;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem8;
		private System.Windows.Forms.CheckBox chkSortByType;
		private System.Windows.Forms.CheckBox chkScrape;
		/// <summary>
		/// Set by the -autorun switch. When true, most error dialogs, the busy-state controls and
		/// the closing summary are skipped.
		/// </summary>
		private bool QuietMode = false;
		/// <summary>
		/// These four counters and attachmentssaved are zeroed at the start of each run and
		/// reported in the summary and the main log.
		/// </summary>
		private int dirsRead = 0;
		private int filesRead = 0;
		private int zipsRead = 0;
		private int attachmentsfound = 0;
		private int attachmentssaved = 0;
		private Dart.PowerTCP.Zip.Archive archive1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem10;
		private System.Windows.Forms.MenuItem menuItem11;
		/// <summary>
		/// Relative subfolder for the next saved file, with a trailing backslash, or empty for the
		/// output root. GetAttachments and DoStoreAttachments set it before calling
		/// GetCertainFileName, which reads it, so it must be assigned before each name is chosen.
		/// </summary>
		private string TypeFolder = "";
		private System.Windows.Forms.MenuItem menuItem12;
		private System.Windows.Forms.CheckBox chkDoStats;
		/// <summary>
		/// The sender of the message being parsed, filled only while statistics are on. A nested
		/// message overwrites these values, so attachments of the outer message that come later in
		/// the loop are logged under the inner sender.
		/// </summary>
		private string ThisFriendly = "";
		private string ThisSender = "";
		private string ThisDomain = "";
		private System.Windows.Forms.MenuItem menuItem13;
		/// <summary>
		/// Counting stops as soon as outcount equals this value, which is why the limit dialog
		/// reports triallimit - 1, that is 25 saved files.
		/// </summary>
		private int triallimit = 26;
		private System.Windows.Forms.CheckBox chkSortBySender;
		private System.Windows.Forms.CheckBox chkCopyEMLtoSenderFolder;
		private System.ComponentModel.IContainer components;

		public Form1()
		{

			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Sets up the controls. Include Sub Directories, Scrape, Sort By Type and Gather
		/// Statistics start checked and Sort By Sender starts unchecked, but GetRegistryValues and
		/// the command-line switches in Form1_Load can override them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.btnGo = new System.Windows.Forms.Button();
			this.txtInPath = new System.Windows.Forms.TextBox();
			this.txtOutPath = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnBrowseInputPath = new System.Windows.Forms.Button();
			this.chkIncludeSubDirs = new System.Windows.Forms.CheckBox();
			this.chkScrape = new System.Windows.Forms.CheckBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.btnBrowseOutputPath = new System.Windows.Forms.Button();

			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem12 = new System.Windows.Forms.MenuItem();
            this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.smtp1 = new Dart.PowerTCP.Mail.Smtp(this.components);
            this.chkSortByType = new System.Windows.Forms.CheckBox();
            this.archive1 = new Dart.PowerTCP.Zip.Archive();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkSortBySender = new System.Windows.Forms.CheckBox();
            this.chkDoStats = new System.Windows.Forms.CheckBox();
            this.chkCopyEMLtoSenderFolder = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnGo
            // 
            this.btnGo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGo.Image = ((System.Drawing.Image)(resources.GetObject("btnGo.Image")));
            this.btnGo.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnGo.Location = new System.Drawing.Point(8, 296);
            this.btnGo.Name = "btnGo";
            this.btnGo.Size = new System.Drawing.Size(376, 82);
            this.btnGo.TabIndex = 0;
            this.btnGo.Text = "Extract Attachments Now!";
            this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
            // 
            // txtInPath
            // 
            this.txtInPath.Location = new System.Drawing.Point(24, 48);
            this.txtInPath.Name = "txtInPath";
            this.txtInPath.Size = new System.Drawing.Size(280, 20);
            this.txtInPath.TabIndex = 1;
            this.txtInPath.Text = "c:\\msgs\\email\\";
            this.txtInPath.TextChanged += new System.EventHandler(this.txtInPath_TextChanged);
            // 
            // txtOutPath
            // 
            this.txtOutPath.Location = new System.Drawing.Point(16, 19);
            this.txtOutPath.Name = "txtOutPath";
            this.txtOutPath.Size = new System.Drawing.Size(280, 20);
            this.txtOutPath.TabIndex = 2;
            this.txtOutPath.Text = "c:\\msgs\\attachments\\";
            this.txtOutPath.TextChanged += new System.EventHandler(this.txtOutPath_TextChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnBrowseInputPath);
            this.groupBox1.Controls.Add(this.chkIncludeSubDirs);
            this.groupBox1.Location = new System.Drawing.Point(8, 24);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(376, 88);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Input Path";
            // 
            // btnBrowseInputPath
            // 
            this.btnBrowseInputPath.Location = new System.Drawing.Point(304, 24);
            this.btnBrowseInputPath.Name = "btnBrowseInputPath";
            this.btnBrowseInputPath.Size = new System.Drawing.Size(56, 23);
            this.btnBrowseInputPath.TabIndex = 1;
            this.btnBrowseInputPath.Text = "browse";
            this.btnBrowseInputPath.Click += new System.EventHandler(this.btnBrowseInputPath_Click);
            // 
            // chkIncludeSubDirs
            // 
            this.chkIncludeSubDirs.Checked = true;
            this.chkIncludeSubDirs.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIncludeSubDirs.Location = new System.Drawing.Point(16, 56);
            this.chkIncludeSubDirs.Name = "chkIncludeSubDirs";
            this.chkIncludeSubDirs.Size = new System.Drawing.Size(144, 24);
            this.chkIncludeSubDirs.TabIndex = 0;
            this.chkIncludeSubDirs.Text = "Include Sub Directories";
            // 
            // chkScrape
            // 
            this.chkScrape.Checked = true;
            this.chkScrape.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkScrape.Location = new System.Drawing.Point(240, 18);
            this.chkScrape.Name = "chkScrape";
            this.chkScrape.Size = new System.Drawing.Size(64, 24);
            this.chkScrape.TabIndex = 2;
            this.chkScrape.Text = "Scrape";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnBrowseOutputPath);
            this.groupBox3.Controls.Add(this.txtOutPath);
            this.groupBox3.Location = new System.Drawing.Point(8, 128);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(376, 51);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Output Path";
            // 
            // btnBrowseOutputPath
            // 
            this.btnBrowseOutputPath.Location = new System.Drawing.Point(304, 19);
            this.btnBrowseOutputPath.Name = "btnBrowseOutputPath";
            this.btnBrowseOutputPath.Size = new System.Drawing.Size(56, 23);
            this.btnBrowseOutputPath.TabIndex = 2;
            this.btnBrowseOutputPath.Text = "browse";
            this.btnBrowseOutputPath.Click += new System.EventHandler(this.btnBrowseOutputPath_Click);
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {this.menuItem10,
                                                                                      this.menuItem4,
                                                                                      this.menuItem1});
            // 
            // menuItem10
            // 
            this.menuItem10.Index = 0;
            this.menuItem10.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                       this.menuItem11});
            this.menuItem10.Text = "&File";
            // 
            // menuItem11
            // 
            this.menuItem11.Index = 0;
            this.menuItem11.Text = "E&xit";
            this.menuItem11.Click += new System.EventHandler(this.menuItem11_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.menuItem5,
                                                                                      this.menuItem6,
                                                                                      this.menuItem7,
                                                                                      this.menuItem8,
                                                                                      this.menuItem9,
                                                                                      this.menuItem13});
            this.menuItem4.Text = "View";
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 0;
            this.menuItem5.Text = "&Output Folder";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 1;
            this.menuItem6.Text = "&Main Log File";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 2;
            this.menuItem7.Text = "&Sender Log";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 3;
            this.menuItem8.Text = "&Type Log";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // menuItem9
            // 
            this.menuItem9.Index = 4;
            this.menuItem9.Text = "Sender+Type &Log";
            this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
            // 
            // menuItem13
            // 
            this.menuItem13.Index = 5;
            this.menuItem13.Text = "E&rror Log";
            this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.menuItem2,
                                                                                      this.menuItem3,
                                                                                      this.menuItem12});
            this.menuItem1.Text = "Help";
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 0;
            this.menuItem2.Text = "&Support Page";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 1;
            this.menuItem3.Text = "&Purchase";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem12
            // 
            this.menuItem12.Index = 2;
            this.menuItem12.Text = "&About";
            this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
            // 
            // statusBar1
            // 
            this.statusBar1.Location = new System.Drawing.Point(0, 394);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Size = new System.Drawing.Size(390, 22);
            this.statusBar1.TabIndex = 7;
            // 
            // smtp1
            // 
            this.smtp1.DnsServers = ((System.Collections.Specialized.StringCollection)(resources.GetObject("smtp1.DnsServers")));
            this.smtp1.DnsServerTimeout = 3000;
            this.smtp1.Editor = this.smtp1;
            this.smtp1.HelloName = "vallatix";
            this.smtp1.MailFrom = null;
            // 
            // chkSortByType
            // 
            this.chkSortByType.Checked = true;
            this.chkSortByType.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSortByType.Location = new System.Drawing.Point(16, 19);
            this.chkSortByType.Name = "chkSortByType";
            this.chkSortByType.Size = new System.Drawing.Size(200, 24);
            this.chkSortByType.TabIndex = 8;
            this.chkSortByType.Text = "Sort Output By Type Into Folders";
            this.chkSortByType.CheckedChanged += new System.EventHandler(this.chkSortByType_CheckedChanged);
            // 
            // archive1
            // 
            this.archive1.Comment = "";
            this.archive1.ExcludePattern = "";
            this.archive1.SelfExtractConfiguration = null;
            this.archive1.SpanConfiguration = null;
            this.archive1.TempFileDirectory = "";
            this.archive1.VolumeLabel = "";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkCopyEMLtoSenderFolder);
            this.groupBox2.Controls.Add(this.chkSortBySender);
            this.groupBox2.Controls.Add(this.chkSortByType);
            this.groupBox2.Controls.Add(this.chkDoStats);
            this.groupBox2.Controls.Add(this.chkScrape);
            this.groupBox2.Location = new System.Drawing.Point(8, 185);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(376, 103);
            this.groupBox2.TabIndex = 9;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Options";
            // 
            // chkSortBySender
            // 
            this.chkSortBySender.Location = new System.Drawing.Point(16, 48);
            this.chkSortBySender.Name = "chkSortBySender";
            this.chkSortBySender.Size = new System.Drawing.Size(200, 24);
            this.chkSortBySender.TabIndex = 9;
            this.chkSortBySender.Text = "Sort Output By Sender Into Folders";
            this.chkSortBySender.CheckedChanged += new System.EventHandler(this.chkSortBySender_CheckedChanged);
            // 
            // chkDoStats
            // 
            this.chkDoStats.Checked = true;
            this.chkDoStats.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDoStats.Location = new System.Drawing.Point(240, 48);
            this.chkDoStats.Name = "chkDoStats";
            this.chkDoStats.Size = new System.Drawing.Size(120, 24);
            this.chkDoStats.TabIndex = 0;
            this.chkDoStats.Text = "Gather Statistics?";
            // 
            // chkCopyEMLtoSenderFolder
            // 
            this.chkCopyEMLtoSenderFolder.AutoSize = true;
            this.chkCopyEMLtoSenderFolder.Location = new System.Drawing.Point(15, 80);
            this.chkCopyEMLtoSenderFolder.Name = "chkCopyEMLtoSenderFolder";
            this.chkCopyEMLtoSenderFolder.Size = new System.Drawing.Size(189, 17);
            this.chkCopyEMLtoSenderFolder.TabIndex = 10;
            this.chkCopyEMLtoSenderFolder.Text = "Copy eml to Type or Sender Folder";
            this.chkCopyEMLtoSenderFolder.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(390, 416);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.txtInPath);
            this.Controls.Add(this.btnGo);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu1;
            this.Name = "Form1";
            this.Text = "emldetach";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		/// 
		[STAThread]
		static void Main() 
		{
            // Runs the message loop on this STA thread. All extraction happens inside event
            // handlers on this same thread.
            Application.Run(new Form1());
		}

		/// <summary>
		/// Locks every setting and menu for the length of a run. The run blocks the UI thread, so
		/// Refresh repaints the button at once instead of waiting for the next message.
		/// </summary>
		private void ShowWorkingOn()
		{
			txtInPath.Enabled = false;
			txtOutPath.Enabled = false;
			chkIncludeSubDirs.Enabled = false;
			btnBrowseInputPath.Enabled = false;
			btnBrowseOutputPath.Enabled = false;
			menuItem1.Enabled = false;
			menuItem4.Enabled = false;
			menuItem10.Enabled = false;
			chkSortByType.Enabled = false;
            chkSortBySender.Enabled = false;
            chkCopyEMLtoSenderFolder.Enabled = false;
			chkScrape.Enabled = false;
			chkDoStats.Enabled = false;
			btnGo.Enabled = false;
			btnGo.Text = "Working ...";
			btnGo.Refresh();
		}
		/// <summary>
		/// Undoes ShowWorkingOn, restoring the controls and the button's normal caption.
		/// </summary>
		private void ShowWorkingOff()
		{
			txtInPath.Enabled = true;
			txtOutPath.Enabled = true;
			chkIncludeSubDirs.Enabled = true;
			btnBrowseInputPath.Enabled = true;
			btnBrowseOutputPath.Enabled = true;
			menuItem1.Enabled = true;
			menuItem4.Enabled = true;
			menuItem10.Enabled = true;
			chkSortByType.Enabled = true;
            chkSortBySender.Enabled = true;
            chkCopyEMLtoSenderFolder.Enabled = true;
            chkScrape.Enabled = true;
			chkDoStats.Enabled = true;
			btnGo.Text = "Extract Attachments Now!";
			btnGo.Enabled = true;
			btnGo.Refresh();
		}

		/// <summary>
		/// Deletes every file in the system temp folder whose name begins with "attach". Failures
		/// on a single file and failures listing the folder are both ignored.
		/// </summary>
		private void CleanupTempFolder()
		{
			try
			{
				DirectoryInfo di = new DirectoryInfo(Path.GetTempPath());
				FileInfo[] rgFiles = di.GetFiles();
				foreach(FileInfo fi in rgFiles)
				{
					if ( Path.GetFileName(fi.Name).StartsWith("attach") == true)
					{
						try
						{
							File.Delete(Path.GetTempPath() + "\\" + Path.GetFileName(fi.Name));
						}
						catch{}
					}
				}
			}
			catch{}
		}

		private void StoreToLog(string whattostore)
		{
			// Log files live in a ".emldetach" folder under the output path, created on first use.
			// Each call appends one line and closes the file. While the output folder itself is
			// missing nothing is logged, so logging never creates it.
			if (Directory.Exists(txtOutPath.Text) == false) {return;}
			if (Directory.Exists(txtOutPath.Text + "\\.emldetach\\") == false)
			{
				Directory.CreateDirectory(txtOutPath.Text + "\\.emldetach\\");
			}

			// The second argument opens the file in append mode, so the run log grows across runs.
			StreamWriter swb = new StreamWriter(txtOutPath.Text + "\\.emldetach\\emldetach-run.log", true);
			swb.WriteLine(whattostore);
			swb.Close();
		}

		/// <summary>
		/// Runs one full extraction. It saves the settings, checks the output path and then the
		/// input path, resets the counters, walks the tree and writes a summary to emldetach.log.
		/// It then clears the temp folder and, outside quiet mode, shows the summary.
		/// </summary>
		private void DoExecuteNow()
		{
			// Save Path Defaults.
			StoreRegistryValues();


			if (Directory.Exists(txtOutPath.Text) == false)
			{
				StoreToLog("Invalid Output Path :" + txtOutPath.Text);
				// In quiet mode there is no user to answer a dialog, so an invalid path only
				// closes the form. The run log lives in the output folder, so this line is lost.
				if (this.QuietMode == true) {this.Close();return;}
				MessageBox.Show("Invalid Output Path :" + txtOutPath.Text, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtOutPath.Focus();
				return;
			}
			if (Directory.Exists(txtInPath.Text) == false)
			{
				StoreToLog("Invalid Input Path :" + txtInPath.Text);
				if (this.QuietMode == true) {this.Close();return;}
				MessageBox.Show("Invalid Input Path :" + txtInPath.Text, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtInPath.Focus();
				return;
			}
			// Quiet mode leaves the controls alone because the form closes straight after the run.
			if (QuietMode == false) {ShowWorkingOn();}

			// The main loop.
			string startAt;
			string endAt;
			DirectoryInfo di;
			string endStatStr;
			// The start and end stamps use the long local date and time formats and appear in both
			// the dialog and the main log.
			startAt = DateTime.Now.ToLongDateString() + ' ' + DateTime.Now.ToLongTimeString();
			dirsRead = 0;
			filesRead = 0;
			zipsRead = 0;
			attachmentsfound = 0;
			attachmentssaved = 0;
			di = new DirectoryInfo(txtInPath.Text);
			TraverseFolder(di);
			endAt = DateTime.Now.ToLongDateString() + ' ' + DateTime.Now.ToLongTimeString();
			// Builds the dialog text now so that it holds the counters exactly as the traversal
			// left them.
			endStatStr = "emldetach is finished.\r\n\r\nBelow are some statistics of this execution.\r\n\r\nStarted "
				+ startAt + "\r\n\r\nDirectories Read  " + Convert.ToString(dirsRead)
				+ "\r\nFiles       Read  " + Convert.ToString(filesRead)
				+ "\r\nZips        Read  " + Convert.ToString(zipsRead)
				+ "\r\nAttachments Found " + Convert.ToString(attachmentsfound)
				+ "\r\nAttachments Saved " + Convert.ToString(attachmentssaved)
				+ "\r\n\r\nFor more detailed statistics, please see the logs in the View Menu\r\n\r\n"
				+ "Finished " + endAt + "\r\n\r\n";
			// The controls are enabled again before the log is written, so a failure while logging
			// cannot leave them locked.
			if (QuietMode==false) {ShowWorkingOff();}

			try
			{
				// Storing stats into log file.
				if (Directory.Exists(txtOutPath.Text + "\\.emldetach\\") == false)
				{
					Directory.CreateDirectory(txtOutPath.Text + "\\.emldetach\\");
				}

				// Appends one block per run, holding the settings used and the counters. Any I/O
				// error while writing is swallowed, and the run still finishes.
				StreamWriter swb = new StreamWriter(txtOutPath.Text + "\\.emldetach\\emldetach.log", true);

				swb.WriteLine("---------------------------------------------------------------------");
				swb.WriteLine("emldetach is finished.");
				swb.WriteLine(" ");
				swb.WriteLine("Below are some statistics of this execution.");
				swb.WriteLine(" ");
				swb.WriteLine("Started " + startAt + " ");
				swb.WriteLine(" ");
				swb.WriteLine("Input      Location " + txtInPath.Text); 
				swb.WriteLine("Output     Location " + txtOutPath.Text); 
				swb.WriteLine("Include    Sub Dirs " + chkIncludeSubDirs.Checked.ToString()); 
				swb.WriteLine("Sort By Type   Flag " + chkSortByType.Checked.ToString()); 
				swb.WriteLine("Sort By Sender Flag " + chkSortBySender.Checked.ToString()); 
				swb.WriteLine("Scrape         Flag " + chkScrape.Checked.ToString()); 
				swb.WriteLine("Stats          Flag " + chkDoStats.Checked.ToString());
				swb.WriteLine(" ");
				swb.WriteLine("Directories    Read " + Convert.ToString(dirsRead) + " ");
				swb.WriteLine("Files          Read " + Convert.ToString(filesRead) + " ");
				swb.WriteLine("Zips           Read " + Convert.ToString(zipsRead) + " ");
				swb.WriteLine("Attachments   Found " + Convert.ToString(attachmentsfound) + " ");
				swb.WriteLine("Attachments   Saved " + Convert.ToString(attachmentssaved) + " ");
				swb.WriteLine(" ");
				swb.WriteLine("Finished " + endAt + " ");
				swb.WriteLine("---------------------------------------------------------------------");

				swb.Flush();
				swb.Close();

			}
			catch{}

			CleanupTempFolder();

			// In quiet mode Form1_Load wrote the start marker and closes the form, so the end
			// marker and the summary dialog are skipped here.
			if (QuietMode == true) {return;}
			StoreToLog("Process Finished : " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString());
			StoreToLog("-------------------------------------------------------------------------------");
			MessageBox.Show(endStatStr, "Process Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Writes the start marker before DoExecuteNow checks the paths, so a rejected output path
		/// is also recorded, as long as that folder exists.
		/// </summary>
		private void btnGo_Click(object sender, System.EventArgs e)
		{
			StoreToLog("-------------------------------------------------------------------------------");
			StoreToLog("Process Started : " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString());
			DoExecuteNow();
		}

		/// <summary>
		/// Depth-first walk. It handles every file in a folder before going into its subfolders,
		/// and goes into them only while Include Sub Directories is checked. dirsRead counts a
		/// folder even when the limit makes it return at once.
		/// </summary>
		private void TraverseFolder(DirectoryInfo dir)
		{
			dirsRead++;
			if ((xbitwise == false) && (outcount >= triallimit))
			{
				return;
			}

			FileInfo [] files;
			try
			{
				// If the folder cannot be listed, the error is logged and shown, and this folder
				// and everything below it are skipped.
				files = dir.GetFiles();
			}
			catch(Exception ex)
			{
				StoreToLog("Folder Access Problem Due To:" + ex);
				if (QuietMode==false) MessageBox.Show("Folder Access Problem Due To:" + ex, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			foreach( FileInfo fi in files)
			{
				filesRead++;
				// Shows the current file name. Refresh is needed because the UI thread is busy and
				// would not repaint on its own.
				statusBar1.Text = fi.Name;
				statusBar1.Refresh();
				DoStoreAttachments(fi.DirectoryName + "\\" + fi.Name);
				// Checked after each file, so the walk stops just after the file whose attachments
				// reached the limit.
				if ((xbitwise == false) && (outcount >= (triallimit)))
				{
					break;
				}
			}

			if (this.chkIncludeSubDirs.Checked == true)
			{
				DirectoryInfo [] dirs = dir.GetDirectories();
				foreach(DirectoryInfo d in dirs)
				{
					TraverseFolder(d);
				}
			}
		}

		/// <summary>
		/// Called once at load. It makes sure the settings key exists, then copies any stored
		/// values over the controls. A value that is missing leaves the control as it is.
		/// </summary>
		private void GetRegistryValues()
		{
			Microsoft.Win32.RegistryKey parentKey;
			// The key is opened writable and the subkeys are created so the read below finds the
			// key even on a first launch. Writing under HKLM usually needs elevated rights; without
			// them the key is only read, and a missing key keeps the designer defaults.
			try
			{
				parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
				parentKey.CreateSubKey("CalneVo");
				parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\CalneVo", true);
				parentKey.CreateSubKey("emldetach");
			}
			catch{}

			// Opened read-only. It returns null when the key could not be created and was never
			// written, in which case nothing is loaded.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalneVo\emldetach");
			if (key == null) {return;}
			object regvalue;
			// Flags are stored as the strings "true" and "false". Any other stored string sets the
			// box unchecked.
			regvalue = key.GetValue(@"OutputFolder");if (null != regvalue ) this.txtOutPath.Text = regvalue.ToString();
			regvalue = key.GetValue(@"InputFolder");if (null != regvalue ) this.txtInPath.Text = regvalue.ToString();
			regvalue = key.GetValue(@"DoSubDirs");if (null != regvalue ) this.chkIncludeSubDirs.Checked = (regvalue.ToString()=="true");
			regvalue = key.GetValue(@"DoSort");if (null != regvalue ) this.chkSortByType.Checked = (regvalue.ToString()=="true");
            regvalue = key.GetValue(@"DoSortSender"); if (null != regvalue) this.chkSortBySender.Checked = (regvalue.ToString() == "true");
			regvalue = key.GetValue(@"DoScrape");if (null != regvalue ) this.chkScrape.Checked = (regvalue.ToString()=="true");
			regvalue = key.GetValue(@"DoStats");if (null != regvalue ) this.chkDoStats.Checked = (regvalue.ToString()=="true");
		}

		/// <summary>
		/// Called at the start of every run, so the paths and flags in use are the ones restored at
		/// the next launch. There is no key for Copy eml, so that box is never saved.
		/// </summary>
		private void StoreRegistryValues()
		{
			Microsoft.Win32.RegistryKey parentKey;
			// Without the rights to write under HKLM the settings are not stored, and the run goes on.
			try
			{
				parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE", true);
				parentKey.CreateSubKey("CalneVo");
				parentKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\CalneVo", true);
				parentKey.CreateSubKey("emldetach");
			
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalneVo\emldetach", true);
				key.SetValue(@"OutputFolder", this.txtOutPath.Text);
				key.SetValue(@"InputFolder", this.txtInPath.Text);
				key.SetValue(@"DoSubDirs", this.chkIncludeSubDirs.Checked ? "true": "false");
				key.SetValue(@"DoSort", this.chkSortByType.Checked ? "true": "false");
                key.SetValue(@"DoSortSender", this.chkSortBySender.Checked ? "true" : "false");
				key.SetValue(@"DoScrape", this.chkScrape.Checked ? "true": "false");
				key.SetValue(@"DoStats", this.chkDoStats.Checked ? "true": "false");
			}
			catch{}
		}

		/// <summary>
		/// Scans the parts the mail library splits out of a message body. It handles the simple
		/// parts of this level first and then recurses into each complex part. isfrom is the sender
		/// as user@domain, and thisEMLfile is the message file that may be copied next to the
		/// output.
		/// </summary>
		private void GetAttachments(string isfrom, MessageStream Part, string thisEMLfile)
		{
			foreach(MessagePartStream msg in Part.Parts.Simple)
			{
				string thisMsgType= msg.ContentType.ToString();

				// Without scraping, plain text, HTML, embedded messages and delivery or read
				// reports are skipped when their file name has no extension, so only named files
				// among them are saved. With scraping on, every simple part goes through.
				if (this.chkScrape.Checked == false)
				{
					try
					{
						if ((thisMsgType.ToLower().StartsWith("text/plain") == true) && (Path.GetExtension(msg.FileName).Length==0))
							{ continue;}
						if ((thisMsgType.ToLower().StartsWith("text/html") == true) && (Path.GetExtension(msg.FileName).Length==0))
							{ continue;}
						if ((thisMsgType.ToLower().StartsWith("message/rfc822") == true) && (Path.GetExtension(msg.FileName).Length==0))
							{ continue;}
						if ((thisMsgType.ToLower().StartsWith("message/disposition-notification") == true) && (Path.GetExtension(msg.FileName).Length==0))
							{ continue;}
						if ((thisMsgType.ToLower().StartsWith("message/delivery-status") == true) && (Path.GetExtension(msg.FileName).Length==0))
							{ continue;}
					}
					catch
					{
						continue;
					}
				}

				if (this.chkSortByType.Checked == true)
				{
					try
					{
						// An extension of 3 or 4 characters, dot included, names the folder:
						// ".pdf" gives "pdf\". Anything shorter or longer falls back to the
						// content type: a ".docx" part of type "application/msword" gives
						// "application_msword\".
						if ((Path.GetExtension(msg.FileName).Length<3) || (Path.GetExtension(msg.FileName).Length>4))
						{
							TypeFolder = ToPathSegment(thisMsgType.Replace("/","_")) + "\\";
						}
						else
						{
							TypeFolder = Path.GetExtension(msg.FileName).Replace("/","_").Replace(".","") + "\\";
						}
					}
					catch
					{
						continue;
					}
				}
				else if (this.chkSortBySender.Checked == true)
				{
					TypeFolder = ToPathSegment(isfrom) + "\\";
				}
				else {TypeFolder = "";}

				try
				{
					// When the sort folder cannot be created, for example because the name is
					// still not valid, the part goes to "other_type\" instead.
					if (Directory.Exists(txtOutPath.Text + "\\" + TypeFolder) == false) 
					{
						try{Directory.CreateDirectory(txtOutPath.Text + "\\" + TypeFolder); }
						catch{TypeFolder = "other_type\\";if (Directory.Exists(txtOutPath.Text + "\\" + TypeFolder) == false)Directory.CreateDirectory(txtOutPath.Text + "\\" + TypeFolder); }
					}
				}
				catch
				{
					continue;
				}

				// Counted before any saving. Reaching exactly triallimit shows the dialog and ends
				// this part loop; a value already past it ends the loop silently.
				outcount++;
				if ((xbitwise == false) && (outcount == triallimit)) // at limit
				{
					MessageBox.Show("Trial file count of " + Convert.ToString(triallimit - 1) + " exceeded", "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					break;
				}

				if ((xbitwise == false) && (outcount > triallimit)) // past limit
				{
					break;
				}

				// Replaces the characters that are not valid in Windows file names, and spaces,
				// with underscores, so "my report?.pdf" becomes "my_report_.pdf".
				string thisName = msg.FileName;
				thisName = thisName.Replace("\"", "_"); //some times a filename will have a quote ahead of it.
				thisName = thisName.Replace(":", "_"); 
				thisName = thisName.Replace("/", "_"); 
				thisName = thisName.Replace("\\", "_"); 
				thisName = thisName.Replace("*", "_"); 
				thisName = thisName.Replace("?", "_"); 
				thisName = thisName.Replace(" ", "_"); 	
				thisName = thisName.Replace("|", "_"); 
				
				// A part with no file name but with content is saved under a name built from its
				// type, so "message/rfc822" becomes "unknown.message.rfc822".
				if ((thisName.Length == 0) && (msg.Content.ToArray().Length>0))
				{
					try
					{
						attachmentsfound++;
						string thisFile = GetCertainFileName(txtOutPath.Text, ToPathSegment("unknown." + thisMsgType.Replace("/",".")));
						FileStream fs = new FileStream(thisFile, System.IO.FileMode.OpenOrCreate);	
						BinaryWriter w = new BinaryWriter(fs);
						w.Write(msg.Content.ToArray());
						w.Close();
						attachmentssaved++;
						
						// Copies the source message into the same sort folder, overwriting any
						// earlier copy of the same name.
						if (chkCopyEMLtoSenderFolder.Checked == true) File.Copy(thisEMLfile, txtOutPath.Text + "\\" + TypeFolder + Path.GetFileName(thisEMLfile), true);

						if (this.chkDoStats.Checked) 
						{
							this.RecordAttachmentToLog(ThisSender, ThisFriendly, TypeFolder);
						}

						// Files that look like messages are parsed again for their own
						// attachments. DoStoreAttachments then keeps only the extensions it
						// accepts, so "unknown.message.rfc822" is parsed but "unknown.text.plain"
						// is not.
						if (thisFile.ToLower().EndsWith("eml") || thisFile.ToLower().EndsWith("rfc822") || thisFile.ToLower().EndsWith("message") || thisFile.ToLower().EndsWith("email") || Path.GetExtension(thisFile.ToLower())=="" || thisFile.ToLower().EndsWith("msg"))
						{
							DoStoreAttachments(thisFile);
						}
						// Skips the named-part branch below, which could not match anyway since
						// the name is empty.
						continue;
					}
					catch
					{
						continue;
					}
				}

				if (thisName.Length>0)
				{
					try
					{
						attachmentsfound++;
						string thisFile = GetCertainFileName(txtOutPath.Text, thisName);
						FileStream fs = new FileStream(thisFile, FileMode.OpenOrCreate);
						BinaryWriter w = new BinaryWriter(fs);
						w.Write(msg.Content.ToArray());
						w.Close();
						attachmentssaved++;

						if (chkCopyEMLtoSenderFolder.Checked == true) File.Copy(thisEMLfile, txtOutPath.Text + "\\" + TypeFolder + Path.GetFileName(thisEMLfile), true);

						if (this.chkDoStats.Checked) 
						{
							this.RecordAttachmentToLog(ThisSender, ThisFriendly, TypeFolder);
						}

						// Same nested-message test as above, tried on the cleaned name instead of
						// the full output path.
						if ( (thisName.ToLower().EndsWith("eml")) || (thisName.ToLower().EndsWith("rfc822")) || (thisName.ToLower().EndsWith("message")) || (thisName.ToLower().EndsWith("email")) || (Path.GetExtension(thisName.ToLower())=="") || (thisName.ToLower().EndsWith("msg"))
				) 
						{
							DoStoreAttachments(thisFile);
						}

					}
					catch(Exception ex)
					{
						StoreToLog("Error during attachment extraction:" + ex);
						if (QuietMode==false) MessageBox.Show("Error during attachment extraction:" + ex);
					}
				}
			}//end 'loop for simple parts

			// Complex parts hold their own parts, so each one is handled by a recursive call with
			// the same sender and source file.
			if (Part.Parts.Complex.Count>0)
			{
				//than GetAttachments for each complex part
				foreach(MessageStream msgs in Part.Parts.Complex)
				{
					GetAttachments(isfrom, msgs, thisEMLfile);
				}
			}
		}

		/// <summary>
		/// Adds one to the count for a sender and type pair in sendertype.log. The method copies
		/// the log to a work file, changing or adding one row, then puts the work file in place of
		/// the log. A failure shows a dialog even in quiet mode.
		/// </summary>
		private void RecordSenderType(string thissender, string thisfriendly, string thistype)
		{

			bool found = false;
			int count = 0;
			
			try
			{
				if (Directory.Exists(txtOutPath.Text + "\\.emldetach\\") == false)
				{
					Directory.CreateDirectory(txtOutPath.Text + "\\.emldetach\\");
				}

				// Reading
				// text storage format - [sender1, friendly2, type3, count4]
				FileStream fsr = new FileStream(txtOutPath.Text + "\\.emldetach\\sendertype.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				StreamReader sra = new StreamReader(fsr);

				// Writing to temp file.
				StreamWriter swb = new StreamWriter(txtOutPath.Text + "\\.emldetach\\sendertype.work.log", false);

				while (sra.Peek() >= 0)
				{
					string thisLine = sra.ReadLine();

					// The prefix test is only a quick filter. The exact match on the split sender
					// and type fields decides whether this row is the one to update.
					if (thisLine.StartsWith(thissender) == true)
					{
						string[] parts = thisLine.Split(new char[]{','});
						if (parts.Length ==4)
						{
							if (parts[0].Equals(thissender) && parts[2].Equals(thistype))
							{
								found = true;
								count = Convert.ToInt16(parts[3]) + 1;
								swb.WriteLine(thissender + "," + thisfriendly + "," + thistype + "," + Convert.ToString(count));
							}
							else
							{
								swb.WriteLine(thisLine);
							}
						}
					}
					else
					{
						swb.WriteLine(thisLine);
					}
				}

				// No row matched, so a new one is added with a count of 1.
				if (found == false)
				{
					count = 1;
					swb.WriteLine(thissender + "," + thisfriendly + "," + thistype + "," + Convert.ToString(count));
				}

				swb.Flush();
				// Both files must be closed before the old log can be deleted and the work file
				// renamed over it.
				swb.Close();
				sra.Close();
				File.Delete(txtOutPath.Text + "\\.emldetach\\sendertype.log");
				File.Move(txtOutPath.Text + "\\.emldetach\\sendertype.work.log", txtOutPath.Text + "\\.emldetach\\sendertype.log");
				
			}
			catch(Exception e)
			{
				MessageBox.Show("problem with log:" + e, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}



		/// <summary>
		/// Same read, rewrite and replace cycle as RecordSenderType, on sender.log, with rows of
		/// the form sender,count.
		/// </summary>
		private void RecordSender(string thissender, string thisfriendly, string thistype)
		{

			bool found = false;
			int count = 0;
			
			try
			{
				if (Directory.Exists(txtOutPath.Text + "\\.emldetach\\") == false)
				{
					Directory.CreateDirectory(txtOutPath.Text + "\\.emldetach\\");
				}

				// Reading
				// text storage format - [sender1, count2]
				FileStream fsr = new FileStream(txtOutPath.Text + "\\.emldetach\\sender.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				StreamReader sra = new StreamReader(fsr);

				// Writing to temp file.
				StreamWriter swb = new StreamWriter(txtOutPath.Text + "\\.emldetach\\sender.work.log", false);

				while (sra.Peek() >= 0)
				{
					string thisLine = sra.ReadLine();

					if (thisLine.StartsWith(thissender) == true)
					{
						string[] parts = thisLine.Split(new char[]{','});
						if (parts.Length ==2)
						{
							if (parts[0].Equals(thissender))
							{
								found = true;
								count = Convert.ToInt16(parts[1]) + 1;
								swb.WriteLine(thissender + "," + Convert.ToString(count));
							}
							else
							{
								swb.WriteLine(thisLine);
							}
						}
					}
					else
					{
						swb.WriteLine(thisLine);
					}
				}

				if (found == false)
				{
					count = 1;
					swb.WriteLine(thissender + "," + Convert.ToString(count));
				}

				swb.Flush();
				swb.Close();
				sra.Close();
				File.Delete(txtOutPath.Text + "\\.emldetach\\sender.log");
				File.Move(txtOutPath.Text + "\\.emldetach\\sender.work.log", txtOutPath.Text + "\\.emldetach\\sender.log");
				
			}
			catch(Exception e)
			{
				MessageBox.Show("problem with log:" + e, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}



		/// <summary>
		/// Same cycle on type.log, keyed by the type folder name, with rows of the form type,count.
		/// </summary>
		private void RecordType(string thissender, string thisfriendly, string thistype)
		{

			bool found = false;
			int count = 0;
			
			try
			{
				if (Directory.Exists(txtOutPath.Text + "\\.emldetach\\") == false)
				{
					Directory.CreateDirectory(txtOutPath.Text + "\\.emldetach\\");
				}

				// Reading
				// text storage format - [type1, count2]
				FileStream fsr = new FileStream(txtOutPath.Text + "\\.emldetach\\type.log", FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
				StreamReader sra = new StreamReader(fsr);

				// Writing to temp file.
				StreamWriter swb = new StreamWriter(txtOutPath.Text + "\\.emldetach\\type.work.log", false);

				while (sra.Peek() >= 0)
				{
					string thisLine = sra.ReadLine();

					if (thisLine.StartsWith(thistype) == true)
					{
						string[] parts = thisLine.Split(new char[]{','});
						if (parts.Length ==2)
						{
							if (parts[0].Equals(thistype))
							{
								found = true;
								count = Convert.ToInt16(parts[1]) + 1;
								swb.WriteLine(thistype + "," + Convert.ToString(count));
							}
							else
							{
								swb.WriteLine(thisLine);
							}
						}
					}
					else
					{
						swb.WriteLine(thisLine);
					}
				}

				if (found == false)
				{
					count = 1;
					swb.WriteLine(thistype + "," + Convert.ToString(count));
				}

				swb.Flush();
				swb.Close();
				sra.Close();
				File.Delete(txtOutPath.Text + "\\.emldetach\\type.log");
				File.Move(txtOutPath.Text + "\\.emldetach\\type.work.log", txtOutPath.Text + "\\.emldetach\\type.log");
				
			}
			catch(Exception e)
			{
				MessageBox.Show("problem with log:" + e, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}


		/// <summary>
		/// Updates all three statistics logs for one saved attachment. Each update rewrites its
		/// whole file, so the work per attachment grows with the number of distinct rows.
		/// </summary>
		private void RecordAttachmentToLog(string thissender, string thisfriendly, string thistype)
		{
			// path: text storage format - [sender1, friendly2, type3, count4], [sender1, count2], [type1, count2]

			//if thissender has a comma, replace it with a semicolon.
			thissender = thissender.Replace(",",";");
			thisfriendly = thisfriendly.Replace(",",";");
			thistype = thistype.Replace(",",";");
			// Turns the folder "pdf\" into the type "pdf". When no sorting is on, TypeFolder is
			// empty and the type is logged as empty.
			thistype = thistype.Replace("\\", ""); // remove the last back slash from a directory name.

			// The three updates are independent, so one that fails shows its dialog and the other
			// two still run.
			RecordSenderType(thissender, thisfriendly, thistype);
			RecordSender(thissender, thisfriendly, thistype);
			RecordType(thissender, thisfriendly, thistype);
		}



		/// <summary>
		/// Handles one file by its extension. Zips are unpacked and each entry is fed back in;
		/// message-like files are parsed and their attachments and body parts saved; every other
		/// file is ignored.
		/// </summary>
		private void DoStoreAttachments(string thisEMLfile)
		{
			// - ignore other files.
			string thisFileType;
			try
			{
				// An exception here returns at once, so a bad path is skipped quietly.
				thisFileType = Path.GetExtension(thisEMLfile).ToLower();
			}
			catch{return;}
			// ? it's a zip.
			if ( thisFileType.EndsWith("zip") )
			{
				// - extract to a temp folder.
				// - get all files in this temp folder, and run them thru again.
				// - cleanup.
				string tempdir;
				Dart.PowerTCP.Zip.Archive zipA;
				string tempFile;
				try
				{
					zipsRead++;
					// GetTempFileName creates an empty file only to get a unique name. That file
					// is deleted, and the name is used for a fresh folder under
					// emldetach_zip_work.
					zipA = new Dart.PowerTCP.Zip.Archive();
					tempFile = Path.GetTempFileName();
					File.Delete(tempFile);
					tempdir = Path.GetTempPath() + "\\emldetach_zip_work\\" + Path.GetFileNameWithoutExtension(tempFile) + "_dir\\";
					if (Directory.Exists(tempdir) == false)
					{
						Directory.CreateDirectory(tempdir);
					}
					// Entries are unpacked flat, without their folder paths, so entries with the
					// same name in different zip folders end up on one path.
					zipA.PreservePath = false;
					zipA.QuickUnzip(thisEMLfile, tempdir);
				}
				catch (Exception e)
				{
					StoreToLog("Found problematic zip file due to:" + e);
					if (QuietMode==false) MessageBox.Show("Found problematic zip file due to:" + e, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				DirectoryInfo di = new DirectoryInfo(tempdir);
				FileInfo [] files  = di.GetFiles();
				// Each entry is processed and then deleted. A zip inside a zip recurses through
				// this same branch into its own temp folder.
				foreach (FileInfo fil in files)
				{
					statusBar1.Text = fil.Name;
					statusBar1.Refresh();
					DoStoreAttachments(fil.DirectoryName + "\\" + fil.Name);
					try {File.Delete(fil.DirectoryName + "\\" + fil.Name);}catch{}
				}
				try 
				{
					// Directory.Delete without recursion succeeds only once the folder is empty;
					// otherwise the error is ignored.
					Directory.Delete(tempdir);
				}
				catch
				{}
				return;
			}

			// ? not an eml, or an msg (which is just another eml but with a different extension from a Microsoft email client)
			if ( (thisFileType.EndsWith("txt")==false) && (thisFileType.EndsWith("eml")==false) && (thisFileType.EndsWith("rfc822")==false) &&
				(thisFileType.EndsWith("message")==false) && (thisFileType.EndsWith("email")==false) && (thisFileType.EndsWith("msg")==false))
			{
				return;
			}

			// --- for each file
			string thisATTName;
			FileStream fs;
			try
			{
				// Read-only access lets files marked read-only be parsed. An open failure is
				// logged and the file is skipped.
				fs = new FileStream(thisEMLfile, System.IO.FileMode.Open, FileAccess.Read);
			}
			catch(Exception ex)
			{
				StoreToLog("Message File Access Problem Due To:" + ex);
				if (QuietMode==false) MessageBox.Show("Message File Access Problem Due To:" + ex, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			
			MessageStream ms = null;

			try
			{
				// The message is parsed from the open stream, then the stream is closed, so the
				// file is not kept open during extraction.
				ms = new MessageStream(fs);
			}
			catch(Exception ex)
			{
				StoreToLog("Attachment Detection Failure Due To:" + ex);
				if (QuietMode==false) MessageBox.Show("Attachment Detection Failure Due To:" + ex, "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				fs.Close();
				return;
			}
			try
			{
				fs.Close();
			}
			catch{}
			
			// --- - if it has no content type, and no attachments, ignore
			try
			{
				// No content type and no attachments means nothing to extract. An exception while
				// checking also skips the file.
				if ((ms.ContentType.Length == 0)&&(ms.Attachments.Count < 1)) {return;}
			}
			catch 
			{
				return;
			}


			// --- - else if it has no parts and no attachments, ignore
			try
			{
				if ((ms.Parts.Count==0)&&(ms.Attachments.Count < 1)) {return;}
			}
			catch 
			{
				return;
			}
			
			// --- - else look at its interior boundary parts and extract from them from both simple and complex parts
			

			if (chkDoStats.Checked == true)
			{
				// Kept in fields so RecordAttachmentToLog can attribute every file saved from this
				// message, including those found later by GetAttachments.
				ThisFriendly = ms.From.Friendly;
				ThisSender   = ms.From.Address;
				ThisDomain   = ms.From.Domain;
			}

			try
			{
				// first we do the attachments from attachment section file does.
				foreach(AttachmentStream msg in ms.Attachments )
				{
					// Counted at the top of each pass, even when the folder step skips the
					// attachment.
					outcount++;
					thisATTName = msg.FileName;

					thisATTName = thisATTName.Replace("\"", "_"); //some times a filename will have a quote ahead of it.
					thisATTName = thisATTName.Replace(":", "_"); 
					thisATTName = thisATTName.Replace("/", "_"); 
					thisATTName = thisATTName.Replace("\\", "_"); 
					thisATTName = thisATTName.Replace("*", "_"); 
					thisATTName = thisATTName.Replace("?", "_"); 
					thisATTName = thisATTName.Replace(" ", "_"); 	
					thisATTName = thisATTName.Replace("|", "_"); 


					//check if we need to reset the output dir.
					if (chkSortByType.Checked == true)
					{
						try
						{
							// Same 3-to-4-character extension rule as in GetAttachments, but a
							// name that fails the rule goes to "unknown\" rather than to a
							// content-type folder.
							if ((Path.GetExtension(thisATTName).Length<3) || (Path.GetExtension(thisATTName).Length>4))
							{
								TypeFolder = "unknown\\";
							}
							else
							{
								TypeFolder = Path.GetExtension(thisATTName).Replace("/","_").Replace(".","") + "\\";
							}
						}
						catch
						{
							continue;
						}
					}
					else if (chkSortBySender.Checked == true)
					{
						TypeFolder = ToPathSegment(ms.From.User.ToString() + "@" + ms.From.Domain.ToString()) + "\\";
					}
					else {TypeFolder = "";}


					if (Directory.Exists(txtOutPath.Text + "\\" + TypeFolder) == false) 
					{
						try{Directory.CreateDirectory(txtOutPath.Text + "\\" + TypeFolder); }
						catch{TypeFolder = "other_type\\";if (Directory.Exists(txtOutPath.Text + "\\" + TypeFolder) == false)Directory.CreateDirectory(txtOutPath.Text + "\\" + TypeFolder); }
					}


					if (xbitwise == false) 
					{	
						// this version is restricted to the trial count of attachments
						if (outcount == triallimit) // at limit
						{
							MessageBox.Show("Trial file count of " + Convert.ToString(triallimit - 1) + " exceeded", "Error Found", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							break;
						}

						if (outcount > triallimit) // past limit
						{
							break;
						}
					}
					attachmentsfound++;
					// Reads the TypeFolder chosen above, so the new name is unique inside that
					// folder.
					string thisATTFile = GetCertainFileName(txtOutPath.Text, thisATTName);
					msg.Save(thisATTFile);
					attachmentssaved++;
					if (chkCopyEMLtoSenderFolder.Checked == true) File.Copy(thisEMLfile, txtOutPath.Text + "\\" + TypeFolder + Path.GetFileName(thisEMLfile), true);
					if (this.chkDoStats.Checked) 
					{
						this.RecordAttachmentToLog(ThisSender, ThisFriendly, TypeFolder);
					}
					// Attachments that are messages themselves are parsed in turn. Their
					// attachments count toward the same outcount and limit.
					if ( (thisATTName.ToLower().EndsWith("eml")) || (thisATTName.ToLower().EndsWith("rfc822")) || (thisATTName.ToLower().EndsWith("message")) 
						|| (thisATTName.ToLower().EndsWith("email")) || (Path.GetExtension(thisATTName.ToLower())=="") || (thisATTName.ToLower().EndsWith("msg"))) 
					{
						DoStoreAttachments(thisATTFile);
					}
				}
			}
			catch(Exception ex)
			{
				StoreToLog("Problem encountered while extracting an attachment:" + ex);
				if (QuietMode==false) MessageBox.Show("Problem encountered while extracting an attachment:" + ex);
				return;
			}

			// now we do the stuff that was in the body - which belongs in the attachment section - but isn't!
			// --- - go thru each section of the complex and simple parts - and write each of those files out too
			GetAttachments(ms.From.User.ToString() + "@" + ms.From.Domain.ToString(), ms, thisEMLfile);
		}

		/// <summary>
		/// Makes a string usable as one folder or file name. Each character that is invalid in a
		/// file name becomes '_'. A name made only of dots and spaces, such as "..", has its dots
		/// turned into underscores, giving "__", so it cannot name the current or parent folder.
		/// </summary>
		private static string ToPathSegment(string name)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			if (name.Trim('.', ' ').Length == 0)
			{
				name = name.Replace('.', '_');
			}
			return name;
		}

		/// <summary>
		/// Returns a full path under outpath and the current TypeFolder that does not yet exist. If
		/// "report.pdf" is taken, it tries "report(1).pdf", then "report(2).pdf", and so on. Any
		/// exception falls back to "invalid.file" in the output root.
		/// </summary>
		private string GetCertainFileName(string outpath, string filename)
		{
			try
			{
				if (File.Exists(outpath + "\\" +  TypeFolder + filename))
				{
					int cntC = 1;
					while (true)
					{
						string tryone = outpath + "\\" +  TypeFolder +Path.GetFileNameWithoutExtension(filename) + "(" + cntC + ")" + Path.GetExtension(filename);
						if (File.Exists(tryone) == false)
						{
							return tryone;
						}
						else
						{
							cntC = cntC + 1; // increment to try again
						}
					}
				}
				else
				{
					return outpath + "\\" + TypeFolder +filename;
				}
			}
			catch
			{
				return outpath + "\\invalid.file";
			}
		}

		/// <summary>
		/// The chosen folder gets a trailing backslash, matching the form of the default paths.
		/// </summary>
		private void btnBrowseInputPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
			folderBrowserDialog1.Description = "Please Select the Folder that contains your email files";
			folderBrowserDialog1.SelectedPath = this.txtInPath.Text;
			folderBrowserDialog1.ShowNewFolderButton = true;
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK) 
			{this.txtInPath.Text = folderBrowserDialog1.SelectedPath + "\\";}
		}

		/// <summary>
		/// Same as the input browser, for the output folder.
		/// </summary>
		private void btnBrowseOutputPath_Click(object sender, System.EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog1 = new FolderBrowserDialog();
			folderBrowserDialog1.Description = "Please Select a Folder To Store your Extracted Output";
			folderBrowserDialog1.SelectedPath = this.txtOutPath.Text;
			folderBrowserDialog1.ShowNewFolderButton = true;
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK) 
			{this.txtOutPath.Text = folderBrowserDialog1.SelectedPath + "\\";}
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			OpenOnDesktop("http://CalneVo.com/emldetach.html");
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			OpenOnDesktop("https://www.regnow.com/softsell/nph-softsell.cgi?item=12982-16");
		}

		private void OpenOnDesktop(string target)
		{
			// Mono does not pass a file, folder or web page on to the desktop, so on Unix the target
			// goes to xdg-open, its backslashes turned into the slashes of a Unix path.
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				System.Diagnostics.Process.Start("xdg-open", "\"" + target.Replace("\\", "/") + "\"");
			}
			else
			{
				System.Diagnostics.Process.Start(target);
			}
		}

		/// <summary>
		/// Startup order matters: the title is set, stored settings are loaded, then command-line
		/// switches override them, and only after that can an automatic run start. Of switches that
		/// conflict, the later one on the command line wins.
		/// </summary>
		private void Form1_Load(object sender, System.EventArgs e)
		{
			string currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

			outcount = 0; 
			if (xbitwise == true)
			{
				this.menuItem3.Visible = false;
				this.Text = "emldetach Registered Version " + currentVersion;
			}
			else
			{
				this.Text = "emldetach Trial Version " + currentVersion ;
			}

			GetRegistryValues();

			//Command Line Switches
			string[] argslist = Environment.GetCommandLineArgs();
			// The first entry is the program path itself. It starts with none of the switches, so
			// scanning it does nothing.
			for (int i = 0; i < argslist.Length; i++)
			{
				// Switches are matched by lowercase prefix, so "-StatsOff" is accepted and any
				// argument starting with "-h" shows the help.
				if (argslist[i].ToLower().StartsWith("-statsoff") == true)
				{
					this.chkDoStats.Checked = false;
				}
				else if (argslist[i].ToLower().StartsWith("-statson") == true)
				{
					this.chkDoStats.Checked = true;
				}
				else if (argslist[i].ToLower().StartsWith("-scrapeoff") == true)
				{
					this.chkScrape.Checked = false;
				}
				else if (argslist[i].ToLower().StartsWith("-scrapeon") == true)
				{
					this.chkScrape.Checked = true;
				}
				else if (argslist[i].ToLower().StartsWith("-sortoff") == true)
				{
					this.chkSortByType.Checked = false;
				}
				else if (argslist[i].ToLower().StartsWith("-sorton") == true)
				{
					// The two sort modes exclude each other, so turning one on turns the other
					// off.
					this.chkSortByType.Checked = true;
					this.chkSortBySender.Checked = false;
				}
                else if (argslist[i].ToLower().StartsWith("-sortsenderon") == true)
                {
                    this.chkSortBySender.Checked = true;
                    this.chkSortByType.Checked = false;
                }
                else if (argslist[i].ToLower().StartsWith("-sortsenderoff") == true)
                {
                    this.chkSortBySender.Checked = false;
                }
				else if (argslist[i].ToLower().StartsWith("-subdirsoff") == true)
				{
					this.chkIncludeSubDirs.Checked = false;
				}
				else if (argslist[i].ToLower().StartsWith("-subdirson") == true)
				{
					this.chkIncludeSubDirs.Checked = true;
				}
				else if (argslist[i].ToLower().StartsWith("-h") == true)
				{
					// Close during Load ends the form before it is shown, but the loop still reads
					// the rest of the arguments.
					this.About();this.Close();
				}
				else if (argslist[i].ToLower().StartsWith("-autorun") == true)
				{
					QuietMode = true;
				}

				else if (argslist[i].ToLower().StartsWith("-inpath=") == true)
				{
					try
					{
						// Keeps everything after the 8-character "-inpath=" prefix, so
						// "-inpath=C:\mail\" sets "C:\mail\".
						this.txtInPath.Text = argslist[i].Substring(8,(argslist[i].Length - 8));
					}
					catch
					{
						MessageBox.Show("Invalid sytax on -inpath command line option.\n sytax is: emldetach -inpath=\"{path}\\\"\n Where {path} is a valid windows path." , "Command Line Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.Close();
					}

					if (Directory.Exists(this.txtInPath.Text) == false)
					{
						MessageBox.Show("Invalid Input path called for from command line:\n" + this.txtInPath.Text, "Command Line Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.Close();
					}
				}
				else if (argslist[i].ToLower().StartsWith("-outpath=") == true)
				{
					try
					{
						// Same as for -inpath, after the 9-character "-outpath=" prefix.
						this.txtOutPath.Text = argslist[i].Substring(9,(argslist[i].Length - 9));
					}
					catch
					{
						MessageBox.Show("Invalid sytax on -outpath command line option.\n sytax is: emldetach -outpath=\"{path}\\\"\n Where {path} is a valid windows path." , "Command Line Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.Close();
					}

					if (Directory.Exists(this.txtOutPath.Text) == false)
					{
						MessageBox.Show("Invalid Output path called for from command line:\n" + this.txtOutPath.Text, "Command Line Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						this.Close();
					}
				}
			}

			// An automatic run logs its start marker here, since btnGo_Click is not used, then
			// closes the form when the run ends.
			if (QuietMode == true)
			{
				StoreToLog("-------------------------------------------------------------------------------");
				StoreToLog("Process Started : " + System.DateTime.Now.ToLongDateString() + " " + System.DateTime.Now.ToLongTimeString());
				DoExecuteNow();
				this.Close();
			}

			// A Close above leaves the form disposed before it is shown. Mono would still attach
			// the menu to it and crash, so the menu is dropped.
			if (this.IsDisposed == true) {this.Menu = null;}
		}

		/// <summary>
		/// Shows the path in red while the folder does not exist, as a warning before a run is
		/// started.
		/// </summary>
		private void txtInPath_TextChanged(object sender, System.EventArgs e)
		{
			if (Directory.Exists(txtInPath.Text) == false)
			{
				txtInPath.ForeColor = Color.Red;
			}
			else
			{
				txtInPath.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Same red warning for the output folder.
		/// </summary>
		private void txtOutPath_TextChanged(object sender, System.EventArgs e)
		{
			if (Directory.Exists(txtOutPath.Text) == false)
			{
				txtOutPath.ForeColor = Color.Red;
			}
			else
			{
				txtOutPath.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Opens the output folder in the desktop's file browser.
		/// </summary>
		private void menuItem5_Click(object sender, System.EventArgs e)
		{
			OpenOnDesktop(txtOutPath.Text);
		}

		/// <summary>
		/// Each View log item opens its file from the ".emldetach" folder of the current output
		/// path, or reports that the file is missing there.
		/// </summary>
		private void menuItem6_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtOutPath.Text + "\\.emldetach\\emldetach.log") == true)
			{
				OpenOnDesktop(txtOutPath.Text + "\\.emldetach\\emldetach.log");
			}
			else
			{
				MessageBox.Show("No Main Log file exists at this output location." , "File Location Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void menuItem7_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtOutPath.Text + "\\.emldetach\\sender.log") == true)
			{
				OpenOnDesktop(txtOutPath.Text + "\\.emldetach\\sender.log");
			}
			else
			{
				MessageBox.Show("No Sender Log file exists at this output location." , "File Location Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtOutPath.Text + "\\.emldetach\\type.log") == true)
			{
				OpenOnDesktop(txtOutPath.Text + "\\.emldetach\\type.log");
			}
			else
			{
				MessageBox.Show("No Type Log file exists at this output location." , "File Location Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtOutPath.Text + "\\.emldetach\\sendertype.log") == true)
			{
				OpenOnDesktop(txtOutPath.Text + "\\.emldetach\\sendertype.log");
			}
			else
			{
				MessageBox.Show("No Sender+Type Log file exists at this output location." , "File Location Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void menuItem11_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			this.About();
		}
		/// <summary>
		/// Shows the assembly name and version, the current year and the command-line switches that
		/// Form1_Load accepts.
		/// </summary>
		private void About()
		{
			string appname = Assembly.GetExecutingAssembly().GetName().Name;
			string currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string year = System.DateTime.Now.Year.ToString();

			MessageBox.Show(appname + "\n\r\n\rVersion " + currentVersion
				+ "\n\r\n\rCopyright: " + year
				+ "\n\r\n\rCommand Line Syntax: emldetach [options]"
				+ "\n\rOptions:"
				+ "\n\r\t-H (show this help)"
				+ "\n\r\t-sorton (Sort Attachments into folders by type on)"
				+ "\n\r\t-sortoff (Sort Attachments into folders by type off)"
				+ "\n\r\t-sortsenderon (Sort Attachments into folders by sender on)"
				+ "\n\r\t-sortsenderoff (Sort Attachments into folders by sender off)"
				+ "\n\r\t-statson (statistics on)"
				+ "\n\r\t-statsoff (statistics off)"
				+ "\n\r\t-scrapeon (Extract extra information - slower but recommended)"
				+ "\n\r\t-scrapeoff (Extract extra information - off)"
				+ "\n\r\t-subdirson (Include Sub Directories On)"
				+ "\n\r\t-subdirsoff (Include Sub Directories Off)"
				+ "\n\r\t-autorun (execute immediately)"
				+ "\n\r\t-inpath=\"c:\\input\\\\\"" 
				+ "\n\r\t-outpath=\"c:\\output\\\\\""
				+ "\n\r"
				, "About", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// The "Error Log" is the run log written by StoreToLog.
		/// </summary>
		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			if (File.Exists(txtOutPath.Text + "\\.emldetach\\emldetach-run.log") == true)
			{
				OpenOnDesktop(txtOutPath.Text + "\\.emldetach\\emldetach-run.log");
			}
			else
			{
				MessageBox.Show("No Error Log file exists at this output location." , "File Location Failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Checking either sort box unchecks the other, so at most one sort mode is on at a time.
		/// Both may be off, in which case files go to the output root.
		/// </summary>
		private void chkSortByType_CheckedChanged(object sender, EventArgs e)
		{
			if (this.chkSortByType.Checked == true)
				this.chkSortBySender.Checked = false;
		}

		private void chkSortBySender_CheckedChanged(object sender, EventArgs e)
		{
			if (this.chkSortBySender.Checked == true)
				this.chkSortByType.Checked = false;
		}
	}
}
