using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Reports (job 12) as frmReport registers JsReportObject, driven through the page stand-in.
    // The page's function names come from the hidden string table, so they are the placeholders ("#172078").
    public class JsReportTests
    {
        static string Run(string line, string waitFor, int ms = 10000)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmReport())
                {
                    var h = frm.Handle;
                    PagePart.Call(frm, line);
                    var end = DateTime.Now.AddMilliseconds(ms);
                    while (DateTime.Now < end && (waitFor == null || !sw.ToString().Contains(waitFor)))
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void StatisticsOfTheLastSevenDaysReachThePageWithTheirTotals()
        {
            var js = Run("frmReport JsReportObject.#172078 [{\"datetype\":3,\"mode\":0,\"where\":\"\"}]", "window.showReportStatistics(");
            Assert.Contains("window.showReportStatistics({\"ReportList\":[", js);
            Assert.Contains("\"ReportTotal\":{\"visitcount\":0", js);
        }

        [Fact]
        public void ACustomRangeOverNinetyDaysIsRefusedAndNoReportIsBuilt()
        {
            var js = Run("frmReport JsReportObject.#172078 [{\"datetype\":0,\"dtbegin\":\"2024-01-01 00:00:00\",\"dtend\":\"2024-06-01 00:00:00\",\"mode\":0}]", null, 1500);
            Assert.Contains("alertMessage('90')", js);
            Assert.DoesNotContain("showReportStatistics", js);
        }
    }
}
