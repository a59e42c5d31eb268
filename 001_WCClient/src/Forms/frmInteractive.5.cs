/*
 * Runs an embedded Chromium window. LoadModule replaces the JavaScript-visible global object with
 * one chosen for the requested module, then loads that module's page with the saved Language
 * setting appended. ApplyOpen turns a request value into an external browser link. Two token
 * helpers build GET URLs from configuration, the current tick count and a cached access token, and
 * pass a JSON payload to the shared request code. WndProc opens developer tools when one specific
 * message and parameter pair arrives. The remaining static members are thin casting wrappers over
 * WinForms, Chromium, settings and string calls, used by the methods above and by
 * InitializeComponent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;


using WCClient.Properties;
using Newtonsoft.Json;
using System.Web;

using Newtonsoft.Json.Linq;
using static WCClient.Code.RequestCommon;

namespace WCClient.Forms
{
    public partial class frmInteractive :WinFormium
    {
       
        #region 其他页面


        /// <summary>
        /// Compares module against string-table entries in order, and the first equal one wins.
        /// Every branch registers its object under the same global name (entry 15534), so page
        /// script reaches it through one name whatever the module. The URL is the branch's base
        /// string with Language appended: a base B and a language L load B followed by L. If no
        /// entry matches, the global object stays empty and nothing is loaded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadModule(string module)
        {
            try
            {
                // Clearing first removes whatever an earlier call registered. After this method
                // the page sees only the object added below, or no object if module matches no
                // entry.
                this.Chromium.GlobalObject.Clear();

                // string.Compare here is culture-sensitive and case-sensitive, so a value that
                // differs only in letter case does not match. A null module matches no non-null
                // entry.
                if (CompareStrings(module, GetString(15558)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterHomeObject(this));

                    this.LoadUrl((string)Concat(GetString(15408), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(15570)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterRedObject(this));

                    this.LoadUrl((string)Concat(GetString(15580), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(15702)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterFormObject(this));

                    this.LoadUrl((string)Concat(GetString(15714), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(15838)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterPlanObject(this));

                    this.LoadUrl((string)Concat(GetString(15856), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(15996)) == 0)
                {
                    // From here on, six module values share JsInterTurntableObject and differ only
                    // in the page they load. Each branch creates a fresh instance bound to this
                    // form.
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16018), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16152)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16182), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16324)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16356), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16500)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16522), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16644)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16678), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16812)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16834), GetLanguage(GetSettings())));
                }
                else if (CompareStrings(module, GetString(16956)) == 0)
                {
                    Chromium.GlobalObject.Add((string)GetString(15534), new JsInterTurntableObject(this));

                    this.LoadUrl((string)Concat(GetString(16976), GetLanguage(GetSettings())));
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, including an InvalidCastException from a
                // string-table result. If the failure comes after the Clear call, the global
                // object has already been emptied and the caller gets no signal.
                WriteLog(Concat(GetString(17096), ex.ToString()));
            }
        }


        /// <summary>
        /// Rewrites four known data values to replacement strings from the string table; any other
        /// value passes through unchanged. It then appends the account ID and operator name with
        /// table-supplied separators, URL-encodes the whole text and places it after a base URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ApplyOpen(string data)
        {
            try
            {
                if (CompareStrings(data, GetString(17152)) == 0)
                {
                    data = (string)GetString(17170);
                }
                else if (CompareStrings(data, GetString(17216)) == 0)
                {
                    data = (string)GetString(17234);
                }
                else if (CompareStrings(data, GetString(17276)) == 0)
                {
                    data = (string)GetString(17298);
                }
                else if (CompareStrings(data, GetString(17344)) == 0)
                {
                    data = (string)GetString(17364);
                }

                // string.Concat over the object array turns the boxed AccountID into text and
                // treats null parts as empty. A missing OperatorName therefore gives an empty
                // field rather than an exception.
                data = (string)ConcatAll(new object[]{
                        data,
                        GetString(17408),
                        (object) WCClient.Code.Config.AccountID,
                        GetString(17422),
                        WCClient.Code.Config.OperatorName,
                        GetString(836)
                    });
                // The whole assembled text is encoded as one value, so the separators inside it
                // are escaped along with the data.
                string url = (string)Concat(GetString(17436), UrlEncode(data));

                // When the version differs from entry 17556, the URL just built is thrown away and
                // the fallback URL replaces it. Only a matching version opens the URL assembled
                // above.
                bool works = CompareStrings(GetVersion(), GetString(17556)) != 0;
                if (works)
                {
                    url = (string)GetFallbackUrl();
                }

                // If the fallback returns null or an empty string, nothing is opened and nothing
                // is logged.
                if (!IsEmpty(url))
                {
                    OpenBrowser(url);
                }
            }
            catch (Exception ex)
            {
                WriteLog(Concat(GetString(17562), ex.ToString()));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Browser_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                WriteLog(Concat(GetString(17616), ex.ToString()));
            }
        }

        #endregion

        /// <summary>
        /// Registers the developer-tools entry only when the global setting enables it. The form is
        /// passed to P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W, the same type whose constants WndProc
        /// checks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void frmInteractive_Load(object sender, EventArgs e)
        {
            if (IsDevToolsEnabled())
            {
                RegisterDevToolsMenu(this);
            }
        }

   

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // Base handling runs first, so every message keeps its normal behavior; the check
            // below only adds to it.
            base.WndProc(ref m);

            // Both the message ID and WParam must equal constants on
            // P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W. WParam goes through ToInt32, whose conversion
            // can throw for large values.
            bool showDevTools = m.Msg == P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.QLSOqtRHYJ && ToInt32(m.WParam) == P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.U4gO7kArSF;
            if (showDevTools)
            {
                this.Chromium.ShowDevTools();
            }
        }
        #region  华丽分割线

        /// <summary>
        /// Asks SettingCacheManager for a token and returns "" without sending anything when none
        /// is available. Otherwise the URL carries api, AccountID, OperatorID, the current tick
        /// count and the token. obj travels as URL-encoded compact JSON under a single key, and a
        /// null obj puts a null value under that key. act and file pass straight to
        /// RequestCommon.HttpGet, and its response text is returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetIPlatformAccessToken(true);
            if (token == null)
            {
                return "";
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Formatting.None keeps whitespace out of the JSON, and UrlEncode then escapes it so
            // the whole object fits in one parameter value.
            dic.Add((string)GetString(10390), obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));

            // DateTime.Now.Ticks counts 100-nanosecond intervals, so calls even a millisecond
            // apart give different URLs. The parts join in a fixed order: base, IPlatformHost,
            // path, api, account, operator, ticks, token.
            String url = (string)GetString(10492) + WCClient.Code.Config.IPlatformHost + GetString(11016) + api + GetString(11044) + WCClient.Code.Config.AccountID + GetString(17694) + WCClient.Code.Config.OperatorID + GetString(10480) + DateTime.Now.Ticks + GetString(10666) + token.token;

            String r = WCClient.Code.RequestCommon.HttpGet(url, act, dic, file);

            return r;

        }

      
        /// <summary>
        /// Same shape as Inter_Token_HttpRequest, but it uses the MP access token and MPHost, has
        /// no api or operator segment, and sends through RequestCommon.HttpGetData. An empty result
        /// can mean either no token or an empty response.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {

            TokenItem token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                return "";
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add((string)GetString(10390), obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));

            // Parts join in this order: base, MPHost, path, AccountID, ticks, token, with each
            // separator taken from the string table.
            String url = (string)GetString(10492) + WCClient.Code.Config.MPHost + GetString(10510) + WCClient.Code.Config.AccountID + GetString(10480) + DateTime.Now.Ticks + GetString(10666) + token.token;

            String r = WCClient.Code.RequestCommon.HttpGetData(url, act, dic, file);

            return r;

        }
       
      

        #endregion  


        /// <summary>
        /// WfpBgIn7pf is released only on an explicit dispose, not when called from a finalizer.
        /// base.Dispose runs in both cases, after the field has been handled.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (WfpBgIn7pf != null))
            {
                 WfpBgIn7pf.Dispose();
            }
            base.Dispose(disposing);
            
        }
        /// <summary>
        /// Layout is suspended so the property changes below cause no layout passes while they are
        /// applied, and ResumeLayout(false) then resumes without forcing an immediate layout.
        /// ClientSize 1344x701 is the interior, while MinimumSize 1359x738 bounds the whole window
        /// including its frame. With AutoScaleMode.Font, the form scales by the ratio of the
        /// runtime font's size to the 8x15 design value. Name and caption both come from entry
        /// 17722, and the window opens maximized.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            SuspendLayoutOf(this);
            SetAutoScaleDimensions(this, new SizeF(8F, 15F));
            SetAutoScaleMode(this, AutoScaleMode.Font);
            SetClientSize(this, new Size(1344, 701));
            SetMargin(this, new Padding(4, 4, 4, 4));
            SetMinimumSize(this, new Size(1359, 738));
            SetName(this, GetString(17722));
            SetStartPosition(this, FormStartPosition.CenterScreen);
            SetText(this, GetString(17722));
            SetWindowState(this, FormWindowState.Maximized);
            AddLoadHandler(this, new EventHandler(frmInteractive_Load));
            ResumeLayoutOf(this, false);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void EnsureRuntimeInitialized()
        {
            f51TEHmdq7IybraixWM.rp7A0Mm4cPcI1dQTUpQ.SSvpdFSzHq3XJ();
        }

        /// <summary>
        /// Every caption, URL part and comparison key in this class comes through this lookup by
        /// integer ID. The result is typed object and callers cast it to string, so a non-string
        /// result throws InvalidCastException at the caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetString(int id)
        {
            return pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetSettings()
        {
            return WCClient.Properties.Settings.Default;
        }


        /// <summary>
        /// The argument must be the Settings instance from GetSettings, or the cast throws. The
        /// returned Language is what LoadModule appends to page URLs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLanguage(object settings)
        {
            return ((WCClient.Properties.Settings)settings).Language;
        }


        /// <summary>
        /// Both arguments are cast to string, and string.Concat treats null as empty, so
        /// Concat(null, "a") gives "a".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object Concat(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFormIcon()
        {
            return FJrFeYLPc50LqgL31F.G8vNOd6PQ5HDALjYsH.FTg4rgXhtm();
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetIcon(object form, object icon)
        {
            ((Form)form).Icon = (Icon)icon;
        }

        /// <summary>
        /// The handler helpers that follow attach callbacks with +=, so calling one twice registers
        /// the callback twice and it then fires twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetLoadHandler(object form)
        {
            return ((WinFormium)form).LoadHandler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddLoadEndHandler(object handler, object callback)
        {
            ((CfxLoadHandler)handler).OnLoadEnd += (CfxOnLoadEndEventHandler)callback;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetChromium(object form)
        {
            return ((WinFormium)form).Chromium;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetGlobalObject(object browser)
        {
            return ((BrowserCore)browser).GlobalObject;
        }

        /// <summary>
        /// property must be a JSProperty, and name becomes its key on the target object.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddGlobalProperty(object target, object name, object property)
        {
            ((JSObject)target).Add((string)name, (JSProperty)property);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetBeforeContextMenuCallback()
        {
            return eZCdxYP3KTTKAc3Smj.EtBjMoZectNbMP1fEh.UOtvzsDgVX();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

       
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetContextMenuHandler(object browser)
        {
            return ((BrowserCore)browser).ContextMenuHandler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddBeforeContextMenuHandler(object handler, object callback)
        {
            ((CfxContextMenuHandler)handler).OnBeforeContextMenu += (CfxOnBeforeContextMenuEventHandler)callback;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddContextMenuCommandHandler(object handler, object callback)
        {
            ((CfxContextMenuHandler)handler).OnContextMenuCommand += (CfxOnContextMenuCommandEventHandler)callback;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetDragHandler(object form)
        {
            return ((WinFormium)form).DragHandler;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddDragEnterHandler(object handler, object callback)
        {
            ((CfxDragHandler)handler).OnDragEnter += (CfxOnDragEnterEventHandler)callback;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse()
        {
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ClearObject(object target)
        {
            ((JSObject)target).Clear();
        }

        /// <summary>
        /// Returns 0 only for strings equal under the current culture, case-sensitive. Two nulls
        /// compare equal, and null sorts before any string, giving a negative result.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int CompareStrings(object first, object second)
        {
            return string.Compare((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void LoadUrlOf(object form, object url)
        {
            ((WinFormium)form).LoadUrl((string)url);
        }

        /// <summary>
        /// Each catch block in this class sends a string-table prefix followed by ex.ToString(),
        /// which includes the stack trace.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void WriteLog(object message)
        {
            LogHelper.Log((string)message);
        }

        /// <summary>
        /// parts must be an object[]. string.Concat turns each element into text, and null elements
        /// contribute nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatAll(object parts)
        {
            return string.Concat((object[])parts);
        }

        /// <summary>
        /// HttpUtility.UrlEncode turns spaces into "+" and percent-escapes reserved characters; a
        /// null input returns null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object UrlEncode(object value)
        {
            return HttpUtility.UrlEncode((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetVersion()
        {
            return FJrFeYLPc50LqgL31F.G8vNOd6PQ5HDALjYsH.Version;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetFallbackUrl()
        {
            return FJrFeYLPc50LqgL31F.G8vNOd6PQ5HDALjYsH.nyXvM3QYCt();
        }

        /// <summary>
        /// True for both null and "", which is how ApplyOpen skips an unusable URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsEmpty(object value)
        {
            return string.IsNullOrEmpty((string)value);
        }

        /// <summary>
        /// ApplyOpen calls this only with a non-empty URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void OpenBrowser(object url)
        {
            WCClient.Code.Common.CheckData.OpenBrowser((string)url);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsDevToolsEnabled()
        {
            return WCClient.Code.AppGlobal.DevToolsEnabled();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void RegisterDevToolsMenu(object form)
        {
            P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.BJ9OhU21Ys(form);
        }


        /// <summary>
        /// An explicit IntPtr-to-int conversion. In a 64-bit process a value outside the int range
        /// throws OverflowException, and WndProc does not catch it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int ToInt32(IntPtr value)
        {
            return (int)value;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object SerializeJson(object value, Newtonsoft.Json.Formatting formatting)
        {
            return JsonConvert.SerializeObject(value, formatting);
        }

        /// <summary>
        /// Local time, not UTC.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// item must be a TokenItem, or the cast throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetToken(object item)
        {
            return ((TokenItem)item).token;
        }

        /// <summary>
        /// Throws InvalidCastException if value does not implement IDisposable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object value)
        {
            ((IDisposable)value).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SuspendLayoutOf(object control)
        {
            ((Control)control).SuspendLayout();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleDimensions(object control, SizeF size)
        {
            ((ContainerControl)control).AutoScaleDimensions = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetAutoScaleMode(object control, AutoScaleMode mode)
        {
            ((ContainerControl)control).AutoScaleMode = mode;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetClientSize(object form, Size size)
        {
            ((Form)form).ClientSize = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMargin(object form, Padding margin)
        {
            ((Form)form).Margin = margin;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetMinimumSize(object control, Size size)
        {
            ((Control)control).MinimumSize = size;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetName(object control, object name)
        {
            ((Control)control).Name = (string)name;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetStartPosition(object form, FormStartPosition position)
        {
            ((Form)form).StartPosition = position;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetWindowState(object form, FormWindowState state)
        {
            ((Form)form).WindowState = state;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AddLoadHandler(object form, object handler)
        {
            ((Form)form).Load += (EventHandler)handler;
        }

        /// <summary>
        /// Passing false resumes layout without performing the pending layout at once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void ResumeLayoutOf(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }
    }
}
