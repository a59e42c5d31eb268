/*
 * Hosts the HTML page for setting friend remarks and feeds it its starting data. When the browser
 * finishes loading, the form reads the cached dummy operators and groups on a background thread,
 * then switches back to the UI thread to call the page's initSetFriendlyObject with one JSON
 * object. Script callbacks from the page save the settings, cancel, or open the developer tools.
 * Saving and cancelling only set DialogResult, which closes the form when it is shown modally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Compression;
using Chromium;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Remote;
using Chromium.Remote.Event;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetFriendlyObject : Net.HtmlUI.Formium
    {
        private void frmSetFriendlyObject_Load(object sender, EventArgs e)
        {
        }

        //浏览器导航结束后触发

        void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Runs the cache reads off the browser's event thread; errors inside the loader
                // are logged there, so this catch sees only failures to queue it.
                new Action(this.LoadFriendlyObjectData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(Configs.GetConfigValue(Configs.ConfigKeys.ExceptionLogHeader) + ex.ToString());
            }
        }

        void OnShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        void OnSaveFriendlyObjects(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no arguments nothing is saved and DialogResult stays unchanged.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var objects = e.Arguments[0].ToString();

                    // Changed means the page's JSON differs from the stored string; if both are
                    // "{}" the result is Cancel and nothing is written.
                    var haveObjects = string.Compare(Config.UserSetting.FriendlyObjects, objects) == 0 ? false : true;
                    if (haveObjects)
                    {
                        Config.UpdateSetting("FriendlyObjects", objects);
                        this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    }
                    else
                    {
                        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Configs.GetConfigValue(Configs.ConfigKeys.ExceptionLogHeader) + ex.ToString());
            }
        }

        void OnCancel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            // components is null when no designer components were created.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region HTML UI

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(537, 493);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "hostCenter";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "好友备注设置";
            this.Load += new System.EventHandler(this.frmSetFriendlyObject_Load);
            this.ResumeLayout(false);
        }
        #endregion

        private void LoadFriendlyObjectData()
        {
            try
            {
                // Dummy operators are cached per operator, so operator 42 reads key "dummy_42".
                var currentOperatorID = "dummy_" + Config.OperatorID;

                List<DummyOperatorItem> dummyOperator = OperatorCacheManager.GetCacheList<DummyOperatorItem>(currentOperatorID, "");
                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");

                var data = new JObject();
                data.Add("dummys", JToken.FromObject(dummyOperator));
                data.Add("groups", JToken.FromObject(groups));
                // Stored as a raw JSON string, so the page gets a string field that it must parse
                // itself.
                data.Add("faMapJson", Config.UserSetting.FriendlyObjects);
                data.Add("robotID", Config.RobotID);
                data.Add("robotName", Config.RobotName);
                data.Add("robot", Config.RobotSignature);

                // ExecuteJavascript must run on the UI thread, so the call is queued back to the
                // form.
                this.BeginInvoke((Action)(() =>
                {
                    this.ExecuteJavascript("initSetFriendlyObject(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(Configs.GetConfigValue(Configs.ConfigKeys.ExceptionLogHeader) + ex.ToString());
            }
        }
    }
}
