/*
 * Hosts a settings window that shows the state of the dorvedorTime service, the sync interval in
 * hours and the results of the last clock synchronization, all read from two config files.
 * LoadData fills the labels and is called from OnLoad, from timer1 every 2000 ms, and after each
 * manual sync or save. timer2 fires once, 6000 ms after load, to start Update.exe silently. The
 * Live Update button instead shows a Status form, starts Update.exe and enables timer3 to close
 * that form. State shared with the rest of the program goes through static AppUtilities fields:
 * the loaded flag, the two live-update flags and an IO error counter.
 */
namespace quameTor
{
    using System;
    using System.Windows.Forms;
    using System.Timers;
    using Galsalia.Configuration;
    using Timer = System.Windows.Forms.Timer;
    
    /// <summary>
    /// This form is used to perform syncronizations and
    /// configure settings and review results.
    /// </summary>
    public class Options : System.Windows.Forms.Form
    {
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox grpSyncSettings;
        /// <summary>
        /// Sync interval in hours, limited by the designer to 1 through 8760 (365 days) with a
        /// default of 24; butSave_Click writes its value to both config stores.
        /// </summary>
        private System.Windows.Forms.NumericUpDown numericUpDown1;
        private System.Windows.Forms.Button butLiveUpdate;
        private System.Windows.Forms.Button butSave;
        private System.Windows.Forms.Button butSyncNow;
        /// <summary>
        /// Created enabled with a 2000 ms interval, so LoadData reruns every two seconds while the
        /// form is open; LoadData's handlers turn it off after repeated IO errors or other
        /// failures.
        /// </summary>
        private Timer timer1;
        /// <summary>
        /// Value label for the next sync time; LoadData also reuses it to show bracketed localized
        /// text when a config file is missing or malformed.
        /// </summary>
        private System.Windows.Forms.Label txtNextUpdate;
        private System.Windows.Forms.Label lblNextUpdate;
        private System.Windows.Forms.Label lblFrequencyTime;
        private System.Windows.Forms.GroupBox grpSystemClock;
        private System.Windows.Forms.Label lblLastUpdate;
        private System.Windows.Forms.Label lblBeforeChange;
        private System.Windows.Forms.Label lblDateDiff;
        private System.Windows.Forms.Label txtLastUpdate;
        private System.Windows.Forms.Label txtBeforeChange;
        private System.Windows.Forms.Label txtAfterChange;
        private System.Windows.Forms.Label txtDateDiff;
        private System.Windows.Forms.Label lblAfterChange;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Skins only this form (SkinAllForm is false), loading its skin stream from the form's
        /// resources.
        /// </summary>
        private Sunisoft.IrisSkin.SkinEngine skinEngine1;
        /// <summary>
        /// Holds the designer's English tips until SetLanguage replaces them with localized text.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip1;
        
        /// <summary>
        /// class constructor
        /// </summary>
        public Options()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }
        
