/*
 * Asks the host object QFK0x5WeH2W for a fixed set of settings, parses the JSON reply, and hands
 * the outcome to a callback object for delivery. QuerySettings, QuerySettingsAlt and
 * QuerySettingsRetry follow the same steps and differ only in how many keys they request and which
 * callback they run. Each builds a list of SettingParam keys and calls GetSettings. When the reply
 * passes its checks, it overwrites the shared settingParams field and merges the keys with the
 * returned values through ParamsToJObject. The result then goes through InvokeMethod against
 * QFK0x5WeH2W, unless that object has no handle yet or is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWebPluginObject : JSObject
    {
        private void QuerySettings()
        {
            try
            {
                // The call object takes a reference back to this instance so that its callback,
                // exx, can reach it after the query finishes.
                var call = new SettingsCall();
                call.exw = this;

                // Eight keys are requested, each with Lng set to EnumLng.none. The same list is
                // passed to ParamsToJObject later, so it pairs the keys with the returned values.
                var paramsForJavaScript = new List<SettingParam>();
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184502), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184526), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184546), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184568), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184590), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184624), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184656), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184692), Lng = EnumLng.none.ToString() });

                string final_data = QFK0x5WeH2W.GetSettings(paramsForJavaScript, 3L);

                // Failure is the default: success stays false and data stays null unless every
                // check below passes.
                call.success = false;
                JObject data = null;
                call.data = null;

                // A reply equal to this fixed string is not parsed, and the call goes out with its
                // failure defaults.
                if (string.Compare(S45Axvd526ECp9KAtiyW(25788), final_data) != 0)
                {
                    data = JsonConvert.DeserializeObject(final_data) as JObject;
                    // The flag must be present and false to count as success. If it is missing or
                    // true, the result stays failed.
                    if (data[S45Axvd526ECp9KAtiyW(25814)] != null && !(bool)data[S45Axvd526ECp9KAtiyW(25814)])
                    {
                        // This overwrites the settingParams field shared by all three query
                        // methods. If the list deserializes to null, the field is null afterwards
                        // and success stays false.
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(data[S45Axvd526ECp9KAtiyW(25868)].ToString());
                        if (settingParams != null)
                        {
                            call.data = QFK0x5WeH2W.ParamsToJObject(paramsForJavaScript, settingParams);
                            call.success = true;
                        }
                    }
                }

                // If QFK0x5WeH2W has no created handle or is disposed, the method returns and the
                // result is dropped without running the callback.
                if (!QFK0x5WeH2W.IsHandleCreated || QFK0x5WeH2W.IsDisposed)
                    return;

                // The callback runs through InvokeMethod whether the query succeeded or failed. It
                // reads success and data to tell the two apart.
                InvokeMethod(QFK0x5WeH2W, new Action(call.exx));
            }
            catch (Exception e)
            {
                // Any exception here, from the request, JSON parsing or the bool cast, shows a
                // message box with the exception text, and no callback runs.
                MessageBox.Show(S45Axvd526ECp9KAtiyW(184728) + e.ToString());
            }
        }

        /// <summary>
        /// Same flow as QuerySettings, but it requests two keys and delivers through
        /// SettingsCallAlt.exz. It also overwrites the shared settingParams field.
        /// </summary>
        private void QuerySettingsAlt()
        {
            try
            {
                var call = new SettingsCallAlt();
                call.exy = this;

                var paramsForJavaScript = new List<SettingParam>();
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184802), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184824), Lng = EnumLng.none.ToString() });

                string final_data = QFK0x5WeH2W.GetSettings(paramsForJavaScript, 3L);

                call.success = false;
                JObject data = null;
                call.data = null;

                if (string.Compare(S45Axvd526ECp9KAtiyW(25788), final_data) != 0)
                {
                    data = JsonConvert.DeserializeObject(final_data) as JObject;
                    // The reply is treated as successful only when this flag exists and is false,
                    // the same rule the other two queries use.
                    if (data[S45Axvd526ECp9KAtiyW(25814)] != null && !(bool)data[S45Axvd526ECp9KAtiyW(25814)])
                    {
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(data[S45Axvd526ECp9KAtiyW(25868)].ToString());
                        if (settingParams != null)
                        {
                            call.data = QFK0x5WeH2W.ParamsToJObject(paramsForJavaScript, settingParams);
                            call.success = true;
                        }
                    }
                }

                if (!QFK0x5WeH2W.IsHandleCreated || QFK0x5WeH2W.IsDisposed)
                    return;

                InvokeMethod(QFK0x5WeH2W, new Action(call.exz));
            }
            catch (Exception e)
            {
                MessageBox.Show(S45Axvd526ECp9KAtiyW(184846) + e.ToString());
            }
        }

        /// <summary>
        /// Same flow again, with six keys, delivered through SettingsCallRetry.eyb. A successful
        /// reply here replaces whatever settingParams an earlier query stored.
        /// </summary>
        private void QuerySettingsRetry()
        {
            try
            {
                var call = new SettingsCallRetry();
                call.eya = this;

                var paramsForJavaScript = new List<SettingParam>();
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184926), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184950), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(184976), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(185010), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(185042), Lng = EnumLng.none.ToString() });
                paramsForJavaScript.Add(new SettingParam() { value = S45Axvd526ECp9KAtiyW(185078), Lng = EnumLng.none.ToString() });

                string final_data = QFK0x5WeH2W.GetSettings(paramsForJavaScript, 3L);

                call.success = false;
                JObject data = null;
                call.data = null;

                if (string.Compare(S45Axvd526ECp9KAtiyW(25788), final_data) != 0)
                {
                    data = JsonConvert.DeserializeObject(final_data) as JObject;
                    if (data[S45Axvd526ECp9KAtiyW(25814)] != null && !(bool)data[S45Axvd526ECp9KAtiyW(25814)])
                    {
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(data[S45Axvd526ECp9KAtiyW(25868)].ToString());
                        if (settingParams != null)
                        {
                            call.data = QFK0x5WeH2W.ParamsToJObject(paramsForJavaScript, settingParams);
                            call.success = true;
                        }
                    }
                }

                // A missing handle or a disposed host drops the result silently. Only exceptions
                // reach the message box below.
                if (!QFK0x5WeH2W.IsHandleCreated || QFK0x5WeH2W.IsDisposed)
                    return;

                InvokeMethod(QFK0x5WeH2W, new Action(call.eyb));
            }
            catch (Exception e)
            {
                MessageBox.Show(S45Axvd526ECp9KAtiyW(185114) + e.ToString());
            }
        }
    }
}
