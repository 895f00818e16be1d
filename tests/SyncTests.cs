using System;
using System.IO;
using System.Windows.Forms;
using Galsalia.Configuration;
using quameTor;
using Xunit;

namespace tests
{
	public class SyncTests
	{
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
				Assert.InRange(DateTime.UtcNow - dteAfter, TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(5));
				Assert.Equal("24", Results.ReadSetting("FrequencyTime"));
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
	}
}
