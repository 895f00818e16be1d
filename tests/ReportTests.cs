/*
 * Checks error reporting during synchronization. A refused connection is posted once as JSON, with
 * the source, version, message and stack trace. A report service that cannot be reached does not
 * make SynchronizeClock throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using Xunit;

namespace tests
{
	public class ReportTests
	{
		[Fact]
		public void RefusedConnectionIsReportedToTheReportService()
		{
			StandIns.StartReportService();
			StandIns.UseServers("<ServerCount>1</ServerCount><Server01>localhost</Server01>");
			// With the daytime server stopped, the connection to localhost on port 13 is refused.
			StandIns.Stop("daytime.py", 13);

			new dralaLio.TimeSync("en-us").SynchronizeClock();

			string[] arrReports = File.ReadAllLines(StandIns.Reports);
			Assert.Single(arrReports);
			Dictionary<string, string> objReport = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(arrReports[0]);
			Assert.Equal("<REPORT_ERRORS_PASSWORD>", objReport["Password"]);
			Assert.Equal("dralaLio [en-us]", objReport["strAppSource"]);
			Assert.Equal("[1.0] 1.0.0.0", objReport["strVersion"]);
			Assert.Contains("Connection refused", objReport["strErrorMsg"]);
			Assert.EndsWith("[localhost]. InnerException()", objReport["strErrorMsg"]);
			Assert.Contains("at dralaLio.TimeSync.SynchronizeClock", objReport["strStackTrace"]);
		}

		[Fact]
		public void UnsentReportDoesNotStopTheSynchronization()
		{
			StandIns.StartReportService();
			// With the report service down and a .invalid host name that never resolves, both the
			// sync and its report fail.
			StandIns.Stop("reportservice.py", 8731);
			StandIns.UseServers("<ServerCount>1</ServerCount><Server01>nosuchhost.invalid</Server01>");

			Assert.Null(Record.Exception(() => new dralaLio.TimeSync("en-us").SynchronizeClock()));
		}
	}
}
