/*
 * Checks that a TimeSync made with it-it, which is not in Globalization's list, leaves no
 * dorvedorTime.xml after SynchronizeClock.
 */
using System;
using System.IO;
using Xunit;

namespace tests
{
	public class GlobalizationTests
	{
		[Fact]
		public void UnsupportedLanguageDoesNotSynchronise()
		{
			string strResults = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dorvedorTime.xml");
			File.Delete(strResults);
			new dralaLio.TimeSync("it-it").SynchronizeClock();
			Assert.False(File.Exists(strResults));
		}
	}
}
