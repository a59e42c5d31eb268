/*
 * Exposes three functions to the page in the embedded Chromium browser: load the general settings,
 * load one operator's settings, and save settings. Each JavaScript call starts its work with the
 * delegate's BeginInvoke and returns without waiting. The worker queries or updates settings
 * through the owning frmSetting and parses the JSON reply. It then posts back to the form's UI
 * thread, which runs a script in the page with either the settings object or a message string.
 * Both load paths write the shared settingsCache field.
 */
using System;
using System.Collections.Generic;
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// Script-callable object whose handlers all report their results by running JavaScript in the
    /// form's browser, not by returning values to the caller.
    /// </summary>
    public class JsAutoReplyObject : JSObject
    {
        /// <summary>
        /// The form supplies the settings calls (GetSettings, UpdateSettings, ParamsToJObject), the
        /// UI thread for replies and the Chromium control that runs the result scripts.
        /// </summary>
        private frmSetting settingForm;

        /// <summary>
        /// Seventeen string-table ids, each resolved to a parameter name; both load paths request
        /// exactly these names.
        /// </summary>
        private static readonly int[] SettingParamNameIds = new int[]
        {
            114258, 114288, 114312, 114344, 114364, 114404,
            114436, 114464, 114500, 114532, 114560, 114596,
            114628, 114658, 114688, 114712, 114732
        };

        /// <summary>
        /// The three JavaScript function names are looked up in the string table, so the page must
        /// call them by those resolved names.
        /// </summary>
        internal JsAutoReplyObject(WCClient.Forms.frmSetting frm)
        {
            this.settingForm = frm;

            JSFunction loadSettings = this.AddFunction(GetStringById(110240));
            loadSettings.Execute += new CfrV8HandlerExecuteEventHandler(LoadSettings_Execute);

            JSFunction saveSettings = this.AddFunction(GetStringById(110260));
            saveSettings.Execute += new CfrV8HandlerExecuteEventHandler(SaveSettings_Execute);

            JSFunction loadOperatorSettings = this.AddFunction(GetStringById(114152));
            loadOperatorSettings.Execute += new CfrV8HandlerExecuteEventHandler(LoadOperatorSettings_Execute);
        }

        /// <summary>
        /// Holds the parsed settings list from the most recent successful load of either kind. It
        /// is written from worker threads and never read back in this class.
        /// </summary>
        private List<SettingParam> settingsCache = null;

        /// <summary>
        /// Every function name, JSON key, log prefix and script fragment here is resolved through
        /// this lookup.
        /// </summary>
        private static string GetStringById(int id)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        private void LoadOperatorSettings_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first argument is used; a call with no arguments does nothing and sends
                // no reply.
                if (e.Arguments == null || e.Arguments.Length == 0) return;

                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null) return;

                // The operator id is read from the same key under which
                // NotifyOperatorSettingsLoaded later echoes it back.
                int op = CheckData.Check_Int(data[GetStringById(114182)]);

                new Action(() => LoadOperatorSettings(op)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(114190) + ex.ToString());
            }
        }

        private void LoadOperatorSettings(int op)
        {
            try
            {
                List<SettingParam> paramlist = new List<SettingParam>();
                foreach (int nameId in SettingParamNameIds)
                {
                    paramlist.Add(new SettingParam()
                    {
                        paramname = GetStringById(nameId),
                        operatorid = op,
                        lng = EnumLng.none.ToString()
                    });
                }

                // One parameter is sent per id, all carrying the requested operator, so the list
                // has 17 entries.
                string result = this.settingForm.GetSettings(paramlist, 1);

                bool success = false;
                JObject resultObj = null;
                // A reply equal to the string for id 25788 counts as failure. Otherwise the reply
                // must parse as a JSON object whose 25814 flag is false before the list under
                // 25868 is used.
                if (string.Compare(GetStringById(25788), result) != 0)
                {
                    JObject obj = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(obj[GetStringById(25814)]))
                    {
                        // A reply that is not a JSON object makes the indexer above throw. That is
                        // caught below and only logged, so the page gets no reply.
                        this.settingsCache = JsonConvert.DeserializeObject<List<SettingParam>>(obj[GetStringById(25868)].ToString());
                        if (this.settingsCache != null)
                        {
                            resultObj = this.settingForm.ParamsToJObject(paramlist, this.settingsCache);
                            success = true;
                        }
                    }
                }

                // Posting is skipped when the form has no handle or is disposed, because
                // Control.BeginInvoke cannot be used then.
                if (this.settingForm.IsHandleCreated && !this.settingForm.IsDisposed)
                {
                    this.settingForm.BeginInvoke(new Action(() =>
                    {
                        NotifyOperatorSettingsLoaded(success, resultObj, op);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(114190) + ex.ToString());
            }
        }

        private void NotifyOperatorSettingsLoaded(bool success, JObject resultObj, int op)
        {
            if (success)
            {
                // The operator id is added to the result so the page can tell which operator's
                // settings arrived.
                resultObj.Add(GetStringById(114182), op);
                // On success the JSON is wrapped between two script fragments and run in the frame
                // named by id 18260. The failure branch runs a message script on the main control
                // instead.
                this.settingForm.Chromium.Browser.GetFrame(GetStringById(18260)).ExecuteJavaScript(
                    GetStringById(416838) + JsonConvert.SerializeObject(resultObj, Formatting.None) + GetStringById(500));
            }
            else
            {
                this.settingForm.Chromium.ExecuteJavascript(
                    GetStringById(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + GetStringById(7358));
            }
        }

        private void SaveSettings_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Unlike the operator load, there is no argument-count check here, so a call
                // without arguments throws and is logged.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null) return;

                new Action(() => SaveSettings(data)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(114086) + ex.ToString());
            }
        }

        private void SaveSettings(JObject data)
        {
            try
            {
                // The whole page object is sent as the single element of the update list.
                List<object> paramlist = new List<object>();
                paramlist.Add(data);
                string result = this.settingForm.UpdateSettings(paramlist, 1);

                bool success = false;
                // Uses the same failure test as the loads, but no payload is read: success only
                // means the flag under 25814 was false.
                if (string.Compare(GetStringById(25788), result) != 0)
                {
                    JObject obj = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(obj[GetStringById(25814)]))
                        success = true;
                }

                if (this.settingForm.IsHandleCreated && !this.settingForm.IsDisposed)
                {
                    this.settingForm.BeginInvoke(new Action(() =>
                    {
                        NotifySaveResult(success);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(114086) + ex.ToString());
            }
        }

        private void NotifySaveResult(bool success)
        {
            if (success)
            {
                // Success and failure use different message strings from RuntimeHelper, each
                // wrapped between a prefix fragment and the shared closing fragment 7358.
                this.settingForm.Chromium.ExecuteJavascript(
                    GetStringById(135962) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + GetStringById(7358));
            }
            else
            {
                this.settingForm.Chromium.ExecuteJavascript(
                    GetStringById(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + GetStringById(7358));
            }
        }

        private void LoadSettings_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Takes no arguments and has no try block; exceptions are handled inside LoadSettings.
            new Action(LoadSettings).BeginInvoke(null, null);
        }

        private void LoadSettings()
        {
            try
            {
                // These 17 entries leave operatorid unset; only the two entries added below carry
                // an operator.
                List<SettingParam> paramlist = new List<SettingParam>();
                foreach (int nameId in SettingParamNameIds)
                {
                    paramlist.Add(new SettingParam()
                    {
                        paramname = GetStringById(nameId),
                        lng = EnumLng.none.ToString()
                    });
                }
                // The two extra entries use the configured operator, Config.OperatorID, rather
                // than a page-supplied one, giving 17 + 2 = 19 parameters in total.
                paramlist.Add(new SettingParam()
                {
                    paramname = GetStringById(114760),
                    operatorid = Config.OperatorID,
                    lng = EnumLng.none.ToString()
                });
                paramlist.Add(new SettingParam()
                {
                    paramname = GetStringById(114796),
                    operatorid = Config.OperatorID,
                    lng = EnumLng.none.ToString()
                });

                string result = this.settingForm.GetSettings(paramlist, 1);

                bool success = false;
                JObject resultObj = null;
                if (string.Compare(GetStringById(25788), result) != 0)
                {
                    JObject obj = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(obj[GetStringById(25814)]))
                    {
                        this.settingsCache = JsonConvert.DeserializeObject<List<SettingParam>>(obj[GetStringById(25868)].ToString());
                        if (this.settingsCache != null)
                        {
                            resultObj = this.settingForm.ParamsToJObject(paramlist, this.settingsCache);
                            success = true;
                        }
                    }
                }

                // The reply is marshalled to the UI thread because the Chromium control is driven
                // from the form's thread.
                if (this.settingForm.IsHandleCreated && !this.settingForm.IsDisposed)
                {
                    this.settingForm.BeginInvoke(new Action(() =>
                    {
                        NotifySettingsLoaded(success, resultObj);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(114820) + ex.ToString());
            }
        }

        private void NotifySettingsLoaded(bool success, JObject resultObj)
        {
            if (success)
            {
                // Uses script prefix 416908, whereas the operator load uses 416838, so the page
                // can tell the two loads apart. The frame and the closing fragment are the same.
                this.settingForm.Chromium.Browser.GetFrame(GetStringById(18260)).ExecuteJavaScript(
                    GetStringById(416908) + JsonConvert.SerializeObject(resultObj, Formatting.None) + GetStringById(500));
            }
            else
            {
                this.settingForm.Chromium.ExecuteJavascript(
                    GetStringById(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + GetStringById(7358));
            }
        }
    }
}
