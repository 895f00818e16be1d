/*
 * Holds application-wide static state and helpers for version text, interface language, error
 * display and remote error reporting. Settings are read from and written to
 * dorvedorTime.exe.config through ConfigFile. GetLanguage sets the current thread's UI culture and
 * the shared Culture field, which Glob then uses to look up localized strings in the quameTor.lang
 * resources. An exception passed to DisplayError goes to a message box, the Application event log
 * and then ReportError, which sends it through the SOAP client under en-us before reapplying the
 * configured language.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using Galsalia.Configuration;
using quameTor.ReportErrors;
using System.Resources;

namespace quameTor
{
	internal class AppUtilities
	{
		internal static bool boolLiveUpdateEnabled = true;
		internal static bool boolLiveUpdateAlreadyRan = false;

		internal static int intErrorCount = 0;
		internal static bool boolFormLoaded = false;

		/// <summary>
		/// The ReportError client constructor reads ReportErrorsUrl from this instance, while the
		/// other methods here open their own ConfigFile on the same file.
		/// </summary>
		internal static ConfigFile SystemConfig = new ConfigFile(ConfigFile.enumSections.Application, "dorvedorTime.exe.config", true);
		internal static ConfigFile XmlConfig = new ConfigFile(ConfigFile.enumSections.XML, "dorvedorTime.xml", true);

		internal static string Password = "<REPORT_SERVICE_PASSWORD>";

		/// <summary>
		/// Starts as the culture current when the class is initialized; GetLanguage replaces it,
		/// and GetCultureString reads it, so strings follow the configured language only once
		/// GetLanguage has run.
		/// </summary>
		internal static System.Globalization.CultureInfo Culture = System.Globalization.CultureInfo.CurrentCulture;

		internal static Glob glob = new Glob();

		internal static string GetVersionInfo()
		{
			try
			{
				System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
				AssemblyName name = a.GetName();
				ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.Application,"dorvedorTime.exe.config",true);
				string ver = cfg.ReadSetting("AppVersion");
				return "[" + ver + "] " + name.Version.ToString();
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// The dialog is shown first, then the event log entry, then the remote report. A failure
		/// to write the event log reaches the caller after the user has already seen the dialog; a
		/// report that cannot be sent is dropped.
		/// </summary>
		internal static void DisplayError(System.Exception ex)
		{
			MessageBox.Show(ex.Message.ToString(), glob.GetCultureString("MessageBox.Title.Error"),
							MessageBoxButtons.OK, MessageBoxIcon.Error);
			using EventLog appLog = new EventLog("Application",
				".",
				"dorvedorTime");
			appLog.WriteEntry(ex.Message.ToString(), EventLogEntryType.Error, 108);
			ReportError(ex);
		}

		/// <summary>
		/// Unlike the exception overload, this one sends no remote report.
		/// </summary>
		internal static void DisplayError(string ErrorMessage)
		{
			MessageBox.Show(ErrorMessage, glob.GetCultureString("MessageBox.Title.Error"),
							MessageBoxButtons.OK, MessageBoxIcon.Error);
			using EventLog appLog = new EventLog("Application",
				".",
				"dorvedorTime");
			appLog.WriteEntry(ErrorMessage, EventLogEntryType.Error, 108);
		}

		internal static void ReportError(System.Exception ex)
		{
			// The report is built under en-us. The language from settings is reapplied afterwards,
			// also when the report cannot be sent.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");

			try
			{
				string strError = ex.ToString();
				if (ex.InnerException != null)
					strError += " InnerException(" + ex.InnerException.ToString() + ") ";
				ReportError reportError = new ReportError();
				reportError.ReportSystemException(AppUtilities.Password, "quameTor", GetVersionInfo(), strError, ex.StackTrace.ToString());
			}
			catch
			{
				// Without a connection the report is lost; the error is already in the event log.
			}

			// GetLanguage reads the setting again and also updates Culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(GetLanguage());
		}

		internal static string GetSystemDrive()
		{
			try
			{
				string str = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
				// Keeps everything up to and including the first colon, so "C:\Windows\system32"
				// gives "C:"; with no colon, IndexOf returns -1 and the result is an empty string.
				string drive = str.Substring(0, str.IndexOf(":") + 1);
				return drive;
			}
			catch
			{
				throw;
			}

		}

		internal static string GetLanguage()
		{
			ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.Application,"dorvedorTime.exe.config",true);
			string strLang = cfg.ReadSetting("DefaultLanguage").ToLower();
			// An empty setting falls back to en-us and is written back, so later reads find a
			// value.
			if (strLang.Length == 0 || strLang == "")
			{
				strLang = "en-us";
				cfg.WriteSetting("DefaultLanguage", strLang);
			}
			System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo( strLang );
			Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
			return strLang;
		}

		internal static void SetLanguage(string Language)
		{
			ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.Application,"dorvedorTime.exe.config",true);
			// Only stores the choice; the thread culture and Culture stay unchanged until
			// GetLanguage runs.
			cfg.WriteSetting("DefaultLanguage", Language);
		}
	}

	internal class Glob
	{
		public string GetCultureString(string ControlName)
		{
			// A new resource manager is built on each call, and the lookup uses Culture rather
			// than the thread's culture; GetString returns null for a name that is not in the
			// resources.
			System.Resources.ResourceManager lm = new System.Resources.ResourceManager("quameTor.lang", this.GetType().Assembly);
			return lm.GetString(ControlName,quameTor.AppUtilities.Culture);
		}
	}
}
