/*
 * Checks that Start.StartStopService starts the dorvedorTime service, which writes its results to
 * dorvedorTime.xml, and that a second call stops it.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Galsalia.Configuration;
using quameTor;
using Xunit;

namespace tests
{
	public class ServiceTests
	{
		/// <summary>
		/// Polls Condition every 100 ms for up to 30 seconds (300 × 100 ms). On timeout it returns
		/// without error, and the caller's assertion then fails.
		/// </summary>
		private static void WaitFor(Func<bool> Condition)
		{
			for(int i = 0; i < 300; i++)
			{
				try
				{
					if(Condition())
					{
						return;
					}
				}
				catch(System.Xml.XmlException)
				{
					// the service is writing the file
				}
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void StartStopServiceStartsTheServiceThatSynchronisesThenStopsIt()
		{
			StandIns.StartDaytime();
			File.Delete(Path.Combine(StandIns.Folder, "dorvedorTime.xml"));
			ConfigFile cfgResults = new ConfigFile(ConfigFile.enumSections.appdata, "dorvedorTime.xml", true);
			ServiceController objService = new ServiceController("dorvedorTime");
			Start objStart = new Start();
			try
			{
				objStart.StartStopService();
				WaitFor(() => objService.Status == ServiceControllerStatus.Running && File.Exists(cfgResults.GetConfigFilePath("dorvedorTime.xml", true)));
				Assert.Equal(ServiceControllerStatus.Running, objService.Status);
				WaitFor(() => cfgResults.ReadSetting("NextSyncTime") != "");
				DateTime dteAfter = DateTime.Parse(cfgResults.ReadSetting("SystemTimeAfterUpdate"));
				// The value is compared with UTC. The range allows one second of clock skew and up
				// to 30 seconds between the sync and this check.
				Assert.InRange(DateTime.UtcNow - dteAfter, TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(30));

				objStart.StartStopService();
				WaitFor(() => objService.Status == ServiceControllerStatus.Stopped);
				Assert.Equal(ServiceControllerStatus.Stopped, objService.Status);
			}
			finally
			{
				// Stops a service left running by a failed assertion, so later tests find it
				// stopped.
				if(objService.Status == ServiceControllerStatus.Running)
				{
					objService.Stop();
				}
				objStart.Close();
			}
		}
	}
}
