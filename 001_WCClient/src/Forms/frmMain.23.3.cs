/*
 * Main-form helpers and nested worker classes that call the server's GetSession action, update the
 * cached session entry for a visitor, and then run a script in the page. Workers make a blocking
 * HTTP request, set a success flag on a callback object, and post that callback to the form's UI
 * thread with BeginInvoke. Callbacks run a script only when success is still false.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms {
    public partial class frmMain : Net.HtmlUI.Formium {
        /// <summary>
        /// Null gives an empty string. Otherwise the value is JSON-escaped, with HTML-sensitive
        /// characters escaped too, so it can sit inside a double-quoted script literal.
        /// </summary>
        private static string EscapeScriptString(string value) {
            if (value == null) {
                return string.Empty;
            }
            var quoted = JsonConvert.ToString(value, '"', StringEscapeHandling.EscapeHtml);
            // ToString wraps its result in quotes, which are cut off here. For example, a"b
            // becomes "a\"b", and this returns a\"b.
            return quoted.Substring(1, quoted.Length - 2);
        }

        private sealed partial class ScriptRunner {
            internal void Run() {
                // The script runs only on failure; a successful run does nothing.
                if (!success) {
                    cfe.cfb.cfd.ExecuteJavascript(Helpers.CacheKeyBuilder.DSxib30Tiuu(20752) + AccountService.LabelProvider.DcAaI9SE2n() + Helpers.CacheKeyBuilder.DSxib30Tiuu(8204));
                }
            }
        }

        private sealed partial class CancelCountDownContext {
            internal void InjectVisitorScript() {
                // The visitor id is escaped so a quote inside it cannot end the string literal in
                // the script run in frame "iframe1".
                cfh.Chromium.Browser.GetFrame("iframe1").ExecuteJavaScript(Helpers.CacheKeyBuilder.DSxib30Tiuu(377590) + EscapeScriptString(visitorid) + Helpers.CacheKeyBuilder.DSxib30Tiuu(8204));
            }
        }

        private sealed partial class RemoveBlackWorker {
            /// <summary>
            /// Runs a blocking request, so the UI update is posted back with BeginInvoke rather
            /// than done here.
            /// </summary>
            internal void LoadSession() {
                var callback = new SessionCallback();
                callback.cfm = this;
                var requestData = new Dictionary<string, string>();
                requestData.Add("sessionId", session.sessionid.ToString());
                requestData.Add("visitorId", session.visitorid);
                // The Ticks timestamp makes each request URL different.
                var url = Config.ServerURL + $"/Sdk/ActionHandler.ashx?action=GetSession&accountid={Config.AccountID}&do=0&timestamp={DateTime.Now.Ticks}";   //获取会话
                var requestResult = RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.DSxib30Tiuu(377642), requestData);
                // Success starts false, so the "False" reply and a set response flag both leave
                // the callback on its failure path.
                callback.success = false;
                JObject paramObj = null;
                // Only the exact reply "False" skips parsing.
                if (string.Compare("False", requestResult) != 0) {
                    paramObj = JsonConvert.DeserializeObject(requestResult) as JObject;
                    if (!CheckData.Check_Bool(paramObj[Helpers.CacheKeyBuilder.DSxib30Tiuu(26592)])) {
                        callback.success = true;
                        // On success the cached entry, keyed by prefix + visitor id + "_0", is
                        // reset: quality 0 and blacklisted time DateTime.MinValue.
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { "conversationQuality", 0 }, { "blacklistedTime", DateTime.MinValue } }, Helpers.CacheKeyBuilder.DSxib30Tiuu(8320) + cfj.visitorid + "_0");
                    }
                }
                // If the form has no handle yet or is disposed, the callback is dropped and no
                // script runs.
                if (cfj.cfl.IsHandleCreated && !cfj.cfl.IsDisposed) {
                    cfj.cfl.BeginInvoke(new Action(callback.OnReady));
                }
            }
        }

        private sealed partial class SessionCallback {
            internal void OnReady() {
                // Runs on the UI thread through BeginInvoke, after LoadSession has set success.
                if (!success) {
                    cfm.cfj.cfl.ExecuteJavascript(Helpers.CacheKeyBuilder.DSxib30Tiuu(20752) + AccountService.LabelProvider.yr0aMpj6OF() + Helpers.CacheKeyBuilder.DSxib30Tiuu(8204));
                }
            }
        }

        private sealed partial class BlockStatusLoader {
            internal void LoadBlockStatus() {
                var callback = new fn();
                callback.cfr = this;
                var requestData = new Dictionary<string, string>();
                requestData.Add("sessionId", session.sessionid.ToString());
                requestData.Add("visitorId", session.visitorid);
                // Unlike LoadSession, this also sends the form's expirekind value as a string.
                requestData.Add(Helpers.CacheKeyBuilder.DSxib30Tiuu(107508), cfo.expirekind.ToString());
                var url = Config.ServerURL + $"/Sdk/ActionHandler.ashx?action=GetSession&accountid={Config.AccountID}&do=0&timestamp={DateTime.Now.Ticks}";   //获取会话
                var requestResult = RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.DSxib30Tiuu(377682), requestData);
                callback.success = false;
                JObject paramObj = null;
                if (string.Compare("False", requestResult) != 0) {
                    paramObj = JsonConvert.DeserializeObject(requestResult) as JObject;
                    if (!CheckData.Check_Bool(paramObj[Helpers.CacheKeyBuilder.DSxib30Tiuu(26592)])) {
                        // Success is set even when the nested field is absent; then the cache is
                        // left unchanged.
                        callback.success = true;
                        if (paramObj[Helpers.CacheKeyBuilder.DSxib30Tiuu(26646)] != null) {
                            // The nested token is turned back into text and parsed again into a
                            // BlockStatusMsg.
                            var blockStatus = JsonConvert.DeserializeObject<BlockStatusMsg>(paramObj[Helpers.CacheKeyBuilder.DSxib30Tiuu(26646)].ToString());
                            if (blockStatus != null) {
                                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { "conversationQuality", blockStatus.block }, { "blacklistedTime", sNv0E6fG1HiGdkfhJ7BP(blockStatus) } }, Helpers.CacheKeyBuilder.DSxib30Tiuu(8320) + cfo.visitorid + "_0");
                            }
                        }
                    }
                }
                // Posts callback.cfs under the same handle and disposal check as LoadSession.
                if (cfo.cfq.IsHandleCreated && !cfo.cfq.IsDisposed) {
                    cfo.cfq.BeginInvoke(new Action(callback.cfs));
                }
            }
        }
    }
}
