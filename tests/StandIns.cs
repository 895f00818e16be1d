/*
 * Starts the Python helper servers that tests need and writes the settings files in the test
 * folder that point the programs at them. Start and Stop treat a TCP connect to localhost on the
 * port as the sign that a server is up or down. Each of them waits, with no timeout, until that
 * sign changes.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Galsalia.Configuration;

namespace tests
{
	/// <summary>
	/// Starts the stand-ins from stubs/ that a test needs and points the settings in the tests'
	/// folder at them.
	/// </summary>
	internal static class StandIns
	{
		internal static string Folder = AppDomain.CurrentDomain.BaseDirectory;
		internal static string Reports = Path.Combine(Folder, "reports.log");
		/// <summary>
		/// Maps each script name to the sh process that hosts it, so Stop can close that process's
		/// standard input.
		/// </summary>
		private static Hashtable Running = new Hashtable();

		internal static void UseServers(string Servers)
		{
			File.WriteAllText(Path.Combine(Folder, "ServerList.xml"), "<settings>" + Servers + "</settings>");
		}

		internal static void StartDaytime()
		{
			UseServers("<ServerCount>1</ServerCount><Server01>localhost</Server01>");
			Start("daytime.py", "", 13);
		}

		internal static void StartReportService()
		{
			new ConfigFile(ConfigFile.enumSections.appSettings, "dorvedorTime.exe.config", true).WriteSetting("ReportErrorsUrl", "http://localhost:8731/reporterror.asmx");
			File.Delete(Reports);
			Start("reportservice.py", "8731 '" + Reports + "'", 8731);
		}

		private static void Start(string Script, string Arguments, int Port)
		{
			// A server already listening on the port, such as one from an earlier test, is reused
			// rather than started a second time.
			if(Connects(Port))
			{
				return;
			}
			// The stand-in ends when its standard input closes: on Stop, or when this process ends.
			Running[Script] = Process.Start(new ProcessStartInfo("sh", "-c \"python3 '" + Path.Combine(Folder, Script) + "' " + Arguments + " & read x; kill $!\"")
				{ UseShellExecute = false, RedirectStandardInput = true });
			// Blocks until the new server accepts connections; there is no timeout.
			while(Connects(Port) == false)
			{
				Thread.Sleep(100);
			}
		}

		internal static void Stop(string Script, int Port)
		{
			if(Running.Contains(Script))
			{
				((Process)Running[Script]).StandardInput.Close();
				Running.Remove(Script);
			}
			while(Connects(Port))
			{
				Thread.Sleep(100);
			}
		}

		private static bool Connects(int Port)
		{
			try
			{
				new TcpClient("localhost", Port).Close();
				return true;
			}
			catch(SocketException)
			{
				return false;
			}
		}
	}
}
