/*
 * Hosts a web page in a Chromium form that edits the FriendlyObjects user setting. When the page
 * finishes loading, Me_LoadEnd reads the robot details, the current setting and two cached lists
 * on a background thread. It then switches back to the form's thread and hands them to the page's
 * updateUI function as JSON. The page answers through the registered JavaScript functions: showMsg
 * sets DialogResult to OK after saving a changed value, or to Cancel when the value is unchanged,
 * and onExit sets it to Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using Chromium.Event;
using Chromium;
using Chromium.Remote.Event;
using WCClient.Forms;
using WCClient.Code.Common;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetFriendlyObject : Formium
    {
        private System.ComponentModel.IContainer components = null;

        public frmSetFriendlyObject()
        {
            Text = "设置好友替代对象";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)AppSettingsHost.IconProvider.GetWindowIcon();
            this.LoadHandler.OnLoadEnd += Me_LoadEnd;

            Chromium.GlobalObject.AddFunction("showDevTools").Execute += (o, args) =>
            {
                ShowDevTools();
            };

            Chromium.GlobalObject.AddFunction("showMsg").Execute += (o, args) =>
            {
                try
                {
                    // A call without arguments does nothing, so DialogResult is left unchanged.
                    if (args.Arguments != null && args.Arguments.Length > 0)
                    {
                        string message = args.Arguments[0].ToString();
                        // string.Compare is case-sensitive, so changing only the letter case still
                        // counts as a change and is saved. Matching text returns Cancel, so the
                        // caller can tell that nothing was written.
                        if (string.Compare(WCClient.Code.Config.UserSetting.FriendlyObjects, message) != 0)
                        {
                            WCClient.Code.Config.UpdateSetting("FriendlyObjects", message);
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            DialogResult = DialogResult.Cancel;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is only logged, so DialogResult is not set by this call.
                    Code.Common.LogHelper.Log("frmSetFriendlyObject showMsg error:" + ex.ToString());
                }
            };

            Chromium.GlobalObject.AddFunction("onExit").Execute += (o, args) =>
            {
                DialogResult = DialogResult.Cancel;
            };

            InitializeComponent();

            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;

            DragHandler.OnDragEnter += (o, args)=> 
            {
                // In CEF's drag handler, returning true cancels the drag, so nothing can be
                // dragged into the page.
                args.SetReturnValue(true);
            };
        }

        private void frmSetFriendlyObject_Load(object sender, EventArgs e)
        {
        }

        private void Me_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Delegate BeginInvoke runs this work on a thread-pool thread, so the cache reads
                // do not block the form while the page is shown.
                new Action(() =>
                {
                    try
                    {
                        dynamic data = new JObject();
                        // Only cached entries whose OperatorID equals the current operator's ID
                        // are loaded.
                        List<DummyOperatorItem> enterItems = OperatorCacheManager.GetCacheList<DummyOperatorItem>("WHERE OperatorID=" + Code.Config.OperatorID);
                        List<OperatorGroupItem> operators = OperatorCacheManager.GetCacheList<OperatorGroupItem>();
                        data.robotName = Code.Config.RobotName;
                        data.robotID = Code.Config.RobotID;
                        data.robotSignature = Code.Config.RobotSignature;
                        data.friendlyObjects = Code.Config.UserSetting.FriendlyObjects;
                        data.blockDummyGroups = JToken.FromObject(enterItems);
                        data.operatorUser = JToken.FromObject(operators);
                        JObject payload = data;
                        // The script has to run on the form's thread, so the finished payload is
                        // marshalled back with the form's BeginInvoke.
                        this.BeginInvoke(new Action(() =>
                        {
                            string json = JsonConvert.SerializeObject(payload, Formatting.None);
                            // The JSON is placed directly as the argument, so a payload such as
                            // {"robotID":5} becomes updateUI({"robotID":5}) inside the wrapper
                            // function.
                            this.ExecuteJavascript("(function(){updateUI(" + json + ")})()");
                        }));
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("frmSetFriendlyObject Me_LoadEnd error:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                // This catch only covers starting the background delegate. Errors inside it are
                // caught and logged by the inner handler.
                Code.Common.LogHelper.Log("frmSetFriendlyObject Me_LoadEnd error:" + ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(537, 493);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmSetFriendlyObject";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "设置好友替代对象";
            this.Load += new System.EventHandler(this.frmSetFriendlyObject_Load);
            this.ResumeLayout(false);
        }
    }
}
