/*
 * Checks Live Update through Update.log. Opening Options starts Update.exe once with /SilentCheck
 * /NoIcon, and the Live Update button starts it again with no arguments.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using quameTor;
using Xunit;

namespace tests
{
	public class LiveUpdateTests
	{
		[Fact]
		public void SilentCheckRunsOnceAfterOpeningAndTheButtonStartsTheUpdater()
		{
			string strLog = Path.Combine(StandIns.Folder, "Update.log");
			File.Delete(strLog);
			Options objOptions = TrayTests.OpenOptions();
			try
			{
				// Pumps window messages for eight seconds, so the check has time to run and a
				// repeat would be logged.
				for(DateTime dteEnd = DateTime.Now.AddSeconds(8); DateTime.Now < dteEnd; Thread.Sleep(50))
				{
					Application.DoEvents();
				}
				// Each log line is the time, a tab and the arguments, so keeping the text from the
				// tab onward drops the time.
				Assert.Equal(new string[] {"\t/SilentCheck /NoIcon"}, Array.ConvertAll(File.ReadAllLines(strLog), l => l.Substring(l.IndexOf('\t'))));

				((Button)TrayTests.Find(objOptions, "butLiveUpdate")).PerformClick();
				for(int i = 0; i < 50 && File.ReadAllLines(strLog).Length < 2; i++)
				{
					Thread.Sleep(100);
				}
				Assert.Equal(new string[] {"\t/SilentCheck /NoIcon", "\t"}, Array.ConvertAll(File.ReadAllLines(strLog), l => l.Substring(l.IndexOf('\t'))));
			}
			finally
			{
				objOptions.Close();
			}
		}
	}
}
