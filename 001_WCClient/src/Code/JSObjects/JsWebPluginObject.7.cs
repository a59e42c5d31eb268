/*
 * Sends a WeChat HTTP request built from a JSON payload and hands the parsed reply to page scripts
 * on the browser control's thread. DataContextEight and DataContextNine each post `data` through
 * Plugin.WeChatProxy.WeChatProgramHttpRequest, read the reply as a JObject, and fill a response
 * context. That context is queued with BeginInvoke. ResponseContext and ScriptResponseContext then
 * run JavaScript: on success, scripts built from reply fields or the sent data; on failure, one of
 * several scripts chosen by the reply's error field, followed by a log entry. Each response
 * context keeps a Parent link back to its request context so it can reach the plugin and data, and
 * every key and script fragment comes from StringTable.ResourceLookup by integer id.
 */
#region 引用命名空间

using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code.Common;
using WCClient.Code.JSObjects.Js;
using WeChatClientLib;
using WeChatClientLib.WeChatModel;
using WeChatClientLib.WeChatModel.DataModel;
#endregion

namespace WCClient.Code.JSObjects
{
    #region 腾讯插件JS接口类
    /// <summary>
    /// 腾讯插件JS接口构造类
    /// </summary>
    public partial class JsWebPluginObject : JSObject
    {
        /// <summary>
        /// 请求上下文：发送微信请求并把结果交给界面线程处理
        /// </summary>
        private sealed partial class DataContextEight
        {
            /// <summary>
            /// 发送微信请求，解析返回结果后在界面线程执行页面脚本
            /// </summary>
            internal void SendWeChatRequest()
            {
                // Any exception is logged and no script runs, including a reply that is not a JSON
                // object, since `as JObject` then yields null and the indexer below throws.
                try
                {
                    // The response context is created first and linked to this request so
                    // ExecuteScriptFlow can later reach Plugin through Parent.
                    ResponseContext response = new ResponseContext();
                    response.Parent = this;

                    // The endpoint key is looked up by id, `data` is sent as the payload and the
                    // third argument is empty; the call's string result is parsed immediately.
                    string result = Plugin.WeChatProxy.WeChatProgramHttpRequest(GetLocalizedString(154956), data, "");
                    // Defaults are set so a failure reply starts with success false and an empty
                    // error.
                    response.success = false;
                    response.jData = null;
                    response.error = string.Empty;
                    response.jData = JsonConvert.DeserializeObject(result) as JObject;

                    // Success means the flag field reads false: a reply whose flag is true or
                    // truthy keeps success false and copies the error field instead.
                    if (!CheckData.Check_Bool(response.jData[GetLocalizedString(25814)]))
                    {
                        response.success = true;
                    }
                    else
                    {
                        response.error = CheckData.Check_String(response.jData[GetLocalizedString(25832)]);
                    }

                    // Posting needs a live window handle, so a proxy with no handle or that is
                    // disposed drops the reply without running any script or log.
                    if (!Plugin.WeChatProxy.IsHandleCreated || Plugin.WeChatProxy.IsDisposed)
                    {
                        return;
                    }
                    // BeginInvoke queues ExecuteScriptFlow on the proxy's thread and returns
                    // without waiting, so the script runs outside this try block.
                    Plugin.WeChatProxy.BeginInvoke(new Action(response.ExecuteScriptFlow));
                }
                catch (Exception e)
                {
                    LogHelper.Log(GetLocalizedString(182342) + e.ToString());
                }
            }

            /// <summary>
            /// 读取资源字符串
            /// </summary>
            private static string GetLocalizedString(int id)
            {
                // Every key, endpoint and script fragment in this class is read through this one
                // lookup.
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// 请求结果上下文：在界面线程执行对应的页面脚本
        /// </summary>
        private sealed class ResponseContext
        {
            /// <summary>
            /// These fields are filled by SendWeChatRequest before the context is posted and only
            /// read afterwards.
            /// </summary>
            public bool success;
            public JObject jData;
            public string error;
            public DataContextEight Parent;

            /// <summary>
            /// 根据请求结果执行页面脚本
            /// </summary>
            internal void ExecuteScriptFlow()
            {
                if (success)
                {
                    // The success script is five pieces joined: fixed text around two reply
                    // fields, run in a named frame; both fields are expected in the reply because
                    // this method has no catch of its own.
                    Parent.Plugin.WeChatProxy.Chromium.Browser.GetFrame(GetResourceString(18260)).ExecuteJavaScript(string.Concat(new string[]
                    {
                        GetResourceString(455258),
                        jData[GetResourceString(25868)].ToString(),
                        GetResourceString(444),
                        jData[GetResourceString(148152)].ToString(),
                        GetResourceString(500)
                    }));
                    return;
                }

                // The fallback value for the last branch comes from vXSGGJoHLZ.
                string sessionValue = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                // The reply's error field is matched against fixed resource strings; each branch
                // wraps a different RuntimeHelper value in the same prefix and suffix.
                if (jData[GetResourceString(25832)].ToString() == GetResourceString(47788))
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(GetResourceString(40680) + AppContextProvider.RuntimeHelper.Bi2GjVPKF4() + GetResourceString(7358));
                }
                else if (jData[GetResourceString(25832)].ToString() == GetResourceString(104166))
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(GetResourceString(40680) + AppContextProvider.RuntimeHelper.HtS81wVE48() + GetResourceString(7358));
                }
                else
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(GetResourceString(40680) + sessionValue + GetResourceString(7358));
                }
                // The failure is logged after the script runs, with the same prefix
                // SendWeChatRequest uses for exceptions.
                LogHelper.Log(GetResourceString(182342) + error);
            }

