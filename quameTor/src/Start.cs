/*
 * Runs a single-instance tray program that watches and controls the Windows service named
 * dorvedorTime. Main exits if another process with the same name exists. Otherwise it runs the
 * hidden Start form, whose OnLoad builds the Options form and localizes the tray menu. timer1
 * polls the service status every 5000 ms and updates the tooltip. While the service is not Running
 * it enables timer2, which flashes the tray icon every 500 ms. Menu handlers start or stop the
 * service, switch the language through AppUtilities and re-apply menu texts, open Options, or end
 * the program.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.ServiceProcess;
using System.Windows.Forms;
using Galsalia.Configuration;

namespace quameTor
{
	/// <summary>
	/// A form with no taskbar entry that owns the tray icon, its context menu and both timers; its
	/// own window is hidden from OnLoad on.
	/// </summary>
	public class Start : System.Windows.Forms.Form
	{
		private ContextMenu contextMenu1;
		private MenuItem menuItem2;
		private MenuItem mnuOptions;
		private MenuItem mnuStartStop;
		private MenuItem menuItem4;
		private MenuItem mnuEndProgram;
		private Timer timer1;
		private IContainer components;
		private MenuItem menuItem1;
		private MenuItem mnuAbout;
		/// <summary>
		/// Created in OnLoad and replaced by mnuOptions_Click; SetContextMenus calls SetLanguage on
		/// it, so it must be assigned before any language change.
		/// </summary>
		private Options objOptions;
		private Timer timer2;
		/// <summary>
		/// These are the two images timer2 swaps between. timer2_Tick tells them apart by comparing
		/// Icon references, so the resource icon set at startup counts as not red and the first
		/// tick shows red.
		/// </summary>
		private icon_n iconNormal = new icon_n();
		private icon_r iconRed = new icon_r();
		private MenuItem mnuLanguages;
		private MenuItem mnuEnglish;
		private MenuItem mnuFrench;
		private MenuItem mnuGerman;
		private MenuItem mnuChinese;
		private MenuItem mnuSpanish;
		private MenuItem mnuRussian;
		private MenuItem mnuPortuguese;
		private NotifyIcon notifyIcon1;

		public Start()
		{
			InitializeComponent();
		}
		/// <summary> Clean up any resources being used. </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Mono's NotifyIcon does not join components; left to its finalizer it hangs or fails at exit.
				notifyIcon1.Dispose();
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary> This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		///not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Start));
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.mnuLanguages = new System.Windows.Forms.MenuItem();
			this.mnuChinese = new System.Windows.Forms.MenuItem();
			this.mnuEnglish = new System.Windows.Forms.MenuItem();
			this.mnuFrench = new System.Windows.Forms.MenuItem();
			this.mnuGerman = new System.Windows.Forms.MenuItem();
			this.mnuPortuguese = new System.Windows.Forms.MenuItem();
			this.mnuSpanish = new System.Windows.Forms.MenuItem();
			this.mnuRussian = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.mnuStartStop = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mnuEndProgram = new System.Windows.Forms.MenuItem();
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer2 = new System.Windows.Forms.Timer(this.components);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.mnuAbout,
																						 this.menuItem1,
																						 this.mnuOptions,
																						 this.mnuLanguages,
																						 this.menuItem2,
																						 this.mnuStartStop,
																						 this.menuItem4,
																						 this.mnuEndProgram});
			// 
			// mnuAbout
			// 
			this.mnuAbout.Index = 0;
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			this.mnuOptions.Index = 2;
			this.mnuOptions.Text = "Options";
			this.mnuOptions.Click += new System.EventHandler(this.mnuOptions_Click);
			// 
			// mnuLanguages
			// 
			this.mnuLanguages.Index = 3;
			this.mnuLanguages.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						  this.mnuChinese,
																						  this.mnuEnglish,
																						  this.mnuFrench,
																						  this.mnuGerman,
																						  this.mnuPortuguese,
																						  this.mnuSpanish,
																						  this.mnuRussian});
			this.mnuLanguages.Text = "Languages";
			// 
			// mnuChinese
			// 
			this.mnuChinese.Index = 0;
			this.mnuChinese.Text = "Chinese (PRC)";
			this.mnuChinese.Click += new System.EventHandler(this.mnuChinese_Click);
			// 
			// mnuEnglish
			// 
			this.mnuEnglish.Index = 1;
			this.mnuEnglish.Text = "English (United States)";
			this.mnuEnglish.Click += new System.EventHandler(this.mnuEnglish_Click);
			// 
			// mnuFrench
			// 
			this.mnuFrench.Index = 2;
			this.mnuFrench.Text = "French (France)";
			this.mnuFrench.Click += new System.EventHandler(this.mnuFrench_Click);
			// 
			// mnuGerman
			// 
			this.mnuGerman.Index = 3;
			this.mnuGerman.Text = "German (Germany)";
			this.mnuGerman.Click += new System.EventHandler(this.mnuGerman_Click);
			// 
			// mnuPortuguese
			// 
			this.mnuPortuguese.Index = 4;
			this.mnuPortuguese.Text = "Portuguese (Brazil)";
			this.mnuPortuguese.Click += new System.EventHandler(this.mnuPortuguese_Click);
			// 
			// mnuSpanish
			// 
			this.mnuSpanish.Index = 5;
			this.mnuSpanish.Text = "Spanish (Mexico)";
			this.mnuSpanish.Click += new System.EventHandler(this.mnuSpanish_Click);
			// 
			// mnuRussian
			// 
			this.mnuRussian.Index = 6;
			this.mnuRussian.Text = "Russian (Russia)";
			this.mnuRussian.Click += new System.EventHandler(this.mnuRussian_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 4;
			this.menuItem2.Text = "-";
			// 
			// mnuStartStop
			// 
			this.mnuStartStop.Index = 5;
			this.mnuStartStop.Text = "Start/Stop Service";
			this.mnuStartStop.Click += new System.EventHandler(this.mnuStartStop_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 6;
			this.menuItem4.Text = "-";
			// 
			// mnuEndProgram
			// 
			this.mnuEndProgram.Index = 7;
			this.mnuEndProgram.Text = "End Program";
			this.mnuEndProgram.Click += new System.EventHandler(this.mnuEndProgram_Click);
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenu = this.contextMenu1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.Text = "notifyIcon1";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDown);
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 5000;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// timer2
			// 
			this.timer2.Interval = 500;
			this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
			// 
			// Start
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 86);
			this.ContextMenu = this.contextMenu1;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Start";
			this.ShowInTaskbar = false;
			this.Text = "dorvedorTime";
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;

		}
		#endregion

		[STAThread]
		static void Main() 
		{
			try
			{
				#region " Ensure only one instance of this Form runs ever! "
				// A running copy is judged by process name only: any other local process with the
				// same name, in any session, makes this one exit without showing anything.
				System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
				string gsDuplicateCheckProcName = currentProcess.ProcessName;
				System.Diagnostics.Process[] myProcesses = System.Diagnostics.Process.GetProcessesByName(gsDuplicateCheckProcName);
				if(myProcesses.Length > 1)
				{
					// There is already an instance of this program running, 
					System.Windows.Forms.Application.ExitThread();
				}
				else
				{
					
					System.Windows.Forms.Application.Run(new Start());
				}
				#endregion
			}
			catch(Exception f)
			{
				AppUtilities.DisplayError(f);
			}
		}


		protected override void OnLoad(EventArgs e)
		{
			try
			{
				base.OnLoad (e);
				// Hides the form so that only the tray icon remains visible.
				this.Visible = false;
				this.notifyIcon1.Text = "dorvedorTime";
				// Must come before SetContextMenus, which calls objOptions.SetLanguage; with the
				// order swapped, the null reference would be caught there and shown through
				// DisplayError.
				objOptions = new Options();
				SetContextMenus();

				// Pumps the message queue 100000 times so that queued window messages are
				// processed before OnLoad returns.
				for(int i = 0; i < 100000; i++)
				{
					System.Windows.Forms.Application.DoEvents(); // Display form
				}
			}
			catch(Exception z)
			{
				AppUtilities.DisplayError(z);
			}
		}

		private void mnuAbout_Click(object sender, System.EventArgs e)
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Remove(0,sb.Length);
				// Each line ends with a carriage return (char 13). The version comes from
				// AppUtilities.GetVersionInfo and the rest from culture strings About.String1 to
				// About.String8 in the current language.
				sb.Append("dorvedorTime v" + AppUtilities.GetVersionInfo() + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String1") + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String2") + Convert.ToChar(13));
				sb.Append(Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String3") + "   " + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String4") + "   " + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String5") + "   " + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String6") + "   " + Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String7") + Convert.ToChar(13));
				sb.Append(Convert.ToChar(13));
				sb.Append(AppUtilities.glob.GetCultureString("About.String8") + Convert.ToChar(13));
				MessageBox.Show(sb.ToString(), AppUtilities.glob.GetCultureString("About.Title"), MessageBoxButtons.OK, MessageBoxIcon.Information);

			}
			catch(Exception f)
			{
				AppUtilities.DisplayError(f);
			}
		}

		private void mnuOptions_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Builds and shows a fresh Options window only while AppUtilities.boolFormLoaded
				// is false; when the flag is true the click has no effect.
				if(AppUtilities.boolFormLoaded == false)
				{
					objOptions = new Options();
					objOptions.Show();
				}
			}
			catch(Exception x)
			{
				AppUtilities.DisplayError(x);
			}
		}

		private void mnuStartStop_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Exceptions rethrown by StartStopService, such as a timeout from its 30-second
				// wait, are shown here through DisplayError.
				StartStopService();
			}
			catch(Exception x)
			{
				AppUtilities.DisplayError(x);
			}
		}

		private void mnuEndProgram_Click(object sender, System.EventArgs e)
		{
			try
			{

				DialogResult objResult;
				objResult=MessageBox.Show(AppUtilities.glob.GetCultureString("Start.mnuEndProgram_Click.Msgbox1.Msg"), 
					"dorvedorTime", System.Windows.Forms.MessageBoxButtons.YesNo, 
					System.Windows.Forms.MessageBoxIcon.Question);
				
				// Compares the result's enum name, so only the Yes button ends the program; No
				// leaves it running.
				if (objResult.ToString()=="Yes")
				{
					Application.Exit();
				}

			}
			catch(Exception x)
			{
				AppUtilities.DisplayError(x);
			}
		}
		
		/// <summary>
		/// A Stopped or StopPending service is started; any other status gets a stop request. A
		/// Status popup that closes itself after 5000 ms is shown before the service call, and
		/// exceptions go to the caller.
		/// </summary>
		public void StartStopService()
		{
			try
			{
				using ServiceController c = new ServiceController("dorvedorTime");
				// StopPending is treated like Stopped, so the service is started once it has
				// stopped. Any other status, including StartPending, leads to a stop request.
				if ((c.Status.Equals(ServiceControllerStatus.Stopped)) ||
					(c.Status.Equals(ServiceControllerStatus.StopPending)))
				{

					// Service is Stopped
					Status objStatus = new Status(AppUtilities.glob.GetCultureString("Start.StopStartService.StartService"),  5000);
					objStatus.Show();
					// For StopPending this waits on the UI thread for up to 30 seconds; if time
					// runs out, a timeout exception is thrown and Start is never called. For
					// Stopped it returns at once.
					c.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
					c.Start();

				}
				else
				{
					// Service is Running
					Status objStatus = new Status(AppUtilities.glob.GetCultureString("Start.StopStartService.StopService"), 5000);
					objStatus.Show();
					// The stop is requested but not awaited; the next timer1 tick shows the new
					// status in the tooltip and icon.
					c.Stop();

				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Runs every 5000 ms, since timer1 starts enabled from the designer. The tooltip shows the
		/// raw status name, for example "dorvedorTime (Stopped)". Running stops the flashing and
		/// restores the normal icon; any other state, including StartPending, keeps timer2
		/// flashing.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			try
			{
				
				using ServiceController c = new ServiceController("dorvedorTime");
				this.notifyIcon1.Text = "dorvedorTime (" + c.Status.ToString() + ")";

				if (c.Status.ToString()=="Running")
				{	
					this.timer2.Enabled=false;
					this.notifyIcon1.Icon = this.iconNormal.Icon;
				}
				else
				{
					this.timer2.Enabled=true;
				}
			}
			catch(Exception x)
			{
				// Stops polling while a message box is open, so the 5000 ms tick does not stack
				// up more dialogs behind it.
				timer1.Enabled = false;
				// A missing service is recognised only by this text appearing anywhere in the
				// exception's string form, inner exceptions included. When it matches, the user is
				// warned and the program exits with polling left off.
				if(x.ToString().IndexOf("Service dorvedorTime was not found on computer") != -1)
				{

					MessageBox.Show(AppUtilities.glob.GetCultureString("Start.Timer1_Tick.Error1.Msg"), AppUtilities.glob.GetCultureString("Start.Timer1_Tick.Error1.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
					Application.Exit();
				}
				else
				{
					AppUtilities.DisplayError(x);
					// Polling resumes only after DisplayError returns.
					timer1.Enabled = true;
				}
			}
		}

		private void notifyIcon1_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Reacts only to a left-button double press (Clicks == 2) and reuses the Options
			// handler, which does not read its null arguments.
			if((e.Button.ToString() == "Left") && (e.Clicks == 2))
			{
				this.mnuOptions_Click(null, null);
			}
		}

		private void timer2_Tick(object sender, System.EventArgs e)
		{
			if(this.notifyIcon1.Icon == this.iconRed.Icon)
			{
				this.notifyIcon1.Icon = this.iconNormal.Icon;
			}
			else
			{
				this.notifyIcon1.Icon = this.iconRed.Icon;
			}
		}
		
		/// <summary>
		/// Re-applies the current language: menu captions from culture strings, the check mark on
		/// the matching language item, then the Options form's texts. The code is lowercased before
		/// the switch, so "de-DE" stored by mnuGerman_Click matches "de-de"; an unlisted code
		/// leaves every item unchecked.
		/// </summary>
		private void SetContextMenus()
		{
			try
			{
				this.Cursor = Cursors.WaitCursor;
				string strLanguage = AppUtilities.GetLanguage().ToLower();

				// ** Set language within context menus **************************************************************
				this.mnuAbout.Text = AppUtilities.glob.GetCultureString("Start.contextMenu1.mnuAbout"); 
				this.mnuOptions.Text = AppUtilities.glob.GetCultureString("Start.contextMenu1.mnuOptions"); 
				this.mnuLanguages.Text = AppUtilities.glob.GetCultureString("Start.contextMenu1.mnuLanguages"); 
				this.mnuStartStop.Text = AppUtilities.glob.GetCultureString("Start.contextMenu1.mnuStartStop"); 
				this.mnuEndProgram.Text = AppUtilities.glob.GetCultureString("Start.contextMenu1.mnuEndProgram");

				for(int i=0; i < this.mnuLanguages.MenuItems.Count; i++)
				{
					// Clears every check first, so that after the switch exactly one language
					// item, or none, is marked.
					this.mnuLanguages.MenuItems[i].Checked = false;
				}

				switch(strLanguage)
				{
					case "zh-cn":
						this.mnuChinese.Checked = true;
						break;
					case "en-us":
						this.mnuEnglish.Checked = true;
						break;
					case "fr-fr":
						this.mnuFrench.Checked = true;
						break;
					case "de-de":
						this.mnuGerman.Checked = true;
						break;
					case "pt-br":
						this.mnuPortuguese.Checked = true;
						break;
					case "es-mx":
						this.mnuSpanish.Checked = true;
						break;
					case "ru-ru":
						this.mnuRussian.Checked = true;
						break;
				}
			
				this.objOptions.SetLanguage();
			}
			catch(Exception x)
			{
				AppUtilities.DisplayError(x);
			}
			finally
			{
				// Restores the normal cursor even when a culture-string lookup throws.
				this.Cursor = Cursors.Default;
			}
		}

		private void mnuChinese_Click(object sender, System.EventArgs e)
		{
			// This warning appears on every click, and the language is switched regardless, since
			// the box offers only OK.
			MessageBox.Show("Please insure you have enabled the 'Supplemental Language Support' within the 'Language' tab of the 'Regional and Language Options' Icon located in the 'Control Panel'. The Chinese Language will not properly display unless the 'East Asian Language' files have been installed on your computer.", "Asian Language Support", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			AppUtilities.SetLanguage("zh-cn");
			SetContextMenus();
		}
		private void mnuEnglish_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("en-us");
			SetContextMenus();
		}
		private void mnuFrench_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("fr-fr");
			SetContextMenus();
		}
		private void mnuGerman_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("de-DE");
			SetContextMenus();
		}
		private void mnuPortuguese_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("pt-BR");
			SetContextMenus();
		}
		private void mnuSpanish_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("es-MX");
			SetContextMenus();
		}
		private void mnuRussian_Click(object sender, System.EventArgs e)
		{
			AppUtilities.SetLanguage("ru-RU");
			SetContextMenus();
		}
	}
}
