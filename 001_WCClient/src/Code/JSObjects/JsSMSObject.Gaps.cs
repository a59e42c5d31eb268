using System.Collections.Generic;
using System.Data;
using System.Web;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members JsSMSObject.cs calls and no copy defines (the SMS workers): written from their callers.
    // Each worker posts the page's object through the settings window's SMS-only request (act = the call's name)
    // and hands the answer to the page's "<call>CB" in the JsSetting frame.
    public partial class JsSMSObject
    {
        private frmSetting settingForm;

        public JsSMSObject(frmSetting frm)
        {
            settingForm = frm;
            this.AddFunction(nameof(AddSMS)).Execute += new CfrV8HandlerExecuteEventHandler(AddSMS);
            this.AddFunction(nameof(DeleteSMS)).Execute += new CfrV8HandlerExecuteEventHandler(DeleteSMS);
            this.AddFunction(nameof(GetSMSList)).Execute += new CfrV8HandlerExecuteEventHandler(GetSMSList);
            this.AddFunction(nameof(GetSMSXLS)).Execute += new CfrV8HandlerExecuteEventHandler(GetSMSXLS);
            this.AddFunction(nameof(UpdateSMS)).Execute += new CfrV8HandlerExecuteEventHandler(UpdateSMS);
            this.AddFunction(nameof(SendSMS)).Execute += new CfrV8HandlerExecuteEventHandler(SendSMS);
            this.AddFunction(nameof(GetSMSTemplateList)).Execute += new CfrV8HandlerExecuteEventHandler(GetSMSTemplateList);
            this.AddFunction(nameof(AddSMSTemplate)).Execute += new CfrV8HandlerExecuteEventHandler(AddSMSTemplate);
            this.AddFunction(nameof(UpdateSMSTemplate)).Execute += new CfrV8HandlerExecuteEventHandler(UpdateSMSTemplate);
            this.AddFunction(nameof(DeleteSMSTemplate)).Execute += new CfrV8HandlerExecuteEventHandler(DeleteSMSTemplate);
        }

        private void DoAddSMS(JObject data) { Reply("AddSMS", Request("AddSms", data)); }
        private void DoDeleteSMS(JObject data) { Reply("DeleteSMS", Request("DeleteSms", data)); }
        private void DoGetSMSList(JObject data) { Reply("GetSMSList", Request("GetSmsList", data)); }
        private void DoUpdateSMS(JObject data) { Reply("UpdateSMS", Request("UpdateSms", data)); }
        private void DoSendSMS(JObject data) { Reply("SendSMS", Request("SendSms", data)); }
        private void DoGetSMSTemplateList(JObject data) { Reply("GetSMSTemplateList", Request("GetSmsTemplateList", data)); }
        private void DoAddSMSTemplate(JObject data) { Reply("AddSMSTemplate", Request("AddSmsTemplate", data)); }
        private void DoUpdateSMSTemplate(JObject data) { Reply("UpdateSMSTemplate", Request("UpdateSmsTemplate", data)); }
        private void DoDeleteSMSTemplate(JObject data) { Reply("DeleteSMSTemplate", Request("DeleteSmsTemplate", data)); }

        /// <summary>Writes the list the page asks for (the same query as GetSMSList) to the chosen .xls file.</summary>
        private void DoGetSMSXLS(JObject data, string file)
        {
            try
            {
                JObject ret = JsonConvert.DeserializeObject<JObject>(Request("GetSmsList", data));
                DataTable dt = JsonConvert.DeserializeObject<DataTable>(ret["data"].ToString());
                bool ok = NPOIHelper.DataTableToExcel(dt, file);
                Reply("GetSMSXLS", JsonConvert.SerializeObject(new { success = ok, file = file }));
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("JsSMSObject.DoGetSMSXLS error." + ex);
                Reply("GetSMSXLS", JsonConvert.SerializeObject(new { success = false, file = file }));
            }
        }

        private string Request(string act, JObject data)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));
            return settingForm.ClientSmsHttpRequest("api/rest/index", act, d);
        }

        private void Reply(string name, string ret)
        {
            // an answer that is no JSON ("", "requesterror") reaches the page as a string
            if (string.IsNullOrEmpty(ret) || (ret[0] != '{' && ret[0] != '['))
                ret = JsonConvert.SerializeObject(ret);
            settingForm.Chromium.Browser.GetFrame("JsSetting").ExecuteJavaScript(name + "CB(" + ret + ");", "", 0);
        }
    }
}
