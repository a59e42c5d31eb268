/*
 * Two script-callable handlers run their work on the settings form's UI thread through Invoke and
 * send requests through its token-bearing HTTP helper. OpenUpLoadFile asks the user for one image,
 * uploads it, and then either queues a parameterless handler or calls back into the page.
 * PostWxData forwards its whole argument object and queues one of three handlers, depending on
 * whether the reply parses and reports success. Both return silently on an empty reply.
 */
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq.Expressions;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Forms;
namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : JSObject
    {
        public void OpenUpLoadFile(JObject data)
        {
          // Control.Invoke rethrows exceptions from the delegate on this thread, so this catch
          // also logs failures raised inside the dialog or upload code.
          try
          {
            ((frmSetting)X3OJsK8Xiux).Invoke(new Action(
              delegate
              {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Multiselect = false;
                ofd.Filter = "图片文件|*.jpg;*.jpeg;*.png;*.gif";
                if (ofd.ShowDialog() != DialogResult.OK) return;
                string filename = ofd.FileName;
                string type = (string)CheckData.Check_String(data["type"]);
                string account = (string)CheckData.Check_String(data["account"]);
                string method = (string)CheckData.Check_String(data["method"]);
                string id = (string)CheckData.Check_String(data["id"]);
                // The extension is dropped at the last dot, so "photo.v1.png" gives "photo.v1",
                // while a name with no dot gives an empty string.
                string shortName = ofd.SafeFileName.LastIndexOf('.') > -1 ? ofd.SafeFileName.Substring(0, ofd.SafeFileName.LastIndexOf('.')) : string.Empty;
                JObject param = new JObject();
                param["type"] = type;
                param["account"] = account;
                param["File"] = shortName;
                string ret = ((frmSetting)X3OJsK8Xiux).WeChat_Token_WbHttpRequest(WCAPI.UPLOAD_WB, param, filename);
                if (string.Compare(string.Empty, ret) == 0) return;
                JObject jo = JsonConvert.DeserializeObject(ret) as JObject;
                // BeginInvoke needs a live window handle, so this check runs before any result is
                // queued.
                if (!X3OJsK8Xiux.IsHandleCreated || X3OJsK8Xiux.IsDisposed) return;
                if (jo == null)
                {
                  X3OJsK8Xiux.BeginInvoke(new Action(OKaJBqhNplU));
                  return;
                }
                // A true "ret" only queues a handler, while any other value leads to the page
                // callback below with the reply's file and button name.
                if (Convert.ToBoolean(jo["ret"]))
                {
                  X3OJsK8Xiux.BeginInvoke(new Action(oviJBk9Swrx));
                }
                else
                {
                  string file = (string)CheckData.Check_String(jo["file"]);
                  string name = (string)CheckData.Check_String(jo["buttonName"]);

                  X3OJsK8Xiux.BeginInvoke(new Action(
                  delegate
                  {
                    ((WinFormium)X3OJsK8Xiux).Chromium.Browser.GetFrame(WCVAR.MainMemu_ID).ExecuteJavaScript(string.Concat(method, "(", JsonConvert.ToString(file ?? string.Empty), ",", JsonConvert.ToString(name ?? string.Empty), ",", JsonConvert.ToString(id ?? string.Empty), ");"));
                  }
                  ));

                }
              }
              ));
          }
          catch (Exception ex)
          {
            LogHelper.Log("OpenUpLoadFile\r\n" + ex.ToString());
          }
        }
        public void PostWxData(JObject data)
        {
          ((frmSetting)X3OJsK8Xiux).Invoke(new Action(
            delegate
            {
              try
              {
                // The caller's object is sent unchanged as the request body, with no file
                // attached.
                string ret = ((frmSetting)X3OJsK8Xiux).WeChat_Token_WbHttpRequest("/api/wx/postdata", data, "");
                bool failed = false;
                if (string.Compare(string.Empty, ret) == 0) return;
                JObject jo = JsonConvert.DeserializeObject(ret) as JObject;
                if (jo == null)
                {
                  // This branch queues its handler before the handle check further down.
                  X3OJsK8Xiux.BeginInvoke(new Action(mDEJBIq01ew));
                  return;
                }
                // Check_Bool decides the outcome here, whereas OpenUpLoadFile uses
                // Convert.ToBoolean on the same field.
                if (!CheckData.Check_Bool(jo["ret"]))
                {
                  failed = true;
                }
                if (!X3OJsK8Xiux.IsHandleCreated || X3OJsK8Xiux.IsDisposed) return;
                if (failed)
                {
                  X3OJsK8Xiux.BeginInvoke(new Action(EkGJB77EekC));
                }
                else
                {
                  X3OJsK8Xiux.BeginInvoke(new Action(tqMJBTY1HcP));
                }
              }
              catch (Exception ex)
              {
                LogHelper.Log("PostWxData\r\n" + ex.ToString());
              }
            }
            ));
        }
    }
}
