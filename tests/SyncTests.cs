/*
 * Checks TimeSync results in dorvedorTime.xml and the Options window. A sync against the local
 * daytime server fills every result and text box. A ServerCount whose Server01 key is absent is
 * reported in NextSyncTime without asking any server. An unhealthy answer is asked again until the
 * failure is saved.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Galsalia.Configuration;
using quameTor;
using Xunit;

namespace tests
{
	public class SyncTests
	{
		/// <summary>
		/// Opened as XML, so each setting is a child element of the root.
		/// </summary>
		private static ConfigFile Results = new ConfigFile(ConfigFile.enumSections.XML, "dorvedorTime.xml", true);

		[Fact]
		public void SyncNowFillsResultsAndWindowFromTheServer()
		{
			StandIns.StartDaytime();
			Options objOptions = TrayTests.OpenOptions();
			try
			{
				((Button)TrayTests.Find(objOptions, "butSyncNow")).PerformClick();

				DateTime dteAfter = DateTime.Parse(Results.ReadSetting("SystemTimeAfterUpdate"));
				// Reading right after PerformClick relies on the sync finishing before the click
				// returns. The range allows one second of skew and five seconds since the sync.
				Assert.InRange(DateTime.UtcNow - dteAfter, TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(5));
				Assert.Equal("24", Results.ReadSetting("FrequencyTime"));
				// With FrequencyTime 24, a LastSyncTime of 10:00 gives a NextSyncTime of 10:00 the
				// next day.
				Assert.Equal(DateTime.Parse(Results.ReadSetting("LastSyncTime")).AddHours(24), DateTime.Parse(Results.ReadSetting("NextSyncTime")));
				Assert.Equal(Results.ReadSetting("SystemTimeAfterUpdate") + " (UTC)", TrayTests.Find(objOptions, "txtAfterChange").Text);
				Assert.Equal(Results.ReadSetting("SystemTimeBeforeUpdate") + " (UTC)", TrayTests.Find(objOptions, "txtBeforeChange").Text);
				Assert.Equal(Results.ReadSetting("LastSyncTime"), TrayTests.Find(objOptions, "txtLastUpdate").Text);
				Assert.Equal(Results.ReadSetting("NextSyncTime"), TrayTests.Find(objOptions, "txtNextUpdate").Text);
				Assert.Equal(Results.ReadSetting("DateTimeDiff"), TrayTests.Find(objOptions, "txtDateDiff").Text);
			}
			finally
			{
				objOptions.Close();
			}
		}

		[Fact]
		public void MissingServerKeyIsNamedInNextSyncTimeAndNoServerIsAsked()
		{
			File.Delete(Path.Combine(StandIns.Folder, "dorvedorTime.xml"));
			StandIns.UseServers("<ServerCount>1</ServerCount>");
			new dralaLio.TimeSync("en-us").SynchronizeClock();
			Assert.Equal("(No time server is named by the key 'Server01')", Results.ReadSetting("NextSyncTime"));
			Assert.Equal("", Results.ReadSetting("SystemTimeBeforeUpdate"));
		}

		[Fact]
		public async Task UnhealthyServerIsAskedElevenTimesThenTheFailureIsSaved()
		{
			StandIns.Stop("daytime.py", 13);
			StandIns.UseServers("<ServerCount>1</ServerCount><Server01>localhost</Server01>");
			// Resets the shared retry counter so that a value left by an earlier test does not
			// change how many answers are requested.
			dralaLio.SharedState.intRetryCount = 0;
			// Listens on port 13 in place of the daytime script stopped above, so every connection
			// can be counted.
			TcpListener objServer = new TcpListener(IPAddress.Loopback, 13);
			objServer.Start();
			int intAnswers = 0;
			Task objServing = Task.Run(() =>
			{
				// health 1 at place 30: the server is not healthy
				byte[] arrAnswer = Encoding.ASCII.GetBytes("\n61387 26-12-13 22:00:00 00 0 1   0.0 UTC(NIST) * \n");
				while(true)
				{
					using(TcpClient objClient = objServer.AcceptTcpClient())
					{
						intAnswers++;
						objClient.GetStream().Write(arrAnswer, 0, arrAnswer.Length);
					}
				}
			});
			try
			{
				Task objSync = Task.Run(() => new dralaLio.TimeSync("en-us").SynchronizeClock());
				// Fails unless SynchronizeClock finishes within 20 seconds.
				Assert.Same(objSync, await Task.WhenAny(objSync, Task.Delay(20000)));
				// Every connection gets the same unhealthy answer, so all eleven requests fail.
				Assert.Equal(11, intAnswers);
				Assert.Equal("(Synchronization failed)", Results.ReadSetting("NextSyncTime"));
			}
			finally
			{
				objServer.Stop();
			}
		}
	}
}
