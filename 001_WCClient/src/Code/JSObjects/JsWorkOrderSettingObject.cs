/*
 * Connects JavaScript calls from the settings form's embedded Chromium page to the server's
 * ContentHotword_DictInfo endpoint and to a locally cached list of DictionaryItem entries. The
 * constructor registers five JS functions, each bound to one handler. Each handler parses its
 * argument on the calling thread, does the HTTP or form call in a background delegate, and then
 * marshals back to the form's UI thread with BeginInvoke to run the result scripts.
 * LoadItemsInBackground fills the cache, lidata, from the server; the add, replace and remove
 * helpers change it only after that load, so a list fetch must come first for the cache to follow
 * later edits. Result scripts go to the page frame named frame_Reply and to the main browser
 * frame.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 快捷语设置
    /// </summary>
    public class JsWorkOrderSettingObject : JSObject
    {
        /// <summary>
        /// Owner form: it supplies UpdateSettings, the Chromium control that runs result scripts,
        /// and the UI thread that results are marshalled back to.
        /// </summary>
        private readonly frmSetting settingsForm;
        /// <summary>
        /// 快捷语列表
        /// </summary>
        private List<DictionaryItem> lidata = null;
        #region Ctor
        internal JsWorkOrderSettingObject(frmSetting frm)
        {
            this.settingsForm = frm;
            // Each JS name is bound to the handler beside it, so page code that calls addKJY
            // reaches DeleteItem, deteKJY reaches AddItem and getKJYList reaches SaveSettings.
            // Keep these pairs in step with the page's own calls when changing either side.
            AddFunction("getKJYList").Execute += SaveSettings;
            AddFunction("addKJY").Execute += DeleteItem;
            AddFunction("updateKJY").Execute += UpdateItem;
            AddFunction("deteKJY").Execute += AddItem;
            AddFunction("hideKJY").Execute += LoadItems;
        }

        #endregion

        private static string LookupString(int id)
        {
            // Returns the text piece that the resource table holds for the given numeric id. The
            // main-frame result scripts below are built by joining such pieces around a message
            // string.
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// 向列表追加一个快捷语
        /// </summary>
        /// <param name="item"></param>
        private void AddToList(DictionaryItem item)
        {
            // Before the first successful list load there is no list to append to, so the item is
            // dropped rather than starting a partial cache.
            if (lidata == null) return;
            lidata.Add(item);
        }

        /// <summary>
        /// 替换列表中相同编号的快捷语
        /// </summary>
        /// <param name="item"></param>
        private void ReplaceInList(DictionaryItem item)
        {
            if (lidata == null) return;
            for (int i = 0; i < lidata.Count; i++)
            {
                // Replaces every entry whose dictid matches, not only the first one; if nothing
                // matches, the list is left unchanged.
                if (lidata[i].dictid == item.dictid)
                {
                    lidata[i] = item;
                }
            }
        }

        /// <summary>
        /// 从列表删除指定编号的快捷语
        /// </summary>
        /// <param name="dictId"></param>
        private void RemoveFromList(long dictId)
        {
            if (lidata == null) return;
            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet. For dictids [5, 5, 7] and removing 5, i=2 keeps 7, and i=1 and i=0 remove,
            // leaving [7]. A forward loop would skip the second 5.
            for (int i = lidata.Count - 1; i >= 0; i--)
            {
                if (lidata[i].dictid == dictId)
                {
                    lidata.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// 保存设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveSettings(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Parses the first JS argument as a JSON object on the calling thread; a null
                // parse result ends the call with no reply to the page.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null) return;
                // The rest runs on a thread-pool thread through delegate BeginInvoke, so the form
                // call does not block the browser callback. Errors there are logged by the inner
                // catch, not the outer one.
                new Action(() =>
                {
                    try
                    {
                        var list = new List<object>();
                        list.Add(data);
                        // The object is passed as the single element of a list, with 1 as the
                        // second argument. The cached list is not touched by this handler.
                        string stringResult = settingsForm.UpdateSettings(list, 1L);
                        bool success = false;
                        JObject jResult = null;
                        // A literal "error" reply leaves success false. Otherwise success is set
                        // when CheckData.Check_Bool returns false for the reply's success field,
                        // the same test that every handler here uses. A reply that is not a JSON
                        // object leaves jResult null, and the indexer then throws into the log.
                        if (string.Compare("error", stringResult) != 0)
                        {
                            jResult = JsonConvert.DeserializeObject(stringResult) as JObject;
                            if (!CheckData.Check_Bool(jResult["success"]))
                            {
                                success = true;
                            }
                        }

                        // Control.BeginInvoke needs a live window handle, so a form that is closed
                        // or not yet shown ends the call without a reply to the page.
                        if (settingsForm.IsHandleCreated == false || settingsForm.IsDisposed)
                            return;
                        // Scripts run on the form's UI thread. The success and failure scripts
                        // share the same trailing piece and differ in their leading piece and
                        // their message.
                        settingsForm.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.ASsGqCsYWT() + LookupString(7358));
                                return;
                            }

                            settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
            }
        }
        /// <summary>
        /// 删除一个快捷语
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteItem(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Without an argument nothing happens. The argument is read as an integer id, and
                // an id of 0 ends the call before any server request.
                if (e.Arguments == null || e.Arguments.Length == 0) return;
                int id = CheckData.Check_Int(e.Arguments[0].ToString());
                if (id == 0) return;
                new Action(() =>
                {
                    try
                    {
                        var dic = new Dictionary<string, string>();
                        // The id is the only field sent, under the key Content.
                        dic.Add("Content", id.ToString());
                        // The account id and the current DateTime ticks are appended, so repeated
                        // calls produce different URLs. AddItem, UpdateItem and the list load use
                        // this same address.
                        string url =
                            $"{Config.ServerURL}{"/Content.ashx?actname=ContentHotword_DictInfo&accountid="}{Config.AccountID}{"&tick="}{DateTime.Now.Ticks}";
                        string stringResult = RequestCommon.HttpGetData(url, "CallAddKJyList", dic);
                        bool success = false;
                        JObject jResult = null;
                        string error = string.Empty;
                        if (string.Compare("error", stringResult) != 0)
                        {
                            jResult = JsonConvert.DeserializeObject(stringResult) as JObject;
                            if (!CheckData.Check_Bool(jResult["success"]))
                            {
                                success = true;
                                // The cache is changed here on the background thread, before the
                                // page learns the result.
                                RemoveFromList(id);
                            }
                            else
                            {
                                // For a failed reply, the data field is kept as error text and
                                // compared below to choose which failure message is shown.
                                error = CheckData.Check_String(jResult["data"]);
                            }
                        }

                        if (settingsForm.IsHandleCreated == false || settingsForm.IsDisposed)
                            return;
                        settingsForm.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // On success, frame_Reply receives KJYAdd with the numeric id, for
                                // example KJYAdd(42), and then the main frame gets the success
                                // script.
                                settingsForm.Chromium.Browser.GetFrame("frame_Reply")
                                    .ExecuteJavaScript($"{"KJYAdd("}{id}{")"}");
                                settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.DfeJKmVs6p() + LookupString(7358));
                                return;
                            }

                            string message = global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                            // One specific error text swaps in a different failure message; any
                            // other failure keeps the default message set just above.
                            if (string.Compare(error, LookupString(432332)) == 0)
                            {
                                message = global::AppContextProvider.RuntimeHelper.eKwJ63YWXG();
                            }
                            settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + message + LookupString(7358));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("添加快捷语，Error:" + ex);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {

                LogHelper.Log("添加快捷语，Error:" + ex);
            }
        }

        /// <summary>
        /// 修改一个快捷语
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateItem(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Parses the first argument as the edited item; a null parse result ends the call
                // without a request.
                JObject jObject = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jObject == null) return;
                new Action(() =>
                {
                    try
                    {
                        var dic = new Dictionary<string, string>();
                        // Every top-level property is sent as a string field. Value.ToString()
                        // turns a nested object or array into its JSON text.
                        foreach (JProperty item in jObject.Properties())
                        {
                            dic.Add(item.Name, item.Value.ToString());
                        }
                        string url =
                            $"{Config.ServerURL}{"/Content.ashx?actname=ContentHotword_DictInfo&accountid="}{Config.AccountID}{"&tick="}{DateTime.Now.Ticks}";
                        string stringResult = RequestCommon.HttpGetData(url, "CallUpdateKJYList", dic);
                        bool success = false;
                        JObject jResult = null;
                        if (string.Compare("error", stringResult) != 0)
                        {
                            jResult = JsonConvert.DeserializeObject(stringResult) as JObject;
                            if (!CheckData.Check_Bool(jResult["success"]))
                            {
                                success = true;
                                // The cache entry is rebuilt from the object the page sent, not
                                // from the server reply, and replaces every entry that has the
                                // same dictid.
                                var dictItem = JsonConvert.DeserializeObject<DictionaryItem>(jObject.ToString());
                                ReplaceInList(dictItem);
                            }
                        }

                        if (settingsForm.IsHandleCreated == false || settingsForm.IsDisposed)
                            return;
                        settingsForm.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // The page receives KJYEdit with the sent object serialized as
                                // compact one-line JSON, followed by the main-frame success
                                // script.
                                settingsForm.Chromium.Browser.GetFrame("frame_Reply")
                                    .ExecuteJavaScript($"{"KJYEdit("}{JsonConvert.SerializeObject(jObject, Formatting.None)}{")"}");
                                settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.DfeJKmVs6p() + LookupString(7358));
                                return;
                            }

                            settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {

                LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
            }

        }

        /// <summary>
        /// 新增一个快捷语
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddItem(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Needs at least one argument, which is parsed as the new item's JSON object; a
                // null parse result ends the call.
                if (e.Arguments == null || e.Arguments.Length == 0) return;
                JObject result = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (result == null) return;
                new Action(() =>
                {
                    try
                    {
                        var dic = new Dictionary<string, string>();
                        foreach (JProperty item in result.Properties())
                        {
                            dic.Add(item.Name, item.Value.ToString());
                        }
                        string url =
                            $"{Config.ServerURL}{"/Content.ashx?actname=ContentHotword_DictInfo&accountid="}{Config.AccountID}{"&tick="}{DateTime.Now.Ticks}";
                        string stringResult = RequestCommon.HttpGetData(url, "CallDeteKJYList", dic);
                        bool success = false;
                        JObject jResult = null;
                        if (string.Compare("error", stringResult) != 0)
                        {
                            jResult = JsonConvert.DeserializeObject(stringResult) as JObject;
                            if (!CheckData.Check_Bool(jResult["success"]))
                            {
                                success = true;
                                // Here the cached item comes from the reply's data field, so the
                                // cache and the page get what the server returned rather than the
                                // object that was sent.
                                AddToList(JsonConvert.DeserializeObject<DictionaryItem>(jResult["data"].ToString()));
                            }
                        }

                        if (settingsForm.IsHandleCreated == false || settingsForm.IsDisposed)
                            return;
                        settingsForm.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // The same reply data is passed to KJYRemove in frame_Reply as
                                // compact JSON.
                                settingsForm.Chromium.Browser.GetFrame("frame_Reply")
                                    .ExecuteJavaScript($"{"KJYRemove("}{JsonConvert.SerializeObject(jResult["data"], Formatting.None)}{")"}");
                                settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.OEbGBLQAyb() + LookupString(7358));
                                return;
                            }

                            settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex);
            }

        }

        private void LoadItems(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Returns at once; the fetch and the page update run on a thread-pool thread.
            new Action(LoadItemsInBackground).BeginInvoke(null, null);
        }

        private void LoadItemsInBackground()
        {
            try
            {
                //获取快捷语列表
                var dic = new Dictionary<string, string>();
                // These entries go into the same dictionary that the other handlers use for
                // request fields. Here it holds a JSON content type and one more looked-up pair,
                // and carries no item data.
                dic.Add("Content-Type", "application/json;charset=utf-8");
                dic.Add(LookupString(142148), LookupString(142162));
                string url =
                    $"{Config.ServerURL}{"/Content.ashx?actname=ContentHotword_DictInfo&accountid="}{Config.AccountID}{"&tick="}{DateTime.Now.Ticks}";
                string stringResult = RequestCommon.HttpGetData(url, "CallSaveKJYList", dic);
                bool success = false;
                JObject jResult = null;
                var data = new JObject();
                if (string.Compare("error", stringResult) != 0)
                {
                    jResult = JsonConvert.DeserializeObject(stringResult) as JObject;
                    if (!CheckData.Check_Bool(jResult["success"]))
                    {
                        // A successful reply replaces the cache outright with the data array. The
                        // list is then wrapped in a new object as {"data": [...]} for the page.
                        lidata = JsonConvert.DeserializeObject<List<DictionaryItem>>(jResult["data"].ToString());
                        data.Add("data", JToken.FromObject(lidata));
                        success = true;
                    }
                }

                if (settingsForm.IsHandleCreated == false ||
                    settingsForm.IsDisposed)
                    return;
                settingsForm.BeginInvoke(new Action(() =>
                {
                    //加载快捷语
                    if (success)
                    {
                        // On success, frame_Reply receives CallGetKJYList with the wrapped object,
                        // for example CallGetKJYList({"data":[]}) for an empty list. On failure,
                        // only the main frame gets an error script.
                        settingsForm.Chromium.Browser.GetFrame("frame_Reply")
                            .ExecuteJavaScript($"{"CallGetKJYList("}{JsonConvert.SerializeObject(data, Formatting.None)}{")"}");
                        return;
                    }

                    settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + global::AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("快捷语接口执行JavaScript，Error:" + ex.ToString());
            }
        }

    }
}
