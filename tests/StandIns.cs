using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace tests
{
	/// <summary>
	/// Starts the stand-ins from stubs/ that a job needs, once per test run, and points the
	/// settings in the tests' folder at them.
	/// </summary>
	internal static class StandIns
	{
		internal static string Folder = AppDomain.CurrentDomain.BaseDirectory;
		private static System.Collections.ArrayList Running = new System.Collections.ArrayList();

		internal static void UseServers(string Servers)
		{
			File.WriteAllText(Path.Combine(Folder, "ServerList.xml"), "<settings>" + Servers + "</settings>");
		}

		internal static void StartDaytime()
		{
			UseServers("<ServerCount>1</ServerCount><Server01>localhost</Server01>");
			Start("daytime.py", "", 13);
		}

		internal static void Start(string Script, string Arguments, int Port)
		{
			if(Connects(Port))
			{
				return;
			}
			// The stand-in ends when this process ends and its standard input closes.
			Running.Add(Process.Start(new ProcessStartInfo("sh", "-c \"python3 '" + Path.Combine(Folder, Script) + "' " + Arguments + " & read x; kill $!\"")
				{ UseShellExecute = false, RedirectStandardInput = true }));
			while(Connects(Port) == false)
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
