/*
 * Holds process-wide state for the clock synchronizer: static configuration files, the event log,
 * the active UI culture, a retry counter and the times of the last sync. TimeSync reads and writes
 * these fields between calls. The ReportError helpers send failures to the remote error service,
 * tagged with the configured language and version. GetLanguage returns the configured language and
 * also switches the current thread's UI culture to it, and Glob then uses that culture for
 * resource lookups.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Globalization;
using Galsalia.Configuration;

namespace dralaLio
{
	/// <summary>
	/// Clase que encapsula información sobre la aplicación.
	/// </summary>
	internal class SharedState
	{
	
		#region Variables Globales
		/// <summary>
		/// Counts failed attempts across SynchronizeClock passes; being static, it keeps its value
		/// while the retry loop runs, and it is set back to 0 after a success or after giving up.
		/// </summary>
		internal static int intRetryCount = 0;
		internal static string Password = "<REPORT_ERRORS_PASSWORD>";

		internal static int intFrequencyTime = 0;
		internal static DateTime dteSystemTimeBeforeUpdate;
		internal static DateTime dteSystemTimeAfterUpdate;
		internal static DateTime dteLastSyncTime;
		internal static DateTime dteNextSyncTime;
		internal static TimeSpan tsDateTimeDiff;

		#region Referencias
		internal static EventLog eventLog = new System.Diagnostics.EventLog("Application", ".", "dorvedorTime");
		/// <summary>
		/// These are built the first time SharedState is touched; if one of these constructors
		/// throws, the caller sees a TypeInitializationException, which SynchronizeClock handles in
		/// its own catch.
		/// </summary>
		internal static ConfigFile AppConfig = new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true);
		internal static ConfigFile TimeSettings = new ConfigFile(ConfigFile.enumSections.XML, "dorvedorTime.xml", true);
		internal static ConfigFile ServerList = new ConfigFile(ConfigFile.enumSections.XML, "ServerList.xml", true);
		internal static CultureInfo Culture = System.Globalization.CultureInfo.CurrentCulture;
		#endregion
		#region Objetos
		internal static Glob glob = new Glob();
		#endregion
		#endregion

		#region Metodos
		internal static string GetVersionInfo()
		{
			try
			{
				Assembly asmExecutable = System.Reflection.Assembly.GetExecutingAssembly();
				AssemblyName axAssemblyName = asmExecutable.GetName();

				ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true);
				string strAppVersion = cfg.ReadSetting("AppVersion");
				// Combines the AppVersion setting with the assembly version into the form
				// "[AppVersion] assembly-version".
				return "[" + strAppVersion + "] " + axAssemblyName.Version.ToString();
			}
			catch
			{
				throw;
			}
		}
		internal static void ReportError(Exception ex)
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
			string strInnerException = ex.ToString();
			if(ex.InnerException!=null)
			{
				// The inner exception's full text is appended in parentheses after the full text
				// of the outer exception.
				strInnerException += " InnerException(" + ex.InnerException.ToString() + ") ";
			}
			// Unlike the string overload below, this method has no catch, so a failed service call
			// escapes to its caller.
			dralaLio.ReportErrors.ReportError objReportError = new dralaLio.ReportErrors.ReportError();

			objReportError.ReportSystemException(Password,
				"dralaLio [" + SharedState.GetLanguage() + "]",
				SharedState.GetVersionInfo(),
				strInnerException,
				ex.StackTrace.ToString());
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(SharedState.GetLanguage());
		}
		/// <summary>
		/// Any failure while sending is swallowed, so catch blocks can call this without raising a
		/// second exception.
		/// </summary>
		internal static void ReportError(string Error, string InnerException, string StackTrace)
		{
			try
			{
				dralaLio.ReportErrors.ReportError objReportError = new dralaLio.ReportErrors.ReportError();
				objReportError.ReportSystemException(Password, 
					"dralaLio [" + SharedState.GetLanguage() + "]",
					SharedState.GetVersionInfo(), 
					Error + ". InnerException(" + InnerException + ")", 
					StackTrace);
			}
			catch
			{
				//Sin conexion el reporte se pierde; el error ya esta en el registro de eventos
			}
		}
		internal static string GetSystemDrive()
		{
			try
			{
				//Obtiene la carpeta del sistema
				string strWindowsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
				// Keeps everything up to and including the first colon, so C:\Windows\system32
				// becomes C:. When there is no colon, IndexOf gives -1 and the result is an empty
				// string.
				string strSystemDrive = strWindowsFolder.Substring(0,strWindowsFolder.IndexOf(":")+1);				
				return strSystemDrive;										
			}
			catch
			{
				throw;
			}
		}
		internal static string GetLanguage()
		{
			ConfigFile cfg = new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true);
			string strLanguage = cfg.ReadSetting("DefaultLanguage").ToLower();
			// An empty DefaultLanguage falls back to en-us and is written back to the file, so
			// later reads find a value.
			if(strLanguage.Length == 0 || strLanguage==String.Empty)
			{
				strLanguage = "en-us";
				//Actualizamos el archivo de configuracion con el nuevo cambio
				cfg.WriteSetting("DefaultLanguage", strLanguage);
			}
			//Utilizar el idioma seleccionado
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(strLanguage);
			// Culture is kept in step with the thread so that Glob.GetCultureString returns text
			// in this same language.
			SharedState.Culture = Thread.CurrentThread.CurrentUICulture;
			return strLanguage;
		}
		#endregion

	}
	/// <summary>
	/// Clase para los diferentes metodos.
	/// </summary>
	internal class Glob
	{
		/// <summary>
		/// Recupera el texto con la variable del archivo de recursos segun el cultureinfo.
		/// </summary>
		public string GetCultureString(string ControlName)
		{
			//Definimos el recurso a utilizar
			System.Resources.ResourceManager rm = new System.Resources.ResourceManager("dralaLio.lang", (this.GetType().Assembly));
			// Looks up the key in this assembly's dralaLio.lang resources for SharedState.Culture,
			// using the usual resource fallback; a key absent from every resource set yields null.
			return rm.GetString(ControlName, SharedState.Culture);
		}
	}
}
