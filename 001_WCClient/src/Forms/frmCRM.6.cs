/*
 * Hosts the CRM page in an embedded Chromium browser and feeds it data through JavaScript calls.
 * When the page finishes loading, it gets the configuration, permissions and product list through
 * InitBaseData. BeginSearch and GetData rebuild the shared filter fields (sql, order, pageIndex,
 * searchKey, Account_ID). BeginSearch then syncs dictionary and customer data from the server on a
 * pool thread before GetSumData pushes tag counts and the first page. GetData and PageChange go
 * through UpData, which pushes one page. Results return to the UI thread with BeginInvoke, and
 * sequence counters drop stale loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        /// <summary>
        /// Container for designer components, released in Dispose; it stays null unless something
        /// assigns it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Stops Chromium from opening its own popup window and passes the popup's URL to
        /// CheckData.OpenBrowser instead.
        /// </summary>
        private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true from OnBeforePopup cancels the popup in CEF, so this runs even
                // when the target URL is empty.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    WCClient.Code.Common.CheckData.OpenBrowser(e.TargetUrl);
                }

            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("OnBeforePopup error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the page its startup data by calling the page's InitBaseData function with one
        /// JSON object built from Config values, permission strings and products.
        /// </summary>
        private void OnOnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {

                JObject data = new JObject();
                data.Add("AppTitle", AppInfo.AppTitle);
                data.Add("wechatID", WCClient.Code.Config.AccountID);
                data.Add("OperatorID", WCClient.Code.Config.OperatorID);
                data.Add("OperatorName", WCClient.Code.Config.OperatorName);
                data.Add("GroupID", WCClient.Code.Config.GroupID);
                data.Add("Host", WCClient.Code.Config.ServerURL);
                data.Add("MediaURL", WCClient.Code.Config.UploadURL);
                data.Add("FaceURL", WCClient.Code.Config.FaceURL);
                data.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
                data.Add("MPHost", WCClient.Code.Config.MPHost);
                data.Add("ManagQRCode", WCClient.Code.Config.WeChatHost);
                data.Add("Avatar", WCClient.Code.Config.Avatar);

                //role
                var role = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("RoleID-" + WCClient.Code.Config.RoleID, "");

                // Permission values are converted to strings by PermissionHelper before they go to
                // the page.
                data.Add("AccountPermission", WCClient.Code.PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));
                // A role missing from the operator cache gives an empty rolePermission string
                // instead of an exception.
                data.Add("rolePermission", role == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission));
                data.Add("CustomerVisibleFields", WCClient.Code.Config.CustomerVisibleFields);
                data.Add("CustomerFieldsName", WCClient.Code.Config.CustomerFieldsName);
                //products
                List<DictionaryItem> products = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("DictionaryType-" + 4, "");
                // Products are read from the settings cache entry keyed "DictionaryType-4" and
                // serialized as a JSON array.
                data.Add("products", JToken.FromObject(products));

                // Compact JSON is a valid JavaScript object literal, so the page receives the
                // object directly as the argument.
                this.ExecuteJavascript("InitBaseData" + "(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");    //会自己在JS中执行

            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("OnOnLoadEnd error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Registers the dev-tools hot key only when AppGlobal reports dev tools enabled.
        /// </summary>
        private void frmCRM_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                DevToolsHotKey.Register(this);
            }
        }

        /// <summary>
        /// 重写Windows消息事件
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so normal message handling is unchanged; only a
            // key-down for F12 does more.
            base.WndProc(ref m);

            if (m.Msg != DevToolsHotKey.WM_KEYDOWN)
            {
                return;
            }

            bool isF12 = (int)m.WParam == DevToolsHotKey.VK_F12;
            if (!isF12)
            {
                return;
            }

            this.Chromium.ShowDevTools();
        }

        /// <summary>
        /// Filter state shared by BeginSearch, GetData and the loaders: CRBCount holds the selected
        /// TagID and CSRWBCount the selected EventID, and zero means no such filter.
        /// </summary>
        long CRBCount = 0;
        long CSRWBCount = 0;
        /// <summary>
        /// WHERE-clause fragment without the WHERE keyword; loads copy it when they start.
        /// </summary>
        string sql = string.Empty;
        string order = "";
        int pageIndex = 1;
        string searchKey = string.Empty;

        /// <summary>
        /// Starts a new search: marks the search tab, resets paging and filters, builds the filter,
        /// then syncs and loads on a pool thread.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript("$(\".tab-nav-item[data-action-value=" + TabHelper.GetSearchTab() + "]\").addClass(\"selected\");");

            searchKey = string.Empty;
            if (data != null)
            {
                // SearchKey is reset above and only replaced when supplied; Account_ID keeps its
                // previous value when AccountID is absent.
                if (data["SearchKey"] != null)
                {
                    searchKey = data["SearchKey"].ToString();
                }
                if (data["AccountID"] != null)
                {
                    Account_ID = CheckData.Check_Int(data["AccountID"]);
                }
            }

            pageIndex = 1;
            totalCount = 0;
            order = " ORDER BY A.LastChatTime DESC";
            CSRWBCount = 0;
            CRBCount = 0;
            sql = string.Empty;

            // Without permission k8, the operator only sees rows with their own OperatorID.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += "OperatorID = " + Config.OperatorID + " AND ";
            }

            if (!string.IsNullOrEmpty(searchKey))
            {
                // Single quotes in the key are doubled so the key stays inside the quoted LIKE
                // pattern.
                sql += "(CustomName LIKE '%" + searchKey.Replace("'", "''") + "%') AND ";
            }

            if (Account_ID > -1)
            {
                sql += "AccountID = " + Account_ID + " AND ";
            }

            // The always-true term lets the clause end the same way whether or not any filter was
            // added.
            sql += "1 = 1 AND";

            if (sql.EndsWith("AND"))
            {
                // Cuts the final "AND": with operator 5 and no other filter, "OperatorID = 5 AND 1
                // = 1 AND" becomes "OperatorID = 5 AND 1 = 1 ".
                sql = sql.Substring(0, sql.Length - 3);
            }

            new Action(() =>
            {
                BeginSearchData();
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Changes only the page; the current sql and order are reused by UpData.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            this.pageIndex = pageIndex;
            UpData();
        }

        /// <summary>
        /// Runs on a pool thread. It downloads dictionary items, then customer data, in batches
        /// before GetSumData runs on the UI thread.
        /// </summary>
        private void BeginSearchData()
        {
            try
            {
                // At most 6 batches of 800 items are fetched; a null or empty batch, or one
                // shorter than 800, ends the loop.
                int retry = 6;
                int maxCount = 800;
                bool dictionaryChanged = false;
                while (retry > 0)
                {
                    retry--;
                    List<DictionaryItem> dictionaries = WCClient.Code.SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (dictionaries == null || dictionaries.Count == 0)
                    {
                        break;
                    }
                    dictionaryChanged = true;
                    new DictionaryData().UpdateLocalDictionary(dictionaries);
                    if (dictionaries.Count < maxCount)
                    {
                        break;
                    }
                }

                // The dictionary cache is reloaded only if at least one batch was written locally.
                if (dictionaryChanged)
                {
                    WCClient.Code.SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                retry = 6;
                // Customer data uses the same loop with batches of 2000; a null result or a short
                // or null CustomList stops it.
                maxCount = 2000;
                while (retry > 0)
                {
                    retry--;
                    CRMContent content = WCClient.Code.SynchCommonData.DownLoadCrmData(maxCount);
                    if (content == null)
                    {
                        break;
                    }
                    new CRMData().UpdateLocalData(content.CustomList);
                    if (content.CustomList == null || content.CustomList.Count < maxCount)
                    {
                        break;
                    }
                }

                // BeginInvoke needs a live window handle, so nothing is posted once the form is
                // gone or was never shown.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(() =>
                {
                    GetSumData();
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("BeginSearchData error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the filter from the page's tag or event selector, keeping the current searchKey
        /// and Account_ID, then loads page 1.
        /// </summary>
        public void GetData(JObject data)
        {
            pageIndex = 1;
            totalCount = 0;
            order = " ORDER BY A.LastChatTime DESC";
            sql = string.Empty;

            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += "OperatorID = " + Config.OperatorID + " AND ";
            }

            CSRWBCount = 0;
            CRBCount = 0;

            if (data != null)
            {
                int SearchTimeType = WCClient.Code.Common.CheckData.Check_Int(data["SearchTimeType"]);
                int SearchSelectorID = WCClient.Code.Common.CheckData.Check_Int(data["SearchSelectorID"]);
                // SearchTimeType 1 treats the selector as a tag and 2 as an event; for example
                // type 1 with id 7 adds "(TagID = 7) AND ". Other types and ids of zero or less
                // add neither.
                if (SearchSelectorID > 0)
                {
                    if (SearchTimeType == 1)
                    {
                        CRBCount = SearchSelectorID;
                    }
                    else if (SearchTimeType == 2)
                    {
                        CSRWBCount = SearchSelectorID;
                    }
                }
            }

            if (!string.IsNullOrEmpty(searchKey))
            {
                sql += "(CustomName LIKE '%" + searchKey.Replace("'", "''") + "%') AND ";
            }

            if (CSRWBCount > 0)
            {
                sql += "EventID = " + CSRWBCount + " AND ";
            }

            if (CRBCount > 0)
            {
                sql += "(TagID = " + CRBCount + ") AND ";
            }

            if (Account_ID > -1)
            {
                sql += "AccountID = " + Account_ID + " AND ";
            }

            sql += "1 = 1 AND";

            if (sql.EndsWith("AND"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            UpData();
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// Loads one page on a pool thread and passes it to the page's InitListTabData on the UI
        /// thread.
        /// </summary>
        private void UpData()
        {
            this.Chromium.ExecuteJavascript("$(\".tab-nav-item[data-action-value=" + TabHelper.GetListTab() + "]\").addClass(\"selected\");");
            new Action(() =>
            {
                try
                {
                    WCClient.Code.Data.CRMData B = new WCClient.Code.Data.CRMData();
                    // The page and the filter are copied now, so a later PageChange or GetData
                    // cannot mix values into this load.
                    int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = pageIndex, total = 0;
                    string filter = sql;
                    // total is filled through ref with the row count for the whole filter,
                    // not just this page.
                    List<CustomItem> c = B.GetCustomList(page, pageSize, ref total, filter, order);

                    JObject data = new JObject();
                    // An empty or null list is sent as JSON null, not as an empty array.
                    data.Add("List", c == null || c.Count == 0 ? null : JToken.FromObject(c));
                    data.Add("total", total);
                    data.Add("pageIndex", page);
                    data.Add("pageSize", pageSize);
                    data.Add("currentPage", page);
                    // Page count rounds up: 45 rows with a page size of 20 gives 3, and 0 rows
                    // gives 0.
                    data.Add("pagecount", (int)Math.Ceiling((double)total / (double)pageSize));
                    data.Add("recordCount", total);

                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }

                    Action action = new Action(() =>
                    {
                        if (seq == this.listLoads) this.Chromium.ExecuteJavascript("InitListTabData" + "(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");    //会自己在JS中执行
                    });
                    this.BeginInvoke(action);
                }
                catch (Exception ex)
                {
                    LogHelper.Log("UpData error:" + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Like UpData, but it also counts customers for each group tag under the same filter and
        /// sends tags sorted by count, highest first, to InitListTabBindData.
        /// </summary>
        private void GetSumData()
        {
            this.Chromium.ExecuteJavascript("$(\".tab-nav-item[data-action-value=" + TabHelper.GetListTab() + "]\").addClass(\"selected\");");
            new Action(() =>
            {
                try
                {
                    JObject data = new JObject();
                    WCClient.Code.Data.CRMData B = new WCClient.Code.Data.CRMData();
                    // Uses its own counter, tagLoads, so it never discards or is discarded by a
                    // list-only load.
                    int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = pageIndex, total = 0;
                    string filter = sql;
                    List<DictionaryItem> D = new WCClient.Code.Data.DictionaryData().GetGroupTagList();
                    if (D != null && D.Count > 0)
                    {
                        D = B.GetGroupTagCount(D, filter);
                        D = D.OrderByDescending(item => item.num).ToList();
                    }
                    // When there are no group tags, the list from GetGroupTagList is sent as it
                    // is, without counts.
                    data.Add("GroupTag", JToken.FromObject(D));

                    List<CustomItem> c = B.GetCustomList(page, pageSize, ref total, filter, order);
                    data.Add("List", c == null || c.Count == 0 ? null : JToken.FromObject(c));
                    data.Add("total", total);
                    data.Add("pageIndex", page);
                    data.Add("pageSize", pageSize);
                    data.Add("currentPage", page);
                    data.Add("pagecount", (int)Math.Ceiling((double)total / (double)pageSize));
                    data.Add("recordCount", total);

                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }

                    Action action = new Action(() =>
                    {
                        if (seq == this.tagLoads) this.Chromium.ExecuteJavascript("InitListTabBindData" + "(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");    //会自己在JS中执行
                    });
                    this.BeginInvoke(action);
                }
                catch (Exception ex)
                {
                    LogHelper.Log("BeginSearchData error:" + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// Calls the server's wechat API with compact, URL-encoded JSON as the "data" parameter and
        /// returns the response text from RequestCommon.HttpGetData.
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            // The tick count makes each request URL different.
            string url = WCClient.Code.Config.ServerURL + "/api/wechat?accountid=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(url, act, param, file);
        }

        /// <summary>
        /// Same as WeChatHttpRequest but against MPHost over https with an access token; returns an
        /// empty string when no token is available.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                return "";
            }

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = "https://" + WCClient.Code.Config.MPHost + "/api/mp?accountid=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + token.token;
            return WCClient.Code.RequestCommon.HttpGetData(url, act, param, file);
        }

        /// <summary>
        /// Releases designer components before the base form disposes itself and its browser.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: a maximized, centered window of at least 1024 by 800, with frmCRM_Load
        /// wired to Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmCRM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmCRM";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmCRM_Load);
            this.ResumeLayout(false);
        }
    }
}
