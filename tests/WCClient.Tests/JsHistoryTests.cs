using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // History (job 11) as frmHistory registers JsHistoryObject, driven through the page stand-in.
    // The page's function names come from the hidden string table, so they are the placeholders ("#117802").
    public class JsHistoryTests
    {
        // Runs one page call on a fresh history window and collects the scripts sent back to the page.
        static string Run(string line, string waitFor, int ms = 10000)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmHistory())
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
        public void PageChangeListsTheRequestedPageFromTheLocalDatabase()
        {
            var js = Run("frmHistory JsHistoryObject.#117802 [2]", "finishList(");
            Assert.Contains("finishList(", js);
            Assert.Contains("\"pageindex\":2", js);
        }

        [Fact]
        public void SearchOverNinetyDaysIsRefusedWithTheRangeTip()
        {
            var js = Run("frmHistory JsHistoryObject.#117776 [{\"timetype\":0,\"begintime\":\"2024-01-01 00:00:00\",\"endtime\":\"2024-06-01 00:00:00\"}]", "SearchRangeSarting(");
            Assert.Contains("SearchRangeSarting(", js);
            Assert.DoesNotContain("finishList(", js);
        }
    }
}
