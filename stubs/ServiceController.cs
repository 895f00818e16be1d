// Stand-in for the Windows service control manager, compiled into quameTor on non-Windows builds
// only: Mono's ServiceController throws NotImplementedException on Linux. The service <name> is
// <name>.exe in the application's folder, hosted by Debian's mono-service, which writes its
// process id to <name>.lock there and removes it when it stops.
using System.Diagnostics;
using System.IO;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4
	}

	public class ServiceController : ComponentModel.Component
	{
		private string strName;

		public ServiceController(string Name)
		{
			strName = Name;
		}

		/// <summary>
		/// Running while the lock file names a live process, else Stopped.
		/// </summary>
		public ServiceControllerStatus Status
		{
			get
			{
				if(File.Exists(GetPath(".exe")) == false)
				{
					throw new InvalidOperationException("Service " + strName + " was not found on computer '.'.");
				}
				return GetProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
			}
		}
		public void Start()
		{
			Process.Start(new ProcessStartInfo("mono-service", "-d:\"" + AppDomain.CurrentDomain.BaseDirectory + "\" -l:\"" +
				GetPath(".lock") + "\" \"" + GetPath(".exe") + "\"") { UseShellExecute = false }).WaitForExit();
		}
		/// <summary>
		/// Polls Status until it is Desired; TimeoutException when Timeout passes first.
		/// </summary>
		public void WaitForStatus(ServiceControllerStatus Desired, TimeSpan Timeout)
		{
			for(DateTime dteEnd = DateTime.Now + Timeout; Status != Desired; Threading.Thread.Sleep(250))
			{
				if(DateTime.Now > dteEnd)
				{
					throw new TimeoutException();
				}
			}
		}
		public void Stop()
		{
			Process.Start(new ProcessStartInfo("kill", "-TERM " + GetProcessId()) { UseShellExecute = false }).WaitForExit();
		}
		private string GetPath(string Extension)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strName + Extension);
		}
		private int GetProcessId()
		{
			int intProcessId = 0;
			if(File.Exists(GetPath(".lock")))
			{
				int.TryParse(File.ReadAllText(GetPath(".lock")).Trim(), out intProcessId);
			}
			return Directory.Exists("/proc/" + intProcessId) ? intProcessId : 0;
		}
	}
}
