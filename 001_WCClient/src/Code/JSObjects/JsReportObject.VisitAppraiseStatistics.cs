/*
 * Builds visit and appraisal statistics on a background task and hands them to the embedded
 * browser as JSON. Each public method picks day grouping (mode 0) or hour grouping (any other
 * mode) and fills in default parent and where values when they are null. It then queries history
 * over startDate to endDate for the pages that ResolvePageList(where) returns, and turns each
 * returned key/value pair into parallel JSON arrays. The finished object is passed to the form's
 * UI thread with BeginInvoke and run as script in a browser frame, with parent placed before it.
 * Exceptions are logged and not rethrown, so a caller gets no result or error back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject:Chromium.WebBrowser.JSObject
    {
        public void StatisticVisitByDay(string parent=null,string where= null)
        {
            // Mode 0 selects the day-based query.
            StatisticVisitByDayAndHour(parent,0,  where);
        }
        public void StatisticVisitByHour(string parent = null, string where = null)
        {
            // Mode 1 selects the hour-based query, as any nonzero mode would.
            StatisticVisitByDayAndHour(parent, 1, where);
        }
        public void StatisticVisitByDayAndHour(string parent= null, int mode=0,string where= null)
        {
            // Only null triggers these defaults; an empty string passed in is used as it stands.
            parent = parent ?? mUc1gxWAOMJIsgCjEZE(503619);
            where = where ?? mUc1gxWAOMJIsgCjEZE(19597);
            // The method returns at once, and the task reads history, startDate and endDate when
            // it runs, not when the method was called.
            Task.Factory.StartNew(() =>
            {
                try
                {

                    JObject report = new JObject();
                    // A mode of 0 goes to StatisticVisitByDay; mode 1, 2 or -1 all go to
                    // StatisticVisitByHour.
                    var st = mode == 0 ? this.history.StatisticVisitByDay(this.startDate, this.endDate, this.ResolvePageList(where))
                                       : this.history.StatisticVisitByHour(this.startDate, this.endDate, this.ResolvePageList(where));
                    // When st is null the report stays an empty object, and it is still sent to
                    // the page as {}.
                    if (st != null)
                    {
                        JArray timearr = new JArray();
                        JArray visitorcount = new JArray();
                        JArray visitcount = new JArray();
                        JArray pagecount = new JArray();
                        // The four arrays stay index-aligned: the nth time key and the nth counts
                        // come from the same item, in the order st enumerates.
                        foreach (var item in st)
                        {
                            timearr.Add(item.Key);
                            visitorcount.Add(item.Value.visitorcount);
                            visitcount.Add(item.Value.visitcount);
                            pagecount.Add(item.Value.pagecount);
                        }
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448182), timearr);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448662), visitorcount);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448690), visitcount);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(415738), pagecount);
                    }



                    // Without a window handle BeginInvoke cannot post to the form, so delivery is
                    // skipped when there is no handle or the form is disposed.
                    if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                    {
                        // BeginInvoke queues the browser call on the form's UI thread and does not
                        // wait for it.
                        this.reportForm.BeginInvoke((Action)(() =>
                        {
                            //执行其他工作线程数据操作
                            this.reportForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GDW0hjWIw4Y(18260)).ExecuteJavaScript(parent + global::StringTable.ResourceLookup.GDW0hjWIw4Y(448714) + JsonConvert.SerializeObject(report, Formatting.None) + global::StringTable.ResourceLookup.GDW0hjWIw4Y(500));

                        }));

                    }
                }catch(Exception ex)
                {
                        // Any failure in the query, the JSON building or the invoke ends here, and
                        // the page receives nothing.
                        WCClient.Code.Common.LogHelper.Log(global::StringTable.ResourceLookup.GDW0hjWIw4Y(173156) + ex.ToString());
                }
            });
        }
        public void StatisticAppraiseByDay(string parent= null, string where= null)
        {
            StatisticAppraiseByDayAndHour(parent, 0, where);
        }
        public void StatisticAppraiseByHour(string parent = null, string where = null)
        {
            StatisticAppraiseByDayAndHour(parent, 1, where);
        }
        /// <summary>
        /// Follows the same flow as StatisticVisitByDayAndHour but reads appraisal score fields.
        /// </summary>
        public void StatisticAppraiseByDayAndHour(string parent = null, int mode= 0,string where= null)
        {
            parent = parent ?? mUc1gxWAOMJIsgCjEZE(503619);
            where = where ?? mUc1gxWAOMJIsgCjEZE(19597);
            Task.Factory.StartNew(() =>
            {
                try
                {

                    JObject report = new JObject();

                    // As above, mode 0 means by day and every other value means by hour.
                    var st = mode == 0 ? this.history.StatisticAppraiseByDay(this.startDate, this.endDate, this.ResolvePageList(where))
                                       : this.history.StatisticAppraiseByHour(this.startDate, this.endDate, this.ResolvePageList(where));
                    // A null result still sends an empty object to the page.
                    if (st != null )
                    {
                        JArray timearr = new JArray();
                        JArray scoregood = new JArray();
                        JArray scoregeneral = new JArray();
                        JArray scorebad = new JArray();
                        JArray scorecount = new JArray();
                        // Each score goes to its own array, so adding scorebad first does not
                        // change which key it is stored under.
                        foreach (var item in st)
                        {
                            timearr.Add(item.Key);
                            scorebad.Add(item.Value.scorebad);
                            scoregood.Add(item.Value.scoregood);
                            scoregeneral.Add(item.Value.scoregeneral);
                            scorecount.Add(item.Value.scorecount);
                        }

                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448182), timearr);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448362), scoregood);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448384), scoregeneral);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448412), scorebad);
                        report.Add(global::StringTable.ResourceLookup.GDW0hjWIw4Y(448766), scorecount);
                    }


                    // The same handle and disposal check guards delivery of the appraisal report.
                    if (this.reportForm.IsHandleCreated && !this.reportForm.IsDisposed)
                    {
                        this.reportForm.BeginInvoke((Action)(() =>
                        {
                            //执行其他工作线程数据操作
                            this.reportForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GDW0hjWIw4Y(18260)).ExecuteJavaScript(parent + global::StringTable.ResourceLookup.GDW0hjWIw4Y(448790) + JsonConvert.SerializeObject(report, Formatting.None) + global::StringTable.ResourceLookup.GDW0hjWIw4Y(500));

                        }));
                        
                    }

                }
                catch (Exception ex)
                {
                        // The logged prefix differs from the visit method's, so the log shows
                        // which report failed.
                        WCClient.Code.Common.LogHelper.Log(global::StringTable.ResourceLookup.GDW0hjWIw4Y(173222) + ex.ToString());
                }
            });
        }

    }
}
