/*
 * Hosts an operator-editing page in an embedded Chromium form and exchanges data with it as JSON.
 * The caller fills JSource and WinTitle before showing the form. Once the page finishes loading,
 * both values are passed to the page's setInit function. The page then calls back into registered
 * global functions. OnAlert_OK stores the page's JSON in JResult and closes with OK, and
 * OnAlert_Cancel closes with Cancel. OnValid_Password opens a second dialog, checks the new
 * password locally, posts it to the server off the UI thread, and reports the outcome back through
 * the page's showInterface function.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public class frmSettingEditOperator : Net.HtmlUI.Formium
    {

        /// <summary>
        /// Must be set before the page loads. The password handler reads
        /// JSource["properties"]["id"], so a missing "properties" object makes that handler throw,
        /// and the exception is only logged.
        /// </summary>
        public JObject JSource;
        /// <summary>
        /// Stays null if the page sends no arguments. If parsing fails, it keeps its earlier value.
        /// </summary>
        public JObject JResult;
        public string WinTitle;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The base class receives a title string looked up by numeric resource id.
        /// </summary>
        public frmSettingEditOperator()
            : base(GetResourceString(42682))
        {
            InitializeComponent();
            // These names are added to the page's global object. The page script must call exactly
            // these names to reach the handlers below.
            this.Chromium.GlobalObject.AddFunction("OnAlert_Cancel").Execute += G_OnAlert_Cancel;
            this.Chromium.GlobalObject.AddFunction("OnAlert_OK").Execute += f1_OnAlert_OK;
            this.Chromium.GlobalObject.AddFunction("OnValid_Password").Execute += f_onvalid_password;
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;
            this.Icon = Properties.Resources.consolecube;
            WinTitle = string.Empty;
            // By the CEF drag-handler convention, returning true cancels the drag, so nothing can
            // be dropped into the page.
            this.DragHandler.OnDragEnter += delegate(object sender, Chromium.Event.CfxOnDragEnterEventArgs args) {
                args.SetReturnValue(true);
            };
        }

        private static string GetResourceString(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        #region javascript event 
        /// <summary>
        /// 保存
        /// </summary>
        private void f1_OnAlert_OK(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {

            try
            {
                if (e.Arguments != null && e.Arguments.Length != 0)
                {
                    // Only the first argument is used. Its string form must be a JSON object, or
                    // DeserializeObject<JObject> throws into the catch below.
                    JResult = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                }
            }
            catch (Exception error)
            {
                LogHelper.Log(GetResourceString(43098) + error.ToString());
            }
            // Runs even when parsing failed. Setting DialogResult on a modal form closes it, so
            // the caller sees OK with a null or stale JResult.
            this.DialogResult = DialogResult.OK;

        }

        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            // Because the JSON text is serialized a second time, setInit receives JSource as a
            // string that the page must parse itself. A null JSource arrives as the string "null".
            try
            {
                // JSource and WinTitle are passed as JSON-encoded JavaScript string literals, so
                // quotes in either are escaped and cannot end the string early.
                this.Chromium.ExecuteJavascript(string.Concat(new string[] { "setInit(", JsonConvert.SerializeObject(JsonConvert.SerializeObject(JSource, Formatting.None)), ",", JsonConvert.SerializeObject(WinTitle ?? string.Empty), ")" }));
            }
            catch (Exception error)
            {
                LogHelper.Log(Language.GetStr("error22") + error.ToString());
            }
        }

        private void f_onvalid_password(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The id is read before the second dialog opens, so a malformed JSource stops the
                // handler before anything is shown.
                long operatorid = CheckData.Check_Long(JSource["properties"]["id"]);
                frmEditForm frm = new frmEditForm(Language.GetStr("Operator"), Language.GetStr("msg47"), 280, 460);
                // A null source makes the password dialog start with no prefilled data.
                frm.JSource = null;
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    JObject result = frm.JResult;
                    // A null or empty result is treated like a cancel: nothing is sent and no
                    // alert is shown.
                    if (result == null || result.Count == 0)
                    {
                        return;
                    }
                    //校验密码
                    string password = result["newpassword"].ToString();
                    var _newpwd = result["newpwd"].ToString();
                    // Both entries must match under string.Compare, which is a culture-sensitive
                    // comparison. A mismatch shows an alert and stops.
                    if (string.Compare(password, _newpwd) != 0)
                    {
                        this.Chromium.ExecuteJavascript($"showInterface('{Language.GetStr("Prompt")}','{AppContextProvider.RuntimeHelper.uc4GkP6SPK()}','alert')");
                        return;
                    }
                    // The strength rule lives in CheckData.VerifyPassword. Only a password that
                    // passes it reaches the server.
                    if (!CheckData.VerifyPassword(_newpwd))
                    {
                        this.Chromium.ExecuteJavascript($"showInterface('{Language.GetStr("Prompt")}','{Language.GetStr("pwdstronger")}','alert')");
                        return;
                    }
                    // The request runs through the delegate's BeginInvoke so the UI thread is not
                    // blocked while waiting for the server.
                    new Action(delegate ()
                    {
                        try
                        {
                            Dictionary<string, string> dictionary = new Dictionary<string, string>();
                            dictionary.Add("operatorid", operatorid.ToString());
                            dictionary.Add("newpwd", _newpwd);
                            // DateTime.Now.Ticks is appended as a bare query segment, so each
                            // request URL is different.
                            string url = Config.ServerURL + "/client/operator/changepassword?_companyId=" + Config.AccountID + "&_isCoframeMode=0&" + DateTime.Now.Ticks;
                            string str = RequestCommon.HttpGetData(url, "UTF-8", dictionary);
                            bool success = false;
                            string _error = string.Empty;
                            // An empty response leaves success false and _error empty, so the
                            // generic failure message is shown.
                            if (string.Compare("", str) != 0)
                            {
                                // If the response is not a JSON object, data is null and the next
                                // line throws. That exception is only logged, and the page gets no
                                // alert.
                                JObject data = JsonConvert.DeserializeObject(str) as JObject;
                                if (CheckData.Check_Bool(data["success"]))
                                {
                                    success = true;
                                }
                                else
                                {
                                    _error = CheckData.Check_String(data["error"]);
                                }
                            }
                            // The form may have closed while the request was in flight.
                            // BeginInvoke needs a live window handle.
                            if (!this.IsHandleCreated || this.IsDisposed)
                            {
                                return;
                            }
                            // Calls into the browser are marshalled back to the form's thread.
                            this.BeginInvoke(new Action(delegate
                            {
                                if (success)
                                {
                                    this.Chromium.ExecuteJavascript($"showInterface('{Language.GetStr("Prompt")}','{Language.GetStr("Save")}{Language.GetStr("Success")}','alert')");
                                }
                                else
                                {
                                    string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                                    // One specific server error value swaps in a different
                                    // message. Any other error keeps the default message.
                                    if (string.Compare(_error, GetResourceString(413526)) == 0)
                                    {
                                        message = AppContextProvider.RuntimeHelper.u4eqHTwhCq();
                                    }
                                    this.Chromium.ExecuteJavascript($"showInterface('{Language.GetStr("Prompt")}','{message}','alert')");
                                }
                            }));
                        }
                        catch (Exception error)
                        {
                            // Exceptions on the background path are only logged, so the page shows
                            // nothing in that case.
                            LogHelper.Log(Language.GetStr("error21") + error.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception error)
            {
                LogHelper.Log(Language.GetStr("error21") + error.ToString());
            }
        }


        private void G_OnAlert_Cancel(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }


        #endregion

        /// <summary>
        /// Left empty. Page setup happens in LoadHandler_OnLoadEnd instead.
        /// </summary>
        private void frmSettingEditOperator_Load(object sender, EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Together with FixedSingle and the disabled maximize and minimize boxes, this gives a
        /// fixed 684 by 621 client area centred on screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(684, 621);
            this.Location = new Point(0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GetResourceString(43266);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = GetResourceString(43314);
            this.Load += new EventHandler(this.frmSettingEditOperator_Load);
            this.ResumeLayout(false);
        }
    }
}
