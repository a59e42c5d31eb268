/*
 * Reads fixed sets of named settings through appConfig and publishes them to three result slots on
 * JsObject, one per method. Each method lists the setting names it wants, gets a JSON string from
 * appConfig.GetSettings, parses its Data array into the shared settingParams field and converts it
 * with ParamsToJObject. The data and success values are then written on appConfig's UI thread
 * through Invoke. An exception raised before that call is only logged and leaves the JsObject slot
 * unchanged.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Enums;
using WCClient.Code.Models;
using WCClient.Code.Utils;
using WCClient.Core.Enums;
using static WCClient.Resources.EnumHelper;

namespace WCClient.Code.JSObjects
{
    public partial class JsWebPluginObject : JSObject
    {
        /// <summary>
        /// Fills JsObject.GetSettings with twelve settings. The three methods differ only in which
        /// names they request, their order, the slot they fill and the log text.
        /// </summary>
        private void LoadSettingsAndNotify()
        {
            try
            {
                // Each entry pairs a setting name with EnumLng.none as its value; the same list is
                // later passed to ParamsToJObject with the parsed results.
                List<SettingParam> lst = new List<SettingParam>();
                lst.Add(new SettingParam("Creator", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LastUsedPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SettingsPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("RootPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("EnableXSS", EnumLng.none.ToString()));
                lst.Add(new SettingParam("DownloadProgress", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SystemType", EnumLng.none.ToString()));
                lst.Add(new SettingParam("DownloadLoction", EnumLng.none.ToString()));
                lst.Add(new SettingParam("IsChanged", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LoginingUser", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LoginPassword", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LRootId", EnumLng.none.ToString()));
                var res = appConfig.GetSettings(lst, 3);
                // Defaults published when the response is empty or yields no parameters: success
                // false, data null.
                bool success = false;
                JObject result = null;
                JObject data = null;
                // A null response also passes this test and then fails inside DeserializeObject,
                // which lands in the catch.
                if (string.Compare("", res) != 0)
                {
                    // A response that is not a JSON object makes the cast yield null, so the
                    // Success lookup throws and the catch logs it.
                    result = JsonConvert.DeserializeObject(res) as JObject;
                    if (!Convert.ToBoolean(result["Success"]))
                    {
                        // The shared settingParams field is overwritten before the null check, so
                        // whatever this parse yields, null included, is what the class's other
                        // members see next.
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(result["Data"].ToString()); //序列化为对象
                        if (settingParams != null)
                        {
                            // Success becomes true only once a JObject has been built from both
                            // lists.
                            data = appConfig.ParamsToJObject(lst, settingParams);
                            success = true;
                        }
                    }
                }
                // Without a live window handle the results are dropped and JsObject.GetSettings
                // keeps its earlier values.
                if (appConfig.IsHandleCreated && !appConfig.IsDisposed)
                {
                    // Invoke runs the assignments on appConfig's UI thread and waits, so data and
                    // success are both set before this method returns.
                    appConfig.Invoke(new Action(() =>
                    {
                        JsObject.GetSettings.data = data;
                        JsObject.GetSettings.success = success;
                    }));
                }
            }
            catch (Exception ex)
            {

                // The exception is logged and swallowed; the caller gets no other signal.
                LogManager.Instance.WriteBusinessLog(string.Format("获取系统参数出现异常:{0}", ex.ToString()));
            }

        }
        /// <summary>
        /// Same steps and the same twelve names as LoadSettingsAndNotify, with DownloadLoction
        /// listed third and the outcome written to JsObject.SetSettings; settings are only read
        /// here, through GetSettings.
        /// </summary>
        private void SaveSettingsAndNotify()
        {
            try
            {
                List<SettingParam> lst = new List<SettingParam>();
                lst.Add(new SettingParam("Creator", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LastUsedPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("DownloadLoction", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SettingsPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("RootPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("EnableXSS", EnumLng.none.ToString()));
                lst.Add(new SettingParam("DownloadProgress", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SystemType", EnumLng.none.ToString()));
                lst.Add(new SettingParam("IsChanged", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LoginingUser", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LoginPassword", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LRootId", EnumLng.none.ToString()));
                var res = appConfig.GetSettings(lst, 3);
                bool success = false;
                JObject result = null;
                JObject data = null;
                if (string.Compare("", res) != 0)
                {
                    result = JsonConvert.DeserializeObject(res) as JObject;
                    if (!Convert.ToBoolean(result["Success"]))
                    {
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(result["Data"].ToString()); //序列化为对象
                        if (settingParams != null)
                        {
                            data = appConfig.ParamsToJObject(lst, settingParams);
                            success = true;
                        }
                    }
                }
                if (appConfig.IsHandleCreated && !appConfig.IsDisposed)
                {
                    appConfig.Invoke(new Action(() =>
                    {
                        JsObject.SetSettings.data = data;
                        JsObject.SetSettings.success = success;
                    }));
                }
            }
            catch (Exception ex)
            {

                LogManager.Instance.WriteBusinessLog(string.Format("设置系统参数出现异常:{0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Requests nine names, without DownloadLoction, IsChanged and LRootId and with the login
        /// names first, and writes the outcome to JsObject.ApplySettings.
        /// </summary>
        private void ApplySettingsAndNotify()
        {
            try
            {
                List<SettingParam> lst = new List<SettingParam>();
                lst.Add(new SettingParam("LoginingUser", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LoginPassword", EnumLng.none.ToString()));
                lst.Add(new SettingParam("Creator", EnumLng.none.ToString()));
                lst.Add(new SettingParam("LastUsedPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SettingsPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("RootPath", EnumLng.none.ToString()));
                lst.Add(new SettingParam("EnableXSS", EnumLng.none.ToString()));
                lst.Add(new SettingParam("DownloadProgress", EnumLng.none.ToString()));
                lst.Add(new SettingParam("SystemType", EnumLng.none.ToString()));
                var res = appConfig.GetSettings(lst, 3);
                bool success = false;
                JObject result = null;
                JObject data = null;
                if (string.Compare("", res) != 0)
                {
                    result = JsonConvert.DeserializeObject(res) as JObject;
                    if (!Convert.ToBoolean(result["Success"]))
                    {
                        // After this call settingParams holds only what this response's Data
                        // contained, replacing anything the other two methods stored.
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(result["Data"].ToString()); //序列化为对象
                        if (settingParams != null)
                        {
                            data = appConfig.ParamsToJObject(lst, settingParams);
                            success = true;
                        }
                    }
                }
                if (appConfig.IsHandleCreated && !appConfig.IsDisposed)
                {
                    appConfig.Invoke(new Action(() =>
                    {
                        JsObject.ApplySettings.data = data;
                        JsObject.ApplySettings.success = success;
                    }));
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.WriteBusinessLog(string.Format("设置用户参数出现异常:{0}", ex.ToString()));
            }
        }
    }
}
