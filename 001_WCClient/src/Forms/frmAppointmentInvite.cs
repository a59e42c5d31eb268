using System;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 预约邀请 (written from its caller, JsMainRightObject's appointment invite): a dialog that shows the
    /// visitor's details to the page and hands back what the page submits (OK) through GetSubData.
    /// </summary>
    public class frmAppointmentInvite : Formium
    {
        public string SessionId;
        public string VisitorId;
        public string VisitorName;
        public string Mobile;
        public string Email;
        public string Company;
        public string Remark;
        public int Act;
        public DummyCloudTaskItem CloudTask;

        private JObject subData = null;

        public frmAppointmentInvite()
        {
            this.Text = "预约邀请";
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(565, 490);
            this.LoadHandler.OnLoadEnd += OnLoadEnd;
            this.Chromium.GlobalObject.AddFunction("OnClickOK").Execute += delegate (object a, CfrV8HandlerExecuteEventArgs b)
            {
                try
                {
                    if (b.Arguments != null && b.Arguments.Length > 0)
                    {
                        this.subData = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("frmAppointmentInvite.OnClickOK:" + ex.ToString());
                }
                this.DialogResult = DialogResult.OK;
            };
            this.Chromium.GlobalObject.AddFunction("OnClickCancel").Execute += delegate (object a, CfrV8HandlerExecuteEventArgs b)
            {
                this.DialogResult = DialogResult.Cancel;
            };
            this.LoadUrl("ui/AppointmentInvite/index.html");
        }

        /// <summary>What the page submitted with OK (null if nothing).</summary>
        public object GetSubData()
        {
            return this.subData;
        }

        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            if (!e.Frame.IsMain) return;
            JObject data = new JObject();
            data.Add("sessionid", SessionId);
            data.Add("visitorid", VisitorId);
            data.Add("visitorname", VisitorName);
            data.Add("mobile", Mobile);
            data.Add("email", Email);
            data.Add("company", Company);
            data.Add("remark", Remark);
            data.Add("act", Act);
            data.Add("cloudtask", CloudTask == null ? null : JToken.FromObject(CloudTask));
            this.ExecuteJavascript("init(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
        }
    }
}
