/*
 * Handlers that page JavaScript calls through the Chromium V8 bridge, plus two helpers that turn
 * distribution rows into display rows. Each handler creates its own state object and sets its
 * owner to this instance. It copies the first script argument, usually parsed as a JSON object,
 * into that object, along with any save path the user picks. It then starts the object's Execute
 * on a background thread, so the script call returns before the work finishes. Handlers given no
 * arguments do nothing, except TipNumber, which runs with a default method.
 */
namespace WCClient.Code.JSObjects
{
    using ChromeUI.CommonUIControls;
    using Chromium.WebBrowser;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NPOI.HSSF.Util;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;
    using NPOI.SS.Util;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using WCClient;
    using WCClient.Code.BaiDu;
    using WCClient.Code.Common;
    using WCClient.Code.Models;
    using WCClient.Code.WeiXin;
    using WCClient.Frm;

    public partial class JsDouyinObject : JSObject
    {
        /// <summary>
        /// Starts an export to a user-chosen .xls file. It reads the page size and total count from
        /// the JSON argument, works out the page count, and runs a script in the main frame
        /// formatted with 1 and that count. RunState.Execute does the rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Run(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            RunState state = new RunState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                // JSON parsing runs on the calling thread before the dialog opens, so invalid JSON
                // throws here and no dialog appears.
                state.jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "excel(*.xls)|*.xls";
                dialog.FileName = "";
                // Cancelling the dialog ends the call before any work is queued.
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                state.filename = dialog.FileName;
                // A missing size or total key yields null, which Convert.ToInt32 turns into 0.
                state.pagesize = Convert.ToInt32(state.jobj["size"]);
                int totalcount = Convert.ToInt32(state.jobj["total"]);
                // This is ceiling division over doubles. For example, a total of 95 with size 20
                // gives 4.75, which rounds up to 5 pages, while a total of 100 gives exactly 5.
                state.totalpage = (int) Math.Ceiling((double) (((double) totalcount) / ((double) state.pagesize)));
                this.mainForm.WebBrowser.Browser.GetFrame("").ExecuteJavascript("" + string.Format("", 1, state.totalpage) + "");
                // BeginInvoke with no callback runs Execute on a thread-pool thread. The state
                // object is the only thing handed over, so every field must be set before this
                // line.
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Passes the parsed JSON argument to OpenBrowseState.Execute on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenBrowse(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            OpenBrowseState state = new OpenBrowseState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                state.obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BrowsingRecord(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            BrowsingRecordState state = new BrowsingRecordState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                state.jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // The method defaults to "load" when the JSON has no data key; a present key is
                // cast to string and replaces it.
                state.method = "load";
                if (state.jobj["data"] != null)
                {
                    state.method = (string) state.jobj["data"];
                }
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TipNumber(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            TipNumberState state = new TipNumberState();
            state.owner = this;
            // Unlike the other handlers, this one queues work even with no arguments, using the
            // default method.
            state.method = "load";
            if ((e.Arguments != null) && (e.Arguments.Length != 0))
            {
                // Any first argument is converted to text and trimmed of surrounding whitespace.
                state.method = e.Arguments[0].ToString().Trim();
            }
            new Action(state.Execute).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReqOpenAppidBrowser(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            ReqOpenAppidBrowserState state = new ReqOpenAppidBrowserState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                // The argument is passed on as raw text, not parsed as JSON.
                state.appid = e.Arguments[0].ToString();
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Turns distribution rows into display rows with a label, a count and a share of the
        /// total. Flag chooses how item codes become labels. "EveryTime" and "Sex" map fixed codes
        /// to fixed labels, with "未知" for anything else, and any other flag keeps the item itself
        /// as the label.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ModeOne> GetModeOne(List<WCClient.Code.Models.EveryDistributions> list, string Flag)
        {
            List<ModeOne> etdata = new List<ModeOne>();
            ModeOne modeOne = null;
            WCClient.Code.Models.EveryDistributions everydis = null;
            try
            {
                // The sum of all values is the denominator for every percent. With an empty list
                // the loop never runs and an empty list is returned.
                double sum = list.Sum<WCClient.Code.Models.EveryDistributions>(c => c.value);
                int total = 0;
                for (int i = 0; i < list.Count; i++)
                {
                    everydis = list[i];
                    modeOne = new ModeOne();
                    if (Flag == "EveryTime")
                    {
                        if (string.Compare(everydis.item, "时段") == 0)
                        {
                            modeOne.name = "凌晨(0-5)";
                        }
                        else if (string.Compare(everydis.item, "0") == 0)
                        {
                            modeOne.name = "早间(5-11)";
                        }
                        else if (string.Compare(everydis.item, "1") == 0)
                        {
                            modeOne.name = "中午(11-14)";
                        }
                        else if (string.Compare(everydis.item, "2") == 0)
                        {
                            modeOne.name = "下午(14-18)";
                        }
                        else
                        {
                            modeOne.name = "未知";
                        }
                    }
                    else if (Flag == "Sex")
                    {
                        if (everydis.item == "0")
                        {
                            modeOne.name = "男性";
                        }
                        else if (everydis.item == "1")
                        {
                            modeOne.name = "女性";
                        }
                        else
                        {
                            modeOne.name = "未知";
                        }
                    }
                    else
                    {
                        modeOne.name = everydis.item;
                    }
                    if (everydis.value > 1000.0)
                    {
                        // Values above 1000 are shown in units of ten thousand, rounded to one
                        // decimal. For example, 12345 becomes "1.2万" and 1600 becomes "0.2万",
                        // while values of 1000 and below are printed unchanged.
                        modeOne.number = Math.Round(Convert.ToDecimal((double) (((double) everydis.value) / 10000.0)), 1) + "万";
                    }
                    else
                    {
                        modeOne.number = everydis.value.ToString();
                    }
                    if (i == list.Count)
                    {
                        modeOne.percent = (100 - total) + "%";
                    }
                    else
                    {
                        // The "#.00%" format multiplies by 100, so a value of 30 out of a sum of
                        // 120 gives "25.00%". The text without the sign is added to total through
                        // CheckData.Check_Int.
                        modeOne.percent = (((double) everydis.value) / ((double) sum)).ToString("#.00%");
                        total += CheckData.Check_Int(modeOne.percent.Replace("%", ""));
                    }
                    etdata.Add(modeOne);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as from a null list, is logged and the rows built so far are
                // returned.
                LogHelper.Log("更新粉丝GetModeOnee出现错误：" + ex.ToString());
            }
            return etdata;
        }

        /// <summary>
        /// Builds display rows whose percent is fans_sum divided by all_sum, stored as text without
        /// the percent sign. Under "FlowForm", flow codes "1" to "4" map to fixed page labels and
        /// other codes leave the name unset. Any other flag uses the flow code itself as the name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<ModeOne> GetFlowModeOne(List<WCClient.Code.Models.FlowContributions> list, string Flag)
        {
            List<ModeOne> etdata = new List<ModeOne>();
            ModeOne modeOne = null;
            WCClient.Code.Models.FlowContributions everydis = null;
            try
            {
                for (int i = 0; i < list.Count; i++)
                {
                    everydis = list[i];
                    modeOne = new ModeOne();
                    if (Flag == "FlowForm")
                    {
                        if (everydis.flow == "1")
                        {
                            modeOne.name = "短视频频道";
                        }
                        else if (everydis.flow == "2")
                        {
                            modeOne.name = "朋友页";
                        }
                        else if (everydis.flow == "3")
                        {
                            modeOne.name = "作品页";
                        }
                        else if (everydis.flow == "4")
                        {
                            modeOne.name = "最近访客页";
                        }
                    }
                    else
                    {
                        modeOne.name = everydis.flow;
                    }
                    // Rows with all_sum below 1 get "0.00", which avoids dividing by zero.
                    if (everydis.all_sum >= 1L)
                    {
                        // For example, 3 out of 4 gives "75.00%", stored as "75.00". Because "#"
                        // drops the leading zero, 0 out of 4 gives ".00".
                        modeOne.percent = (((double) everydis.fans_sum) / ((double) everydis.all_sum)).ToString("#.00%");
                        modeOne.percent = modeOne.percent.Replace("%", "");
                    }
                    else
                    {
                        modeOne.percent = "0.00";
                    }
                    etdata.Add(modeOne);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新粉丝GetModeOnee出现错误：" + ex.ToString());
            }
            return etdata;
        }

        /// <summary>
        /// Passes the parsed JSON argument to VideoAnalysisState.Execute on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void VideoAnalysis(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            VideoAnalysisState state = new VideoAnalysisState();
            state.owner = this;
            if ((e.Arguments != null) && (e.Arguments.Length != 0))
            {
                state.obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Passes the parsed JSON argument to BatchVerifyLinkState.Execute on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BatchVerifyLink(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            BatchVerifyLinkState state = new BatchVerifyLinkState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                state.obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Passes the parsed JSON argument to XPathFillInState.Execute on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void XPathFillIn(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            XPathFillInState state = new XPathFillInState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                state.obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// Asks for the .xls path before parsing the argument, so cancelling skips parsing
        /// entirely. A script runs in the main frame before the work is queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BrowsingRecordDowload(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            BrowsingRecordDowloadState state = new BrowsingRecordDowloadState();
            state.owner = this;
            if (e.Arguments != null && e.Arguments.Length != 0)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "excel(*.xls)|*.xls";
                dialog.FileName = "";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                state.filename = dialog.FileName;
                this.mainForm.WebBrowser.Browser.GetFrame("").ExecuteJavascript("" + "" + "");
                // Parsing happens after the dialog and the script call, so an argument that is not
                // a JSON object throws here on the handler's thread rather than inside Execute.
                state.obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                new Action(state.Execute).BeginInvoke(null, null);
            }
        }
    }
}
