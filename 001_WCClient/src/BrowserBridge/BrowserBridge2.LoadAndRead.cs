/*
 * Runs two browser-bridge calls. A load call either replays a cached configuration into a named
 * page frame or fetches fresh data over an HTTP request and pushes it there. A read call fetches
 * data and hands the parsed reply to a helper queued on the UI thread. Each context holds the
 * request JObject `data` and its owning Bridge, whose browserHost is the WinFormium control used
 * for requests, frame lookup and BeginInvoke. Bridge.lastConfig and lastResult are shared between
 * load calls: a flag clears them, and lastConfig is reused or replaced depending on three request
 * fields.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Forms;

namespace BrowserBridge
{
    internal partial class BrowserBridge2 : JSObject
    {
        private sealed partial class LoadCallContext
        {
            /// <summary>
            /// Some scripts run directly on the calling thread, while sync actions and the cached
            /// replay are queued through BeginInvoke.
            /// </summary>
            internal void Execute()
            {
                try
                {
                    // This script runs before any request, so the frame receives it even when a
                    // later step returns early or throws.
                    ExecuteScript(GetFrameByName(GetBrowser(GetChromium(Bridge.browserHost)), GetLocalizedString(18260)), GetLocalizedString(431384));

                    // Clearing both caches makes lastConfig null, which forces the reload test
                    // below to choose a fresh request.
                    if (CheckBool(GetJsonValue(data, GetLocalizedString(431300))))
                    {
                        Bridge.lastResult = null;
                        Bridge.lastConfig = null;
                    }

                    // A reload is needed when nothing is cached or any of the three request fields
                    // is nonzero. For example, with 0, 0 and 5L the result is true even though
                    // lastConfig is set.
                    bool reload = Bridge.lastConfig == null
                        || CheckInt(GetJsonValue(data, GetLocalizedString(431170))) != 0
                        || CheckInt(GetJsonValue(data, GetLocalizedString(431482))) != 0
                        || CheckLong(GetJsonValue(data, GetLocalizedString(431206))) != 0L;
                    if (!reload)
                    {
                        // This is the cached path, with no request made. It is queued only when
                        // lastConfig was non-null at the test above.
                        InvokeOnUiThread(Bridge.browserHost, new Action(PushPageDataToScript));
                        return;
                    }

                    string result = Bridge.browserHost.WeChat_Token_WbHttpRequest((string)GetLocalizedString(140280), data, "");
                    // string.Compare returns 0 on equality, so a reply equal to this fixed string
                    // ends the call with nothing pushed and nothing logged.
                    if (CompareStrings(GetLocalizedString(25788), result) == 0)
                    {
                        return;
                    }

                    // A reply that parses to a non-object JSON value gives null here and leads to
                    // SyncAccountSeven. Malformed JSON makes DeserializeObject throw, which ends
                    // in the catch below.
                    JObject response = DeserializeJson(result) as JObject;
                    if (response == null)
                    {
                        InvokeOnUiThread(Bridge.browserHost, new Action(Bridge.SyncAccountSeven));
                        return;
                    }

                    // pushResult is set only when the reply's flag field reads false. When it
                    // reads true and the code field matches a fixed value, the access token is
                    // reset first, and in both true cases SyncAccountEight runs instead of a push.
                    bool pushResult = false;
                    if (!CheckBool(GetJsonValue(response, GetLocalizedString(25814))))
                    {
                        pushResult = true;
                    }
                    else if (StringEquals(GetJsonValue(response, GetLocalizedString(25832)).ToString(), GetLocalizedString(25842)))
                    {
                        ResetAccessToken();
                    }

                    // BeginInvoke on a control without a handle throws, so the call stops quietly
                    // if the host has no handle yet or has been disposed.
                    if (!IsControlHandleCreated(Bridge.browserHost) || IsControlDisposed(Bridge.browserHost))
                    {
                        return;
                    }

                    if (!pushResult)
                    {
                        InvokeOnUiThread(Bridge.browserHost, new Action(Bridge.SyncAccountEight));
                        return;
                    }

                    // The payload field holds JSON text that is parsed a second time. A non-object
                    // result is dropped without notice.
                    JObject payload = DeserializeJson(GetJsonValue(response, GetLocalizedString(25868)).ToString()) as JObject;
                    if (payload == null)
                    {
                        return;
                    }

                    // Only unfiltered results are cached, where all three fields are zero.
                    // Filtered ones are pushed but not stored, so the no-reload path replays only
                    // the unfiltered payload.
                    if (CheckInt(GetJsonValue(data, GetLocalizedString(431170))) == 0
                        && CheckInt(GetJsonValue(data, GetLocalizedString(431482))) == 0
                        && CheckLong(GetJsonValue(data, GetLocalizedString(431206))) == 0L)
                    {
                        Bridge.lastConfig = payload;
                    }

                    // The script is assembled from a prefix, compact JSON written with
                    // Consts.DateTimeConverter, a separator, the request's own field value and a
                    // closing fragment.
                    ExecuteScript(GetFrameByName(GetBrowser(GetChromium(Bridge.browserHost)), GetLocalizedString(18260)), ConcatObjects(new object[] { GetLocalizedString(431514), SerializeJson(payload, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }), GetLocalizedString(11664), GetJsonValue(data, GetLocalizedString(431288)), GetLocalizedString(7358) }));
                }
                catch (Exception ex)
                {
                    // Exceptions are logged with a prefix and not rethrown, so the caller gets no
                    // sign of failure.
                    LogError(ConcatStrings(GetLocalizedString(141096), ex.ToString()));
                }
            }

            /// <summary>
            /// Builds the same script as the fresh-result path, but serializes whatever lastConfig
            /// holds when the queued action runs.
            /// </summary>
            internal void PushPageDataToScript()
            {
                ExecuteScript(GetFrameByName(GetBrowser(GetChromium(Bridge.browserHost)), GetLocalizedString(18260)), ConcatObjects(new object[] { GetLocalizedString(431514), SerializeJson(Bridge.lastConfig, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }), GetLocalizedString(11664), GetJsonValue(data, GetLocalizedString(431288)), GetLocalizedString(7358) }));
            }

            internal static object GetChromium(object a)
            {
                return ((Net.HtmlUI.WinFormium)a).Chromium;
            }

            internal static object GetBrowser(object a)
            {
                return ((BrowserCore)a).Browser;
            }

            /// <summary>
            /// Every text fragment in these scripts and keys comes from this integer-keyed lookup.
            /// </summary>
            internal static object GetLocalizedString(int a)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetFrameByName(object a, object b)
            {
                return ((CfxBrowser)a).GetFrame((string)b);
            }

            internal static void ExecuteScript(object a, object b)
            {
                ((CfxFrame)a).ExecuteJavaScript((string)b);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }

            internal static int CheckInt(object a)
            {
                return CheckData.Check_Int(a);
            }

            internal static long CheckLong(object a)
            {
                return CheckData.Check_Long(a);
            }

            /// <summary>
            /// Queues the delegate on the control's thread and returns without waiting. The
            /// returned IAsyncResult is ignored by all callers here.
            /// </summary>
            internal static object InvokeOnUiThread(object a, object b)
            {
                return ((Control)a).BeginInvoke((Delegate)b);
            }

            /// <summary>
            /// Culture-sensitive comparison in which null sorts before any string, so a null reply
            /// does not match and goes on to parsing.
            /// </summary>
            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }

            internal static object DeserializeJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }

            /// <summary>
            /// Uses the string == operator, an ordinal comparison in which two nulls are equal. A
            /// JSON null token's ToString gives an empty string rather than null.
            /// </summary>
            internal static bool StringEquals(object a, object b)
            {
                return (string)a == (string)b;
            }

            internal static bool ResetAccessToken()
            {
                return SettingCacheManager.ResetWeiboAccessToken();
            }

            internal static bool IsControlHandleCreated(object a)
            {
                return ((Control)a).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object a)
            {
                return ((Control)a).IsDisposed;
            }

            internal static object SerializeJson(object a, Formatting b, object c)
            {
                return JsonConvert.SerializeObject(a, b, (JsonConverter[])c);
            }

            internal static object ConcatObjects(object a)
            {
                return string.Concat((object[])a);
            }

            internal static object ConcatStrings(object a, object b)
            {
                return string.Concat((string)a, (string)b);
            }

            internal static void LogError(object a)
            {
                LogHelper.Log((string)a);
            }
        }

        /// <summary>
        /// Read counterpart of the load call: it only fetches and dispatches, with no caching and
        /// no clear flag.
        /// </summary>
        private sealed class ReadCallContext
        {
            public JObject data;
            public BrowserBridge2 Bridge;

            internal void Execute()
            {
                try
                {
                    // The same request method as the load call, with a different endpoint id and
                    // the same early exit on the fixed reply string.
                    string result = Bridge.browserHost.WeChat_Token_WbHttpRequest((string)GetLocalizedString(140246), data, "");
                    if (CompareStrings(GetLocalizedString(25788), result) == 0)
                    {
                        return;
                    }

                    // The helper keeps a back reference to this context, so the UI-thread step can
                    // reach Bridge.browserHost.
                    JsCallHelpers helpers = new JsCallHelpers();
                    helpers.Task = this;
                    helpers.Json = DeserializeJson(result) as JObject;

                    // The handle check comes after parsing, so a malformed reply still throws into
                    // the log even when the host is gone.
                    if (!IsControlHandleCreated(Bridge.browserHost) || IsControlDisposed(Bridge.browserHost))
                    {
                        return;
                    }

                    // A reply that is not a JSON object leads to SyncSessionFive instead of the
                    // helper.
                    if (helpers.Json == null)
                    {
                        InvokeOnUiThread(Bridge.browserHost, new Action(Bridge.SyncSessionFive));
                    }
                    else
                    {
                        InvokeOnUiThread(Bridge.browserHost, new Action(helpers.Execute));
                    }
                }
                catch (Exception ex)
                {
                    // Uses its own log prefix, which keeps read failures distinct from load
                    // failures in the log.
                    LogError(ConcatStrings(GetLocalizedString(141180), ex.ToString()));
                }
            }

            internal static object GetLocalizedString(int a)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }

            internal static object DeserializeJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }

            internal static bool IsControlHandleCreated(object a)
            {
                return ((Control)a).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object a)
            {
                return ((Control)a).IsDisposed;
            }

            internal static object InvokeOnUiThread(object a, object b)
            {
                return ((Control)a).BeginInvoke((Delegate)b);
            }

            internal static object ConcatStrings(object a, object b)
            {
                return string.Concat((string)a, (string)b);
            }

            internal static void LogError(object a)
            {
                LogHelper.Log((string)a);
            }
        }

        private sealed partial class JsCallHelpers
        {
            /// <summary>
            /// Parsed reply that Execute reads. ReadCallContext only queues Execute when this is
            /// non-null.
            /// </summary>
            public JObject Json;
            public ReadCallContext Task;

            /// <summary>
            /// Runs on the UI thread through BeginInvoke. Here the flag field reads the opposite
            /// way from the load call: true selects the config-value script and forwards nothing
            /// else.
            /// </summary>
            internal void Execute()
            {
                if (CheckBool(GetJsonValue(Json, GetLocalizedString(25814))))
                {
                    ExecuteScript(GetChromium(Task.Bridge.browserHost), ConcatThree(GetLocalizedString(40680), GetConfigValue(), GetLocalizedString(7358)));
                    return;
                }

                // When the flag is false, a user-info script runs first and the reply's payload
                // text is then passed to the named frame. This path does not re-parse or
                // re-serialize the payload, unlike the load call.
                ExecuteScript(GetChromium(Task.Bridge.browserHost), ConcatThree(GetLocalizedString(135962), GetUserInfo(), GetLocalizedString(7358)));
                ExecuteFrameScript(GetFrameByName(GetBrowser(GetChromium(Task.Bridge.browserHost)), GetLocalizedString(18260)), ConcatThree(GetLocalizedString(431566), GetJsonValue(Json, GetLocalizedString(25868)).ToString(), GetLocalizedString(500)));
            }

            internal static object GetLocalizedString(int a)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }

            /// <summary>
            /// Casts the host to WinFormium, so browserHost must be that type or the cast throws.
            /// </summary>
            internal static object GetChromium(object a)
            {
                return ((Net.HtmlUI.WinFormium)a).Chromium;
            }
        }
    }
}
