/*
 * Lets the user pick one Excel file, uploads it with an access token to the goods-import endpoint,
 * and reports the outcome to the embedded browser page. A reply that is not a JSON object triggers
 * a settings sync. A reply whose flag field is true triggers either a version sync or a user-id
 * sync. Otherwise two reply fields are escaped and spliced into a script that runs in the page.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient;
using Newtonsoft.Json;
using WCClient.Code.Models;
namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : JSObject
    {
        // 导入商品库
        public void ImportGoods()
        {
            // The whole flow is queued onto the form's UI thread, because the file dialog must be
            // shown from that thread.
            marketingForm.BeginInvoke(new Action(() =>
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = Code.Models.Config.GetLocalResourcesFilter(new string[] { "EXCEL" });
                ofd.Multiselect = false;
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    string filename = ofd.FileName;
                    JObject data = new JObject();
                    TokenItem tokenItem = SettingCacheManager.GetWAccessToken(true);
                    // Without a token nothing is uploaded and the user gets no message.
                    if (tokenItem == null)
                    {
                        return;
                    }
                    data.Add("token", CheckData.Check_String(tokenItem.token));
                    var remark = marketingForm.WeChatKfHttpRequest("formData", "/Shopgoods/Index_Import_Goods", data, filename);
                    // An empty reply ends the import silently.
                    if (remark != "")
                    {
                        JObject result = JsonConvert.DeserializeObject(remark) as JObject;
                        // The form may have closed while the upload was running. BeginInvoke on a
                        // disposed control, or one with no handle, would throw.
                        if (!marketingForm.IsHandleCreated || marketingForm.IsDisposed)
                        {
                            return;
                        }
                        if (result == null)
                        {
                            marketingForm.BeginInvoke(new Action(SyncSettingsToPage));
                            return;
                        }
                        if (Convert.ToBoolean(result["<unreadable 1>"]))
                        {
                            // The reply's text field is compared case-sensitively. Only an exact
                            // match selects the version sync.
                            if (string.Compare("<unreadable 2>", result["<unreadable 3>"].ToString()) == 0)
                            {
                                marketingForm.BeginInvoke(new Action(SyncVersionToPage));
                            }
                            else
                            {
                                marketingForm.BeginInvoke(new Action(SyncUserIdToPage));
                            }
                            return;
                        }
                        string file = CheckData.Check_String(result["<unreadable 4>"]);
                        string name = CheckData.Check_String(result["<unreadable 3>"]);
                        marketingForm.BeginInvoke(new Action(() =>
                        {
                            // Both values are escaped first, so the raw text of the reply never
                            // reaches the script unchanged.
                            marketingForm.Chromium.ExecuteJavascript("<unreadable 5>" + EscapeImportGoodsScriptText(file) + "<unreadable 6>" + EscapeImportGoodsScriptText(name) + "<unreadable 7>");
                        }));
                    }
                }
            }));
        }

        private static string EscapeImportGoodsScriptText(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')
                    || c == ' ' || c == '.' || c == '_' || c == '-')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return sb.ToString();
        }
    }
}