            /// <summary>
            /// 读取资源字符串
            /// </summary>
            private static string GetResourceString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// 请求上下文：发送微信请求并把结果交给页面回调处理
        /// </summary>
        private sealed class DataContextNine
        {
            /// <summary>
            /// Both fields must be set before RunWeChatRequestFlow: Plugin is used at once, and
            /// data is both sent and later written into the success script.
            /// </summary>
            public JObject data;
            public JsWebPluginObject Plugin;

            /// <summary>
            /// 发送微信请求，解析返回结果后在界面线程执行页面回调
            /// </summary>
            internal void RunWeChatRequestFlow()
            {
                try
                {
                    ScriptResponseContext response = new ScriptResponseContext();
                    response.Parent = this;

                    // The flow matches DataContextEight but uses a different endpoint id and posts
                    // RunScriptResponseFlow.
                    string result = Plugin.WeChatProxy.WeChatProgramHttpRequest(GetResourceString(455326), data, "");
                    response.success = false;
                    response.jData = null;
                    response.error = string.Empty;
                    response.jData = JsonConvert.DeserializeObject(result) as JObject;

                    // The same rule applies: a false flag field means success, otherwise the error
                    // field is kept.
                    if (!CheckData.Check_Bool(response.jData[GetResourceString(25814)]))
                    {
                        response.success = true;
                    }
                    else
                    {
                        response.error = CheckData.Check_String(response.jData[GetResourceString(25832)]);
                    }

                    // Without a live handle the reply is discarded here.
                    if (!Plugin.WeChatProxy.IsHandleCreated || Plugin.WeChatProxy.IsDisposed)
                    {
                        return;
                    }
                    Plugin.WeChatProxy.BeginInvoke(new Action(response.RunScriptResponseFlow));
                }
                catch (Exception e)
                {
                    // Exceptions are logged with a prefix separate from DataContextEight's.
                    LogHelper.Log(GetResourceString(182412) + e.ToString());
                }
            }

            /// <summary>
            /// 读取资源字符串
            /// </summary>
            private static string GetResourceString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// 请求结果上下文：在界面线程执行页面回调脚本
        /// </summary>
        private sealed partial class ScriptResponseContext
        {
            public bool success;
            public JObject jData;
            public string error;
            /// <summary>
            /// This link gives access to Plugin for the browser and to the original request data.
            /// </summary>
            public DataContextNine Parent;

            /// <summary>
            /// 根据请求结果执行页面回调脚本
            /// </summary>
            internal void RunScriptResponseFlow()
            {
                if (success)
                {
                    // Success runs two scripts in order: first one around GetSuccessValue in the
                    // main browser, then one in the named frame.
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(LookupString(135962) + GetSuccessValue() + LookupString(7358));
                    // Concatenating the JObject inserts its ToString text, so the request payload
                    // is written into the script as JSON.
                    Parent.Plugin.WeChatProxy.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(455346) + Parent.data + LookupString(500));
                    return;
                }

                // The value is an object, and string concatenation in the last branch uses its
                // ToString.
                object sessionValue = GetSessionValue();
                // Three error codes are checked in sequence, two shared with ResponseContext plus
                // one more; any other code falls through to the session value.
                if (jData[LookupString(25832)].ToString() == LookupString(47788))
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(LookupString(40680) + GetDeviceValue() + LookupString(7358));
                }
                else if (jData[LookupString(25832)].ToString() == LookupString(104166))
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(LookupString(40680) + GetCurrentPageValue() + LookupString(7358));
                }
                else if (jData[LookupString(25832)].ToString() == LookupString(142142))
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(LookupString(40680) + GetExtraPageValue() + LookupString(7358));
                }
                else
                {
                    Parent.Plugin.WeChatProxy.Chromium.ExecuteJavascript(LookupString(40680) + sessionValue + LookupString(7358));
                }
                // The error text is logged after whichever script ran.
                LogHelper.Log(LookupString(182412) + error);
            }

            /// <summary>
            /// 读取资源字符串
            /// </summary>
            private static string LookupString(int id)
            {
                // This reads from the same lookup table used by the other contexts.
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
    #endregion
}
