using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmHistory : Net.HtmlUI.WinFormium
    {
        public frmHistory()
        {
            InitializeComponent();
            this.LifeSpanHandler.OnBeforePopup += Chromium_OnBeforePopup;
            this.LoadHandler.OnLoadEnd += Chromium_OnLoadEnd;
            this.RequestHandler.OnBeforeResourceLoad += Chromium_OnBeforeResourceLoad;
            this.Chromium.GlobalObject.AddFunction("showDevTools").Execute += JSFunction_Execute;
            this.Chromium.GlobalObject.Add("JsHistoryObject", new WCClient.Code.JSObjects.JsHistoryObject(this));
            this.LoadUrl("ui/History/index.html");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnBeforePopup" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void JSFunction_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject jObject = new JObject();
                jObject.Add("appTitle", AppSettingsHost.IconProvider.AppTitle);
                jObject.Add("accountID", Config.AccountID);
                jObject.Add("operatorID", Config.OperatorID);
                jObject.Add("operatorName", Config.OperatorName);
                jObject.Add("groupID", Config.GroupID);
                jObject.Add("serverURL", Config.ServerURL);
                jObject.Add("uploadURL", Config.UploadURL);
                jObject.Add("faceURL", Config.FaceURL);
                jObject.Add("avatarURL", Config.AvatarURL);
                jObject.Add("mpHost", Config.MPHost);
                jObject.Add("wechatHost", Config.WeChatHost);
                jObject.Add("avatar", Config.Avatar);
                jObject.Add("historyColumns", Config.UserSetting.HistoryColumns);
                jObject.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                string value = (roleItem == null) ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission);
                jObject.Add("operatorPermission", value);
                jObject.Add("customerFieldsName", Config.CustomerFieldsName);
                jObject.Add("customerVisibleFields", Config.CustomerVisibleFields);
                List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>("customer_fields" + 4, "");
                jObject.Add("customerFields", JToken.FromObject(cacheList));
                this.ExecuteJavascript("initData(" + JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnLoadEnd" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                bool flag = e.Request.Url.StartsWith("http://whisper/media/");
                if (flag)
                {
                    bool flag2 = !base.Chromium.WebResources.ContainsKey(e.Request.Url);
                    if (flag2)
                    {
                        string text = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://whisper/media/", ""));
                        bool flag3 = File.Exists(text);
                        if (flag3)
                        {
                            WebResource webResource = base.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, text));
                            bool flag4 = webResource != null;
                            if (flag4)
                            {
                                base.Chromium.WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
                else
                {
                    bool flag5 = e.Request.Url.StartsWith("http://whisper/video/");
                    if (flag5)
                    {
                        bool flag6 = !base.Chromium.WebResources.ContainsKey(e.Request.Url);
                        if (flag6)
                        {
                            string text2 = Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace("http://whisper/video/", ""));
                            bool flag7 = File.Exists(text2);
                            if (flag7)
                            {
                                WebResource webResource2 = base.Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, text2));
                                bool flag8 = webResource2 != null;
                                if (flag8)
                                {
                                    base.Chromium.WebResources.Add(e.Request.Url, webResource2);
                                }
                            }
                        }
                    }
                }
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnBeforeResourceLoad" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmHistory_Load(object sender, EventArgs e)
        {
            bool flag = AppGlobal.DevToolsEnabled();
            if (flag)
            {
                ChromiumCode.CEF.EnableDevTools(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            bool flag = m.Msg == ChromiumCode.CEF.WM_NCRBUTTONDOWN && (int)m.WParam == ChromiumCode.CEF.HTCAPTION;
            if (flag)
            {
                base.Chromium.ShowDevTools();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginSearch(JObject data)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetSearchingText() + "')");
            try
            {
                this.queryData = data;
                int num = WCClient.Code.Common.CheckData.Check_Int(data["timetype"]);
                DateTime now = DateTime.Now;
                this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                this.endTime = DateTime.Now;
                if (num == 0)
                {
                    this.beginTime = WCClient.Code.Common.CheckData.Check_DateTime(data["begintime"]);
                    this.endTime = WCClient.Code.Common.CheckData.Check_DateTime(data["endtime"]);
                    if (this.beginTime == DateTime.MinValue || this.endTime == DateTime.MinValue || this.endTime < this.beginTime)
                    {
                        this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        this.endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else if ((this.endTime - this.beginTime).TotalDays > 90.0)
                    {
                        base.BeginInvoke(new Action(delegate
                        {
                            this.Chromium.ExecuteJavascript("SearchRangeSarting('" + TipsHelper.GetSearchRangeTip() + "')");
                        }));
                        return;
                    }
                }
                else if (num == 2)
                {
                    this.beginTime = this.beginTime.AddDays(-1.0);
                    this.endTime = this.beginTime.AddDays(1.0).AddSeconds(-1.0);
                }
                else if (num == 3)
                {
                    this.beginTime = this.beginTime.AddDays(-7.0);
                }
                else if (num == 4)
                {
                    this.beginTime = this.beginTime.AddDays(-30.0);
                }
                this.currentPage = 1;
                this.totalRecordCount = 0;
                this.order = "session_id desc";
                this.sql = string.Empty;
                bool flag = data["session_id"] != null && !string.IsNullOrEmpty(data["session_id"].ToString());
                if (flag)
                {
                    this.sql = this.sql + " AND (session_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["session_id"].ToString()) + "%' OR session_sub_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["session_id"].ToString()) + "%') ";
                }
                bool flag2 = !PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k4);
                if (flag2)
                {
                    bool flag3 = !PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k56);
                    bool flag4 = PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k55);
                    if (flag4)
                    {
                        bool flag5 = data["customer"] != null && !string.IsNullOrEmpty(data["customer"].ToString());
                        if (flag5)
                        {
                            this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["customer"].ToString()) + "%'";
                        }
                        string text = this.sql;
                        this.sql = string.Concat(new object[]
                        {
                            text,
                            " AND (group_id = ",
                            Config.GroupID,
                            flag3 ? " AND data_source =1 " : "",
                            ") "
                        });
                    }
                    else
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (operator_id = ",
                            Config.OperatorID,
                            flag3 ? " AND data_source =1 " : "",
                            ") "
                        });
                    }
                }
                else
                {
                    bool flag6 = data["customer"] != null && !string.IsNullOrEmpty(data["customer"].ToString());
                    if (flag6)
                    {
                        this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["customer"].ToString()) + "%'";
                    }
                    bool flag7 = !PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k56);
                    if (flag7)
                    {
                        this.sql += " AND data_source =1 ";
                    }
                }
                bool flag28 = data["area"] != null && !string.IsNullOrEmpty(data["area"].ToString());
                if (flag28)
                {
                    this.sql = this.sql + " AND city_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["area"].ToString()) + "%'";
                }
                bool flag8 = data["source"] != null;
                if (flag8)
                {
                    bool flag9 = WCClient.Code.Common.CheckData.Check_Int(data["source"]) > -1;
                    if (flag9)
                    {
                        this.sql = this.sql + " AND (data_source =" + WCClient.Code.Common.CheckData.Check_Int(data["source"]) + ") ";
                    }
                }
                bool flag30 = data["csName"] != null && !string.IsNullOrEmpty(data["csName"].ToString());
                if (flag30)
                {
                    this.sql = this.sql + " AND customer_service_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["csName"].ToString()) + "%'";
                }
                bool flag10 = data["eventType"] != null;
                if (flag10)
                {
                    List<string> list = new List<string>();
                    foreach (JValue jvalue in data["eventType"])
                    {
                        int num2 = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        list.Add(" session_event_state = " + num2 + " ");
                    }
                    bool flag11 = list.Count > 0;
                    if (flag11)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                bool flag12 = data["sourceIsCS"] != null;
                if (flag12)
                {
                    List<string> list = new List<string>();
                    string text2 = string.Empty;
                    foreach (JValue jvalue in data["sourceIsCS"])
                    {
                        text2 = jvalue.ToString();
                        list.Add(" customer_service_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(text2) + "%' ");
                    }
                    bool flag13 = list.Count > 0;
                    if (flag13)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                bool flag14 = data["isVisible"] != null;
                if (flag14)
                {
                    List<string> list = new List<string>();
                    SearchEngine searchEngine = SearchEngine.none;
                    string text2 = string.Empty;
                    bool flag15;
                    foreach (JValue jvalue in data["isVisible"])
                    {
                        int value = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        searchEngine = (SearchEngine)value;
                        text2 = WCClient.Code.Common.CheckData.GetSearchEngineDomain(searchEngine);
                        flag15 = string.IsNullOrEmpty(text2);
                        bool flag16 = flag15;
                        if (flag16)
                        {
                            continue;
                        }
                        list.Add(" source_from LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(text2) + "%' ");
                    }
                    bool flag17 = list.Count > 0;
                    if (flag17)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                bool flag18 = data["result"] != null;
                if (flag18)
                {
                    List<string> list = new List<string>();
                    foreach (JValue jvalue in data["result"])
                    {
                        int num3 = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        list.Add(" session_rated = " + num3 + " ");
                    }
                    bool flag19 = list.Count > 0;
                    if (flag19)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                int num4 = -1;
                int num5 = -1;
                bool flag20 = data["datatype1"] != null;
                if (flag20)
                {
                    num4 = WCClient.Code.Common.CheckData.Check_Int(data["datatype1"]["datatype"]);
                    num5 = WCClient.Code.Common.CheckData.Check_Int(data["datatype1"]["params"]);
                    bool flag21 = num4 > -1;
                    if (flag21)
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (julianday('now','localtime') - julianday(session_time) ",
                            (num4 == 1) ? "<" : ">",
                            num5,
                            ") "
                        });
                    }
                }
                num4 = -1;
                num5 = -1;
                bool flag22 = data["datatype2"] != null;
                if (flag22)
                {
                    num4 = WCClient.Code.Common.CheckData.Check_Int(data["datatype2"]["datatype"]);
                    num5 = WCClient.Code.Common.CheckData.Check_Int(data["datatype2"]["params"]);
                    bool flag23 = num4 > -1;
                    if (flag23)
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (julianday('now','localtime') - julianday(session_endtime) ",
                            (num4 == 1) ? "<" : ">",
                            num5,
                            ") "
                        });
                    }
                }
                bool flag24 = data["date1begintime"] != null && !string.IsNullOrEmpty(data["date1begintime"].ToString());
                if (flag24)
                {
                    this.sql = this.sql + " AND session_time >='" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["date1begintime"].ToString()) + "' AND session_time <= '" + WCClient.Code.Common.StringHelper.StripSQLInjection((data["date1endtime"] ?? data["date1begintime"]).ToString()) + "'";
                }
                bool flag31 = data["visitSubject"] != null && !string.IsNullOrEmpty(data["visitSubject"].ToString());
                if (flag31)
                {
                    this.sql = this.sql + " AND visit_subject LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["visitSubject"].ToString()) + "%'";
                }
                bool flag32 = data["tag"] != null && !string.IsNullOrEmpty(data["tag"].ToString());
                if (flag32)
                {
                    this.sql = this.sql + " AND tag_names LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["tag"].ToString()) + "%'";
                }
                bool flag33 = data["product"] != null && !string.IsNullOrEmpty(data["product"].ToString());
                if (flag33)
                {
                    this.sql = this.sql + " AND product_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["product"].ToString()) + "%'";
                }
                bool flag34 = data["activeType"] != null && !string.IsNullOrEmpty(data["activeType"].ToString());
                if (flag34)
                {
                    bool flag35 = data["values"] != null && WCClient.Code.Common.CheckData.Check_Int(data["values"]) == 1;
                    if (flag35)
                    {
                        this.sql = this.sql + " AND (original_id LIKE '" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["activeType"].ToString()) + "%') ";
                    }
                    else
                    {
                        this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["activeType"].ToString()) + "%'";
                    }
                }
                bool flag36 = data["firstInInput"] != null && !string.IsNullOrEmpty(data["firstInInput"].ToString());
                if (flag36)
                {
                    this.sql = this.sql + " AND first_content LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["firstInInput"].ToString()) + "%'";
                }
                bool flag37 = data["lastInInput"] != null && !string.IsNullOrEmpty(data["lastInInput"].ToString());
                if (flag37)
                {
                    this.sql = this.sql + " AND last_content LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["lastInInput"].ToString()) + "%'";
                }
                bool flag38 = this.sql.EndsWith("OR ");
                if (flag38)
                {
                    this.sql = this.sql.Substring(0, this.sql.Length - 3);
                }
                bool flag39 = this.historyRangeSynced && this.HistoryStartTime == this.beginTime && this.HistoryEndTime == this.endTime;
                if (flag39)
                {
                    this.BeginSearch();
                    return;
                }
                AppGlobal.HistorySyncCompleted -= this.AppGlobal_HistorySyncCompleted;
                AppGlobal.HistorySyncFail -= this.AppGlobal_HistorySyncFail;
                AppGlobal.HistorySyncProgress -= this.AppGlobal_HistorySyncProgress;
                bool flag40 = SynchHistoryData.Start(this.beginTime, this.endTime, "frmHistory");
                if (flag40)
                {
                    AppGlobal.HistorySyncCompleted += this.AppGlobal_HistorySyncCompleted;
                    AppGlobal.HistorySyncFail += this.AppGlobal_HistorySyncFail;
                    AppGlobal.HistorySyncProgress += this.AppGlobal_HistorySyncProgress;
                }
                else
                {
                    this.BeginSearch();
                }
                // The range counts as synced only once its sync has completed.
                this.historyRangeSynced = false;
                this.HistoryStartTime = this.beginTime;
                this.HistoryEndTime = this.endTime;
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.BeginSearch" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PageChange(int pageIndex)
        {
            this.currentPage = pageIndex;
            this.BeginSearch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QuickSearch(string name)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetSearchingText() + "')");
            this.queryData = null;
            this.beginTime = DateTime.MinValue;
            this.endTime = DateTime.MinValue;
            this.currentPage = 1;
            this.totalRecordCount = 0;
            this.order = "session_id desc";
            this.sql = string.Empty;
            this.sql = this.sql + " AND (session_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name) + "%' OR session_sub_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name) + "%') ";
            bool flag2 = !PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k4);
            if (flag2)
            {
                this.sql = this.sql + " AND original_id LIKE '%" + Config.OperatorName + "%'";
            }
            bool flag4 = this.sql.EndsWith("OR ");
            if (flag4)
            {
                this.sql = this.sql.Substring(0, this.sql.Length - 3);
            }
            this.BeginSearch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginSearch()
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetLoadingText() + "')");
            if (this.sql.StartsWith(" AND ")) this.sql = this.sql.Substring(5);
            new Action(this.wait).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncProgress(int DataType, string info)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + info + "')");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncFail(object sender)
        {
            this.BeginSearch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncCompleted()
        {
            this.historyRangeSynced = true;
            this.BeginSearch();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmQuery_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= this.AppGlobal_HistorySyncCompleted;
            AppGlobal.HistorySyncFail -= this.AppGlobal_HistorySyncFail;
            AppGlobal.HistorySyncProgress -= this.AppGlobal_HistorySyncProgress;
            SynchHistoryData.Instance.CancelDownload("frmHistory");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            bool flag = disposing && this.components != null;
            if (flag)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(1008, 825);
            base.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            base.MinimumSize = new System.Drawing.Size(1024, 800);
            base.Name = "frmHistory";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmQuery_FormClosing);
            base.Load += new System.EventHandler(this.frmHistory_Load);
            base.ResumeLayout(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wait()
        {
            try
            {
                List<HSessionItem> list = new WCClient.Code.Data.History.HSessionData().GetHSessionList(this.currentPage, this.pageSize, ref this.totalRecordCount, this.beginTime, this.endTime, this.sql, this.order);
                JObject data = new JObject();
                data.Add("content", (list != null && list.Count != 0) ? JArray.FromObject(list) : null);
                data.Add("total", this.totalRecordCount);
                data.Add("pageindex", this.currentPage);
                data.Add("pageSize", this.pageSize);
                data.Add("currentPage", this.currentPage);
                data.Add("totalPage", (int)Math.Ceiling((double)this.totalRecordCount / (double)this.pageSize));
                data.Add("totalCount", this.totalRecordCount);
                bool flag = this.IsDisposed || !base.IsHandleCreated;
                if (!flag)
                {
                    base.BeginInvoke(new Action(delegate
                    {
                        this.Chromium.ExecuteJavascript("finishList(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.wait" + ex.ToString());
            }
        }

        private int currentPage = 1;

        private int pageSize = 20;

        private int totalRecordCount;

        internal DateTime beginTime;

        internal DateTime endTime;

        private bool historyRangeSynced;

        private JObject queryData;

        internal string sql = string.Empty;

        internal string order = "session_id desc";
    }
}
