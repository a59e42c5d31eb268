/*
 * Two request handlers each fetch a reply through QFK0x5WeH2W, turn its JSON into a result, and
 * post a callback to that control's UI thread with BeginInvoke. ProcessSettingsRequest asks for
 * two settings, keeps the parsed list in the settingParams field, and hands an ExecutionState to
 * state.eyz. JsBridgeHelpers.ProcessRequest checks host with NetVerify, falls back to
 * UpdateSettings, and writes a status of 0, 1 or 2 into data. SendResponse then passes data to
 * page script. Exceptions are logged and swallowed, so a failed call never posts a callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Enums;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;
using WCClient.Code.Sqlite;
using WCClient.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium;
using System.Web;
namespace WCClient.Code.JSObjects
{
    public partial class JsWebPluginObject : JSObject
    {
        /// <summary>
        /// 取插件配置，并在界面线程上回传结果
        /// </summary>
        private void ProcessSettingsRequest()
        {
            try
            {
                // The state object carries this instance and the outcome into the eyz callback,
                // which runs later on the UI thread.
                ExecutionState state = new ExecutionState();
                state.eyy = this;

                List<SettingParam> list = new List<SettingParam>();

                // This same list is passed to ParamsToJObject below to shape the output.
                list.Add(new SettingParam() { paramname = GetStringById(186214), lng = EnumLng.none.ToString() });
                list.Add(new SettingParam() { paramname = GetStringById(186238), lng = EnumLng.none.ToString() });

                string data = QFK0x5WeH2W.GetSettings(list, 3L);
                // Defaults stay in place for any reply that is not accepted, and the callback is
                // still posted with success false and data null.
                state.success = false;
                JObject result = null;
                state.data = null;

                // A reply equal to resource string 25788 skips parsing altogether.
                if (string.Compare(GetStringById(25788), data) != 0)
                {
                    result = JsonConvert.DeserializeObject(data) as JObject;
                    // A reply that is not a JSON object leaves result null, so indexing it throws
                    // into the catch and nothing is posted.
                    if (!CheckData.Check_Bool(result[GetStringById(25814)]))
                    {
                        // settingParams is an instance field and is overwritten on every accepted
                        // reply.
                        settingParams = JsonConvert.DeserializeObject<List<SettingParam>>(result[GetStringById(25868)].ToString());
                        if (settingParams != null)
                        {
                            state.data = QFK0x5WeH2W.ParamsToJObject(list, settingParams);
                            state.success = true;
                        }
                    }
                }

                // BeginInvoke needs a live window handle, so the result is dropped when the form
                // is not created yet or already disposed; the call returns without waiting.
                if (QFK0x5WeH2W.IsHandleCreated && !QFK0x5WeH2W.IsDisposed)
                {
                    QFK0x5WeH2W.BeginInvoke(new Action(state.eyz));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetStringById(184846) + ex.ToString());
            }
        }

        /// <summary>
        /// 按编号取字符串资源
        /// </summary>
        /// <param name="id">资源编号</param>
        internal static string GetStringById(int id)
        {
            return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// 校验主机绑定，并把结果回传给页面
        /// </summary>
        private sealed partial class JsBridgeHelpers
        {
            /// <summary>
            /// host and a non-null data must be set before ProcessRequest; since JObject.Add throws
            /// on a key that already exists, each instance is used for one request only.
            /// </summary>
            public string host;
            public JObject data;
            public JsWebPluginObject Owner;

            /// <summary>
            /// 校验主机，必要时更新设置
            /// </summary>
            internal void ProcessRequest()
            {
                try
                {
                    JObject result = null;
                    string message = string.Empty;
                    message = (string)Owner.QFK0x5WeH2W.NetVerify(host);

                    // A verify reply equal to resource string 25788 gives status 1 without
                    // parsing.
                    if (string.Compare(GetStringById(25788), message) == 0)
                    {
                        data.Add(GetStringById(2892), 1);
                    }
                    else
                    {
                        result = JsonConvert.DeserializeObject(message) as JObject;
                        // An unparsable reply or a true flag also gives status 1; only a false
                        // flag goes on to update the settings.
                        if (result == null || CheckData.Check_Bool(result[GetStringById(25814)]))
                        {
                            data.Add(GetStringById(2892), 1);
                        }
                        else
                        {
                            // One setting object is built with three fields, host among them, and
                            // sent as a one-item list.
                            JObject param = new JObject();
                            param[GetStringById(31812)] = JToken.FromObject(GetStringById(185752));
                            param[GetStringById(31834)] = JToken.FromObject(host);
                            param[GetStringById(193148)] = JToken.FromObject(GetStringById(452492));

                            message = Owner.QFK0x5WeH2W.UpdateSettings(new List<object>() { param }, 1L);

                            // The update reply is judged the same way, giving status 2. For
                            // example, a verify reply with a false flag followed by an update
                            // reply with a true flag ends with status 2.
                            if (string.Compare(GetStringById(25788), message) == 0)
                            {
                                data.Add(GetStringById(2892), 2);
                            }
                            else
                            {
                                result = JsonConvert.DeserializeObject(message) as JObject;
                                if (result == null || CheckData.Check_Bool(result[GetStringById(25814)]))
                                {
                                    data.Add(GetStringById(2892), 2);
                                }
                                else
                                {
                                    // Status 0 results only when both replies parse with a false
                                    // flag.
                                    data.Add(GetStringById(2892), 0);
                                }
                            }
                        }
                    }

                    if (Owner.QFK0x5WeH2W.IsHandleCreated && !Owner.QFK0x5WeH2W.IsDisposed)
                    {
                        // SendResponse runs on the UI thread once data is complete.
                        Owner.QFK0x5WeH2W.BeginInvoke(new Action(SendResponse));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(GetStringById(180314) + ex.ToString());
                }
            }

            /// <summary>
            /// 把结果回传给页面脚本
            /// </summary>
            internal void SendResponse()
            {
                // data is serialized compactly at call time, placed between two resource strings,
                // and run in the frame named by resource 18260.
                Owner.QFK0x5WeH2W.Chromium.Browser.GetFrame(GetStringById(18260)).ExecuteJavaScript(
                    GetStringById(452504) + JsonConvert.SerializeObject(data, Formatting.None) + GetStringById(500));
            }
        }
    }
}