        /// <summary>
        /// This method is required for Windows Forms designer support - do not modify code.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Options));
            groupBox1 = new System.Windows.Forms.GroupBox();
            butSyncNow = new System.Windows.Forms.Button();
            butLiveUpdate = new System.Windows.Forms.Button();
            grpSystemClock = new System.Windows.Forms.GroupBox();
            txtDateDiff = new System.Windows.Forms.Label();
            txtAfterChange = new System.Windows.Forms.Label();
            txtBeforeChange = new System.Windows.Forms.Label();
            txtLastUpdate = new System.Windows.Forms.Label();
            lblDateDiff = new System.Windows.Forms.Label();
            lblAfterChange = new System.Windows.Forms.Label();
            lblBeforeChange = new System.Windows.Forms.Label();
            lblLastUpdate = new System.Windows.Forms.Label();
            grpSyncSettings = new System.Windows.Forms.GroupBox();
            numericUpDown1 = new System.Windows.Forms.NumericUpDown();
            txtNextUpdate = new System.Windows.Forms.Label();
            lblFrequencyTime = new System.Windows.Forms.Label();
            lblNextUpdate = new System.Windows.Forms.Label();
            butSave = new System.Windows.Forms.Button();
            timer1 = new System.Windows.Forms.Timer(components);
            timer2 = new System.Windows.Forms.Timer(components);
            timer3 = new System.Timers.Timer();
            skinEngine1 = new Sunisoft.IrisSkin.SkinEngine(((System.ComponentModel.Component)(this)));
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            groupBox1.SuspendLayout();
            grpSystemClock.SuspendLayout();
            grpSyncSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(numericUpDown1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(timer3)).BeginInit();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(butSyncNow);
            groupBox1.Controls.Add(butLiveUpdate);
            groupBox1.Controls.Add(grpSystemClock);
            groupBox1.Controls.Add(grpSyncSettings);
            groupBox1.Location = new System.Drawing.Point(8, 8);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(424, 312);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            // 
            // butSyncNow
            // 
            butSyncNow.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            butSyncNow.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            butSyncNow.ForeColor = System.Drawing.Color.White;
            butSyncNow.Location = new System.Drawing.Point(120, 272);
            butSyncNow.Name = "butSyncNow";
            butSyncNow.Size = new System.Drawing.Size(144, 23);
            butSyncNow.TabIndex = 3;
            butSyncNow.Text = "Syncronize Now";
            toolTip1.SetToolTip(butSyncNow, "Synchronize with a NIST time server now.");
            butSyncNow.Click += new System.EventHandler(this.butSyncNow_Click);
            // 
            // butLiveUpdate
            // 
            butLiveUpdate.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            butLiveUpdate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            butLiveUpdate.ForeColor = System.Drawing.Color.White;
            butLiveUpdate.Location = new System.Drawing.Point(272, 272);
            butLiveUpdate.Name = "butLiveUpdate";
            butLiveUpdate.Size = new System.Drawing.Size(144, 23);
            butLiveUpdate.TabIndex = 2;
            butLiveUpdate.Text = "Live Update";
            toolTip1.SetToolTip(butLiveUpdate, "Check for available updates.");
            butLiveUpdate.Click += new System.EventHandler(this.butLiveUpdate_Click);
            // 
            // grpSystemClock
            // 
            grpSystemClock.Controls.Add(txtDateDiff);
            grpSystemClock.Controls.Add(txtAfterChange);
            grpSystemClock.Controls.Add(txtBeforeChange);
            grpSystemClock.Controls.Add(txtLastUpdate);
            grpSystemClock.Controls.Add(lblDateDiff);
            grpSystemClock.Controls.Add(lblAfterChange);
            grpSystemClock.Controls.Add(lblBeforeChange);
            grpSystemClock.Controls.Add(lblLastUpdate);
            grpSystemClock.Location = new System.Drawing.Point(8, 120);
            grpSystemClock.Name = "grpSystemClock";
            grpSystemClock.Size = new System.Drawing.Size(408, 136);
            grpSystemClock.TabIndex = 1;
            grpSystemClock.TabStop = false;
            grpSystemClock.Text = " System Clock - Universal Time";
            // 
            // txtDateDiff
            // 
            txtDateDiff.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            txtDateDiff.ForeColor = System.Drawing.Color.RoyalBlue;
            txtDateDiff.Location = new System.Drawing.Point(192, 104);
            txtDateDiff.Name = "txtDateDiff";
            txtDateDiff.Size = new System.Drawing.Size(208, 17);
            txtDateDiff.TabIndex = 13;
            toolTip1.SetToolTip(txtDateDiff, "The time difference between the Universal Coordinated Time (UTC) Before and After system time. (hh:mm:ss:ms)");
            // 
            // txtAfterChange
            // 
            txtAfterChange.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            txtAfterChange.ForeColor = System.Drawing.Color.RoyalBlue;
            txtAfterChange.Location = new System.Drawing.Point(192, 80);
            txtAfterChange.Name = "txtAfterChange";
            txtAfterChange.Size = new System.Drawing.Size(208, 17);
            txtAfterChange.TabIndex = 12;
            toolTip1.SetToolTip(txtAfterChange, "(UTC time) The system clock Universal Coordinated Time after changes were applied.");
            // 
            // txtBeforeChange
            // 
            txtBeforeChange.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            txtBeforeChange.ForeColor = System.Drawing.Color.RoyalBlue;
            txtBeforeChange.Location = new System.Drawing.Point(192, 56);
            txtBeforeChange.Name = "txtBeforeChange";
            txtBeforeChange.Size = new System.Drawing.Size(208, 17);
            txtBeforeChange.TabIndex = 11;
            toolTip1.SetToolTip(txtBeforeChange, "(UTC time) The system clock Universal Coordinated Time before changes were applied.");
            // 
            // txtLastUpdate
            // 
            txtLastUpdate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            txtLastUpdate.ForeColor = System.Drawing.Color.RoyalBlue;
            txtLastUpdate.Location = new System.Drawing.Point(192, 32);
            txtLastUpdate.Name = "txtLastUpdate";
            txtLastUpdate.Size = new System.Drawing.Size(208, 17);
            txtLastUpdate.TabIndex = 10;
            toolTip1.SetToolTip(txtLastUpdate, "(local time) The date and time when the last update occured.");
            // 
            // lblDateDiff
            // 
            lblDateDiff.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblDateDiff.ForeColor = System.Drawing.Color.Black;
            lblDateDiff.Location = new System.Drawing.Point(16, 104);
            lblDateDiff.Name = "lblDateDiff";
            lblDateDiff.Size = new System.Drawing.Size(168, 17);
            lblDateDiff.TabIndex = 9;
            lblDateDiff.Text = "DateTime Difference";
            lblDateDiff.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblAfterChange
            // 
            lblAfterChange.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblAfterChange.ForeColor = System.Drawing.Color.Black;
            lblAfterChange.Location = new System.Drawing.Point(16, 80);
            lblAfterChange.Name = "lblAfterChange";
            lblAfterChange.Size = new System.Drawing.Size(168, 17);
            lblAfterChange.TabIndex = 8;
            lblAfterChange.Text = "After Update";
            lblAfterChange.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBeforeChange
            // 
            lblBeforeChange.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblBeforeChange.ForeColor = System.Drawing.Color.Black;
            lblBeforeChange.Location = new System.Drawing.Point(16, 56);
            lblBeforeChange.Name = "lblBeforeChange";
            lblBeforeChange.Size = new System.Drawing.Size(168, 17);
            lblBeforeChange.TabIndex = 7;
            lblBeforeChange.Text = "Before Update";
            lblBeforeChange.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblLastUpdate
            // 
            lblLastUpdate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblLastUpdate.ForeColor = System.Drawing.Color.Black;
            lblLastUpdate.Location = new System.Drawing.Point(16, 32);
            lblLastUpdate.Name = "lblLastUpdate";
            lblLastUpdate.Size = new System.Drawing.Size(168, 17);
            lblLastUpdate.TabIndex = 6;
            lblLastUpdate.Text = "Last Upate";
            lblLastUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // grpSyncSettings
            // 
            grpSyncSettings.Controls.Add(numericUpDown1);
            grpSyncSettings.Controls.Add(txtNextUpdate);
            grpSyncSettings.Controls.Add(lblFrequencyTime);
            grpSyncSettings.Controls.Add(lblNextUpdate);
            grpSyncSettings.Controls.Add(butSave);
            grpSyncSettings.Location = new System.Drawing.Point(8, 16);
            grpSyncSettings.Name = "grpSyncSettings";
            grpSyncSettings.Size = new System.Drawing.Size(408, 96);
            grpSyncSettings.TabIndex = 0;
            grpSyncSettings.TabStop = false;
            grpSyncSettings.Text = " Synchronization Settings";
            // 
            // numericUpDown1
            // 
            numericUpDown1.Location = new System.Drawing.Point(192, 56);
            numericUpDown1.Maximum = new System.Decimal(new int[] {
            8760,
            0,
            0,
            0});
            numericUpDown1.Minimum = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            numericUpDown1.Name = "numericUpDown1";
            numericUpDown1.Size = new System.Drawing.Size(56, 24);
            numericUpDown1.TabIndex = 7;
            toolTip1.SetToolTip(numericUpDown1, "The number of hours between synchronizations.");
            numericUpDown1.Value = new System.Decimal(new int[] {
            24,
            0,
            0,
            0});
            // 
            // txtNextUpdate
            // 
            txtNextUpdate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            txtNextUpdate.ForeColor = System.Drawing.Color.RoyalBlue;
            txtNextUpdate.Location = new System.Drawing.Point(192, 32);
            txtNextUpdate.Name = "txtNextUpdate";
            txtNextUpdate.Size = new System.Drawing.Size(208, 17);
            txtNextUpdate.TabIndex = 6;
            toolTip1.SetToolTip(txtNextUpdate, "(local time) The date and time when the next update will occur.");
            // 
            // lblFrequencyTime
            // 
            lblFrequencyTime.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblFrequencyTime.ForeColor = System.Drawing.Color.Black;
            lblFrequencyTime.Location = new System.Drawing.Point(16, 56);
            lblFrequencyTime.Name = "lblFrequencyTime";
            lblFrequencyTime.Size = new System.Drawing.Size(168, 17);
            lblFrequencyTime.TabIndex = 5;
            lblFrequencyTime.Text = "Frequency Hours";
            lblFrequencyTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblNextUpdate
            // 
            lblNextUpdate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            lblNextUpdate.ForeColor = System.Drawing.Color.Black;
            lblNextUpdate.Location = new System.Drawing.Point(16, 32);
            lblNextUpdate.Name = "lblNextUpdate";
            lblNextUpdate.Size = new System.Drawing.Size(168, 17);
            lblNextUpdate.TabIndex = 4;
            lblNextUpdate.Text = "Next Update";
            lblNextUpdate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // butSave
            // 
            butSave.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            butSave.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            butSave.ForeColor = System.Drawing.Color.White;
            butSave.Location = new System.Drawing.Point(256, 56);
            butSave.Name = "butSave";
            butSave.Size = new System.Drawing.Size(144, 23);
            butSave.TabIndex = 3;
            butSave.Text = "Save Settings";
            toolTip1.SetToolTip(butSave, "Save settings to the galsalia.exe.config file.");
            butSave.Click += new System.EventHandler(this.butSave_Click);
            // 
            // timer1
            // 
            timer1.Enabled = true;
            timer1.Interval = 2000;
            timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            timer2.Interval = 6000;
            timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // timer3
            // 
            timer3.Interval = 3000;
            timer3.SynchronizingObject = this;
            timer3.Elapsed += new System.Timers.ElapsedEventHandler(this.timer3_Elapsed);
            // 
            // skinEngine1
            // 
            skinEngine1.Active = true;
            skinEngine1.SerialNumber = "YOUR-SKIN-SERIAL-NUMBER";
            skinEngine1.SkinAllForm = false;
            skinEngine1.SkinFile = "C:\\Program Files\\Sunisoft\\IrisSkin\\Skins\\galsalia.sui";
            skinEngine1.SkinStream = null;
            skinEngine1.SkinStreamMain = ((System.IO.Stream)(resources.GetObject("skinEngine1.SkinStreamMain")));
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 10000;
            toolTip1.InitialDelay = 500;
            toolTip1.ReshowDelay = 100;
            // 
            // Options
            // 
            AutoScaleBaseSize = new System.Drawing.Size(7, 17);
            ClientSize = new System.Drawing.Size(442, 328);
            Controls.Add(groupBox1);
            Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            Name = "Options";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "dorvedorTime";
            groupBox1.ResumeLayout(false);
            grpSystemClock.ResumeLayout(false);
            grpSyncSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(numericUpDown1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(timer3)).EndInit();
            ResumeLayout(false);
        }
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns timer1, timer2 and toolTip1, but timer3 was created without a
            // container, so it is disposed separately; disposing it also stops its repeating
            // Elapsed events.
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
                timer3.Dispose();
            }
            base.Dispose( disposing );
        }
        /// <summary>
        /// Interval 6000 ms and disabled by the designer; OnLoad enables it and its first tick
        /// disables it again, so it acts as a one-shot delay.
        /// </summary>
        private System.Windows.Forms.Timer timer2;
        /// <summary>
        /// SynchronizingObject is this form, so Elapsed runs on the UI thread; interval 3000 ms,
        /// enabled only by butLiveUpdate_Click.
        /// </summary>
        private System.Timers.Timer timer3;
        /// <summary>
        /// Status form shown by butLiveUpdate_Click; null until that button is first clicked, and
        /// timer3_Elapsed closes whatever instance it holds.
        /// </summary>
        private Status objStatus = null;

        /// <summary>
        /// method to run when window loads, loads configuration file
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The base call raises Load first; then the form is marked loaded for the rest of the
            // program, captions are localized and the value labels are cleared before LoadData
            // fills them. The 24 here is only a default that LoadData overwrites with the
            // configured hours.
            base.OnLoad(e);
            try
            {
                AppUtilities.boolFormLoaded = true;
                SetLanguage();
                numericUpDown1.Value = 24;
                txtLastUpdate.Text = "";
                txtBeforeChange.Text = "";
                txtAfterChange.Text = "";
                txtDateDiff.Text = "";
                txtNextUpdate.Text = "";
                LoadData();
                // Started only after LoadData has read RunLiveUpdate, because timer2_Tick tests
                // the boolLiveUpdateEnabled flag set there.
                this.timer2.Enabled = true;
            }
            catch(Exception ex)
            {
                AppUtilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Load the service status and the synchronization data.
        /// </summary>
        private void LoadData()
        {
            // Reads in a fixed order: service status, the application config, then the XML sync
            // results. An exception skips every later step, so labels not yet reached keep their
            // previous text.
            try
            {
                //get service status
                using System.ServiceProcess.ServiceController sc = new  System.ServiceProcess.ServiceController("dorvedorTime");
                // ServiceController.Status throws InvalidOperationException when no service of
                // this name is installed; the handler below then stops timer1 without showing an
                // error.
                this.Text = "dorvedorTime (" + sc.Status.ToString() + ")";

                //configfile management
                ConfigFile cfgAppConfig = new ConfigFile(ConfigFile.enumSections.mmfolder, "dorvedorTime.exe.config", true);
                // ToBoolean accepts only "true" or "false" after trimming and lowering; other text
                // raises FormatException, handled below. This code only ever disables the Live
                // Update button, never re-enables it.
                AppUtilities.boolLiveUpdateEnabled = System.Convert.ToBoolean(cfgAppConfig.ReadSetting("RunLiveUpdate").ToLower().Trim());
                if (AppUtilities.boolLiveUpdateEnabled == false)
                {
                    this.butLiveUpdate.Enabled = false;
                }

                //set sync hours
                int hrs = System.Convert.ToInt32(cfgAppConfig.ReadSetting("SyncHours"));

                //just in case its blank here
                if (hrs < 1)
                {
                     // Convert.ToInt32 returns 0 for a null setting, and any value below 1 (for
                     // example 0 or -5) becomes 24 both on screen and in the config file.
                     hrs = 24;
                     cfgAppConfig.WriteSetting("SyncHours", "24");
                }

                // A configured value above 8760 makes the Value setter throw
                // ArgumentOutOfRangeException, which reaches the general handler and stops timer1.
                numericUpDown1.Value = hrs;

                //configfile management
                ConfigFile cfgTimeSettings = new ConfigFile(ConfigFile.enumSections.appdata, "dorvedorTime.xml", true);
                // Stored text is shown unchanged; only the before and after times get a " (UTC)"
                // suffix.
                txtNextUpdate.Text = cfgTimeSettings.ReadSetting("NextSyncTime");
                txtLastUpdate.Text = cfgTimeSettings.ReadSetting("LastSyncTime");
                txtBeforeChange.Text = cfgTimeSettings.ReadSetting("SystemTimeBeforeUpdate") + " (UTC)";
                txtAfterChange.Text = cfgTimeSettings.ReadSetting("SystemTimeAfterUpdate") + " (UTC)";
                txtDateDiff.Text = cfgTimeSettings.ReadSetting("DateTimeDiff");

                // A complete pass resets the counter, so only consecutive IO failures count toward
                // the limit.
                AppUtilities.intErrorCount = 0;
            }
            catch (System.IO.IOException ioex)
            {
                // Comparing the type name means only FileNotFoundException itself takes this path:
                // it shows a note, returns without counting, and leaves timer1 running.
                if (ioex.GetType().Name == "FileNotFoundException")
                {
                    txtNextUpdate.Text = "(" + AppUtilities.glob.GetCultureString("Options.LoadData.FileNotFoundException")  + ")";
                    return;
                }
                // Other IO errors are counted; with timer1 at 2000 ms, the sixth consecutive
                // failure (count 6 > 5, about 12 seconds) stops reloading and reports the error.
                AppUtilities.intErrorCount++;
                if (AppUtilities.intErrorCount > 5)
                {
                    this.timer1.Enabled = false;
                    AppUtilities.DisplayError(ioex);
                }
            }
            catch (System.FormatException)
            {
                // FormatException and XmlException show the same localized note and leave timer1
                // running, so the next tick retries.
                txtNextUpdate.Text = "(" + AppUtilities.glob.GetCultureString("Options.LoadData.FormatException")  + ")";
            }
            catch (System.Xml.XmlException)
            {
                txtNextUpdate.Text = "(" + AppUtilities.glob.GetCultureString("Options.LoadData.FormatException")  + ")";
            }
            catch (System.InvalidOperationException)
            {
                this.timer1.Enabled = false;
            }
            catch (Exception ex)
            {
                // Any other failure stops reloading so the error box is shown once rather than
                // every two seconds.
                this.timer1.Enabled = false;
                AppUtilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// method to run when window closes
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // Clearing both flags makes the next opening of the form fresh, which lets timer2 run
            // the silent update check again.
            base.OnClosed (e);
            AppUtilities.boolFormLoaded = false;
            AppUtilities.boolLiveUpdateAlreadyRan = false;
        }
        
        /// <summary>
        /// Start the update application, optionally in silent mode.
        /// </summary>
        private void RunLiveUpdate(bool RunSilent)
        {
            try
            {
                Galsalia.Configuration.Reflection r = new Galsalia.Configuration.Reflection();
                // Update.exe must sit in the entry assembly's folder, whose path comes from
                // Reflection and FormatString.FixPath before a backslash and the file name are
                // appended.
                string sPath = FormatString.FixPath("/", "\\", r.GetEntryAssemblyPath(), true);
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = sPath + "\\Update.exe";
                // Without RunSilent no arguments are passed, so the updater starts in its default,
                // visible mode.
                if (RunSilent == true)
                {
                    p.StartInfo.Arguments = "/SilentCheck /NoIcon";
                }
                
                // Start returns once the process is launched; it does not wait for the updater to
                // exit.
                p.Start ();
            }
            catch(Exception ex)
            {
                // Only a missing Update.exe (error 2, file not found) with live update enabled is
                // reported; every other failure to start it is ignored.
                if (ex is System.ComponentModel.Win32Exception exWin32 && exWin32.NativeErrorCode == 2 &&
                    AppUtilities.boolLiveUpdateEnabled == true)
                {
                    AppUtilities.DisplayError(AppUtilities.glob.GetCultureString("RunLiveUpdate.Error"));
                }
            }
        }
        
        /// <summary>
        /// Used to reload data on a timed basis.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // LoadData handles its own exceptions; this catch covers any that escape its
                // handlers, stopping timer1 so the error is not repeated each tick.
                LoadData();
            }
            catch(Exception ex)
            {
                this.timer1.Enabled = false;
                AppUtilities.DisplayError(ex);
            }
        }
        
        /// <summary>
        /// run updates silent
        /// </summary>
        private void timer2_Tick(object sender, System.EventArgs e)
        {
            try
            {
                // Disabled first so this runs once per form load even if RunLiveUpdate fails. It
                // is skipped when live update is off in config or the user already pressed Live
                // Update.
                timer2.Enabled = false;
                if (AppUtilities.boolLiveUpdateEnabled == true &&
                    AppUtilities.boolLiveUpdateAlreadyRan == false)
                {
                    RunLiveUpdate(true);
                }
            }
            catch(Exception ex)
            {
                this.timer2.Enabled = false;
                AppUtilities.DisplayError(ex);
            }
        }

        /// <summary>
        /// Close the Status form.
        /// </summary>
        private void timer3_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // timer3 raises this on the UI thread through SynchronizingObject and stays
                // enabled until this form is disposed, so it repeats every 3000 ms; any exception
                // from Close is ignored.
                objStatus.Close();
            }
            catch
            {               //purpose ingnore
            }
        }
        
        /// <summary>
        /// Synchronize with the time server now.
        /// </summary>
        private void butSyncNow_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The wait cursor is reset in finally, so it returns to normal even when
                // synchronization throws. LoadData refreshes the labels right after, without
                // waiting for timer1.
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                dralaLio.TimeSync objSyncTime = new dralaLio.TimeSync(AppUtilities.GetLanguage());
                objSyncTime.SynchronizeClock();
                LoadData();
            }
            catch(Exception ex)
            {
                AppUtilities.DisplayError(ex);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }
        
        /// <summary>
        /// Run the live update application.
        /// </summary>
        private void butLiveUpdate_Click(object sender, System.EventArgs e)
        {
            // Setting boolLiveUpdateAlreadyRan first keeps timer2's pending silent check from
            // starting a second updater.
            try
            {
                //set flag that the update is already running
                AppUtilities.boolLiveUpdateAlreadyRan = true;

                //show status form
                objStatus = new Status(AppUtilities.glob.GetCultureString("Options.butLiveUpdate_Click"),0);
                // The DoEvents loop below pumps messages a million times so the Status form can
                // paint before the updater starts; how long that takes depends on the machine.
                objStatus.Show();

                //wait
                for (int i=0; i<1000000; i++)
                System.Windows.Forms.Application.DoEvents();

                //start the timer that closes the status form
                timer3.Enabled = true;
                // timer3 is enabled before Update.exe starts, so the Status form closes about 3000
                // ms later whether or not the start succeeds, since RunLiveUpdate catches its own
                // errors.
                RunLiveUpdate(false);
            }
            catch(Exception ex)
            {
                // The null check covers a failure in the Status constructor on the first click,
                // before any form has been assigned.
                if (objStatus != null)
                    objStatus.CloseForm();
                AppUtilities.DisplayError(ex);
            }
        }
        
        /// <summary>
        /// Save the time adjustment frequency to the dorvedorTime.exe.config file. Hours = ex. 24 = each day
        /// </summary>
        private void butSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                // The hours go to two stores: SyncHours in the application config, which LoadData
                // reads back, and FrequencyTime in AppUtilities.XmlConfig. The modal confirmation
                // must be dismissed before the clock synchronization runs, and LoadData then
                // refreshes the display.
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                AppUtilities.SystemConfig.WriteSetting("SyncHours", this.numericUpDown1.Value.ToString());
                AppUtilities.XmlConfig.WriteSetting("FrequencyTime", this.numericUpDown1.Value.ToString());
                MessageBox.Show(AppUtilities.glob.GetCultureString("Options.butSave_Click.SaveMsg"), "dorvedorTime", MessageBoxButtons.OK, MessageBoxIcon.Information);
                dralaLio.TimeSync objSyncTime = new dralaLio.TimeSync(AppUtilities.GetLanguage());
                objSyncTime.SynchronizeClock();
                LoadData();
            }
            catch(Exception ex)
            {
                AppUtilities.DisplayError(ex);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default;
            }
        }
        
        /// <summary>
        /// Set the display language
        /// </summary>
        public void SetLanguage()
        {
            try
            {
                // GetLanguage runs before the lookups and its return value is discarded; every
                // caption and tip below comes from AppUtilities.glob by an "Options." key.
                this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                AppUtilities.GetLanguage();
                grpSyncSettings.Text = AppUtilities.glob.GetCultureString("Options.grpSyncSettings");
                lblNextUpdate.Text = AppUtilities.glob.GetCultureString("Options.lblNextUpdate");
                lblFrequencyTime.Text = AppUtilities.glob.GetCultureString("Options.lblFrequencyTime");
                butSave.Text = AppUtilities.glob.GetCultureString("Options.butSave");
                grpSystemClock.Text = AppUtilities.glob.GetCultureString("Options.grpSystemClock");
                lblLastUpdate.Text = AppUtilities.glob.GetCultureString("Options.lblLastUpdate");
                lblBeforeChange.Text = AppUtilities.glob.GetCultureString("Options.lblBeforeChange");
                lblAfterChange.Text = AppUtilities.glob.GetCultureString("Options.lblAfterChange");
                lblDateDiff.Text = AppUtilities.glob.GetCultureString("Options.lblDateDiff");
                butSyncNow.Text = AppUtilities.glob.GetCultureString("Options.butSyncNow");
                butLiveUpdate.Text = AppUtilities.glob.GetCultureString("Options.butLiveUpdate");

                //tooltips
                toolTip1.SetToolTip(txtNextUpdate, AppUtilities.glob.GetCultureString("Options.txtNextUpdate.Tip"));
                // lblFrequencyTime and numericUpDown1 share one tip key, so both show the same
                // text.
                toolTip1.SetToolTip(lblFrequencyTime, AppUtilities.glob.GetCultureString("Options.numericUpDown1.Tip"));
                toolTip1.SetToolTip(numericUpDown1, AppUtilities.glob.GetCultureString("Options.numericUpDown1.Tip"));
                toolTip1.SetToolTip(butSave, AppUtilities.glob.GetCultureString("Options.butSave.Tip"));
                toolTip1.SetToolTip(txtLastUpdate, AppUtilities.glob.GetCultureString("Options.txtLastUpdate.Tip"));
                toolTip1.SetToolTip(txtBeforeChange, AppUtilities.glob.GetCultureString("Options.txtBeforeChange.Tip"));
                toolTip1.SetToolTip(txtAfterChange, AppUtilities.glob.GetCultureString("Options.txtAfterChange.Tip"));
                toolTip1.SetToolTip(txtDateDiff, AppUtilities.glob.GetCultureString("Options.txtDateDiff.Tip"));
                toolTip1.SetToolTip(butSyncNow, AppUtilities.glob.GetCultureString("Options.butSyncNow.Tip"));
                toolTip1.SetToolTip(butLiveUpdate, AppUtilities.glob.GetCultureString("Options.butLiveUpdate.Tip"));

                // Repaints at once so the new captions appear while the wait cursor is still
                // shown.
                this.Refresh();
            }
            catch(Exception ex)
            {
                AppUtilities.DisplayError(ex);
            }
            finally
            {
                this.Cursor = System.Windows.Forms.Cursors.Default; 
            }
        }
    }
}
