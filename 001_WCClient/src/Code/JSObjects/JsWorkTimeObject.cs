/*
 * Connects a settings web page shown in Chromium to the settings form. The constructor exposes
 * three handlers to page script: one reads four fixed parameters, and two save edits sent from the
 * page. Each handler runs the slow SettingForm call on a background delegate and parses the JSON
 * reply. It then marshals back to the form's UI thread with BeginInvoke to run a success or
 * failure script in the browser. The only state shared between handlers is listsetting, which
 * onGetData fills.
 */
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkTimeObject : JSObject
    {
        /// <summary>
        /// Set by onGetData from each reply that passes the flag check. It stays null until then
        /// and is not used by the save handlers.
        /// </summary>
        List<SettingParam> listsetting;
        internal JsWorkTimeObject(frmSetting frm)
        {
            listsetting = null;
            this.SettingForm = frm;
            // Because of nameof, the function names visible to script match the handler names, so
            // page script must call onGetData, onSaveData and onGetParams by exactly these names.
            this.AddFunction(nameof(onGetData)).Execute += new CfrV8HandlerExecuteEventHandler(onGetData);
            this.AddFunction(nameof(onSaveData)).Execute += new CfrV8HandlerExecuteEventHandler(onSaveData);
            this.AddFunction(nameof(onGetParams)).Execute += new CfrV8HandlerExecuteEventHandler(onGetParams);
        }
        private void onGetParams(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The first script argument must be a JSON array string. A missing argument or bad
                // JSON throws here and is logged by the outer catch, so no reply script runs. An
                // empty array also returns without any reply.
                JArray array = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (array==null || array.Count == 0) { return;}
                // Delegate BeginInvoke runs the body on a thread-pool thread so the browser
                // callback returns at once. EndInvoke is never called, so only the inner catch
                // records failures raised inside.
                new Action(() => {
                    try
                    {
                        List<object> list = new List<object>();
                        foreach (JToken item in array)
                        {
                            list.Add(item);
                        }
                        // Every array element goes to UpdateSettings as a separate item, all in
                        // one call.
                        string result = SettingForm.UpdateSettings(list, 1L);
                        Boolean success = false;
                        JObject obj = null;
                        string error = string.Empty;
                        // If the reply equals this fixed text, parsing is skipped and success
                        // stays false, so the failure script runs. Otherwise the reply must be a
                        // JSON object whose boolean at the Language.Get(25814) key is false for
                        // success. A reply that is not an object leaves obj null, and the lookup
                        // then throws into the catch.
                        if (string.Compare(Language.Get(25788), result) != 0)
                        {
                            obj = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(obj[Language.Get(25814)]))
                            {
                                success = true;
                            }
                            else
                            {
                                error = CheckData.Check_String(obj[Language.Get(25832)]);
                            }
                        }
                        // The form may have closed while the background call ran. Calling
                        // BeginInvoke without a handle or after disposal would throw, so the reply
                        // is dropped instead.
                        if (!SettingForm.IsHandleCreated || SettingForm.IsDisposed) { return; }
                        // ExecuteJavascript is reached through the form's UI thread. The success
                        // and failure scripts differ only in their prefix and in the RuntimeHelper
                        // value placed before the shared suffix.
                        SettingForm.BeginInvoke((Action)(() => {
                            if (success)
                            {
                                SettingForm.Chromium.ExecuteJavascript(Language.Get(135962) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + Language.Get(7358));
                            }
                            else
                            {
                                SettingForm.Chromium.ExecuteJavascript(Language.Get(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + Language.Get(7358));
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(Language.Get(129414) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(Language.Get(129414) + ex.ToString());
            }
        }
        private void onGetData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            new Action(() => {
                try
                {
                    List<SettingParam> ps = new List<SettingParam>();
                    // All four parameters are requested with language none. The same ps list later
                    // shapes the object returned to the page, so its order and names matter there
                    // too.
                    ps.Add(new SettingParam { paramname = Language.Get(129550), lng = EnumLng.none.ToString() });
                    ps.Add(new SettingParam { paramname = Language.Get(129582), lng = EnumLng.none.ToString() });
                    ps.Add(new SettingParam { paramname = Language.Get(129612), lng = EnumLng.none.ToString() });
                    ps.Add(new SettingParam { paramname = Language.Get(129642), lng = EnumLng.none.ToString() });
                    string result = SettingForm.GetSettings(ps, 1L);
                    bool success = false;
                    JObject data = null;
                    if (string.Compare(Language.Get(25788), result) != 0)
                    {
                        JObject jo = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(jo[Language.Get(25814)]))
                        {
                            // The returned parameters sit under the Language.Get(25868) key as a
                            // JSON array. They are kept in the field, so the list outlives this
                            // call.
                            listsetting = JsonConvert.DeserializeObject<List<SettingParam>>(jo[Language.Get(25868)].ToString());
                            if (listsetting != null)
                            {
                                // ParamsToJObject merges the requested names with the returned
                                // values into the single object sent to the page.
                                data = SettingForm.ParamsToJObject(ps, listsetting);
                                success = true;
                            }
                        }
                    }
                    if (!SettingForm.IsHandleCreated || SettingForm.IsDisposed) { return; }
                    SettingForm.BeginInvoke((Action)(() => {
                        if (success)
                        {
                            // Success data goes to a named frame rather than through the
                            // browser-wide call, serialized without indentation so it sits inline
                            // between the script prefix and suffix.
                            SettingForm.Chromium.Browser.GetFrame(Language.Get(18260)).ExecuteJavaScript(Language.Get(425668) + JsonConvert.SerializeObject(data, Formatting.None) + Language.Get(500));
                        }
                        else
                        {
                            // Any failed step ends here with the failure script: the fixed reply
                            // text, a set flag, or a null list.
                            SettingForm.Chromium.ExecuteJavascript(Language.Get(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + Language.Get(7358));
                        }
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(Language.Get(129678) + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }
        private void onSaveData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {   
                // The page sends one JSON object, which is wrapped as a one-item list. It then
                // follows the same UpdateSettings path and reply handling as onGetParams. A
                // literal JSON null yields null and returns without a reply.
                JObject jo = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jo == null) { return; }
                new Action(() => {
                    try
                    {
                        List<object> list = new List<object>();
                        list.Add(jo);
                        string result = SettingForm.UpdateSettings(list, 1L);
                        bool success = false;
                        JObject obj = null;
                        string error = string.Empty;
                        if (string.Compare(Language.Get(25788), result) != 0)
                        {
                            obj = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(obj[Language.Get(25814)]))
                            {
                                success = true;
                            }
                            else
                            {
                                error = CheckData.Check_String(obj[Language.Get(25832)]);
                            }
                        }
                        if (!SettingForm.IsHandleCreated || SettingForm.IsDisposed) { return; }
                        SettingForm.BeginInvoke((Action)(() => {
                            if (success)
                            {
                                SettingForm.Chromium.ExecuteJavascript(Language.Get(135962) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + Language.Get(7358));
                            }
                            else
                            {
                                SettingForm.Chromium.ExecuteJavascript(Language.Get(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + Language.Get(7358));
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // A different log prefix from onGetParams, so failures of the two save
                        // paths can be told apart.
                        LogHelper.Log(Language.Get(129486) + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(Language.Get(129486) + ex.ToString());
            }
        }
    }
}
