/*
 * Loads one saved chat session by id on a background thread and sends it to the history window's
 * page as a single JSON object. The object holds the session, its record sets (from HistoryData,
 * or from TmpData when the first source returns none), the cached quick-text and product
 * dictionary lists, and the matching customer record when one exists. The page receives it through
 * parseHistoryData, run on the window's UI thread. If the session is not found, the page is not
 * called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code.Common;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code.Models;
using WCClient.Code.Data;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 交给ChromeUI的JS对象
    /// </summary>
    public partial class JsHistoryObject : JSObject
    {
        /// <summary>
        /// 获取聊天记录
        /// </summary>
        /// <param name="sessionid">会话ID</param>
        public void GetTmpSession(long sessionid)
        {
            // The queries run off the caller's thread, so the method returns at once and the page
            // gets its data later.
            Thread th = new Thread(() =>
            {
                try
                {
                    // 查询一个会话的所有聊天记录
                    HistoryData data = new HistoryData();
                    HSessionItem session = data.GetHSessionItem(sessionid);
                    if (session == null)
                        return;

                    JObject obj = new JObject();
                    // 添加会话信息
                    obj.Add("session", JToken.FromObject(session));
                    // 添加聊天记录
                    List<TmpSessionData> list = null;
                    // The same visitor id and arguments are passed to the fallback source below,
                    // so both sources are queried the same way.
                    list = data.GetHistoryData(session.visitorid, 0, 0);
                    if (list == null || list.Count == 0)
                    {                       
                        TmpData tmpdata=new TmpData();
                        list = tmpdata.GetHistoryData(session.visitorid, 0, 0);
                    }

                    JArray arr = null;
                    if (list != null && list.Count > 0)
                    {
                        arr = new JArray();
                        foreach (TmpSessionData item in list)
                        {
                            JObject jo = new JObject();
                            jo.Add("session", JToken.FromObject(item.session));
                            jo.Add("msgs", JToken.FromObject(item.msgs));
                            jo.Add("tracks", JToken.FromObject(item.tracks));

                            arr.Add(jo);
                        }
                    }
                    // arr stays null when neither source returns records, so "list" reaches the
                    // page as null rather than an empty array.
                    obj.Add("list", arr);

                    // 添加字典数据
                    List<DictionaryItem> quickitems = SettingCacheManager.GetCacheList<DictionaryItem>(DataCacheType.数据字典.ToString() + (int)DictionaryType.快捷文本, "");
                    obj.Add("quicktext", quickitems == null ? null : JToken.FromObject(quickitems));

                    List<DictionaryItem> productitems = SettingCacheManager.GetCacheList<DictionaryItem>(DataCacheType.数据字典.ToString() + (int)DictionaryType.服务产品, "");
                    obj.Add("product", productitems == null ? null : JToken.FromObject(productitems));

                    // 添加客户信息
                    if (!string.IsNullOrEmpty(session.visitorid))
                    {
                        CRMData crmdata = new CRMData();
                        // Single quotes in the visitor id are doubled before it goes into the
                        // quoted filter, so a'b becomes 'a''b'.
                        CustomItem customitem = crmdata.GetCustomItem(CRMCol.openid + "='" + session.visitorid.Replace("'", "''") + "'", true);
                        if (customitem != null)
                            obj.Add("customitem", JToken.FromObject(customitem));
                    }

                    // 发送聊天记录
                    if (historyForm.IsHandleCreated && historyForm.IsDisposed == false)
                        historyForm.BeginInvoke(new Action(() => 
                        {
                            // 执行JS并将JSON字符串转换成Javascript对象
                            historyForm.Chromium.ExecuteJavascript("parseHistoryData(" + JsonConvert.SerializeObject(obj, Formatting.None, Consts.DateTimeConverter) + ")");
                        }));
                }
                catch(Exception ex)
                {
                    // Failures are only logged, so the page simply receives nothing.
                    LogHelper.Log("获取聊天记录失败。" + ex.ToString());
                }
            });
            // The thread is started right away, and each call starts its own new thread.
            th.Start();
        }
    }
}
