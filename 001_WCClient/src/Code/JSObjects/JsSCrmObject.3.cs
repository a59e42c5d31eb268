/*
 * Handles calls from page script in the embedded Chromium browser for the SCRM form. Each handler
 * takes a CfrV8HandlerExecuteEventArgs whose first argument is usually a JSON object. It then
 * opens a WinForms dialog, or reads settings or cache, and reports back to the page through
 * scrmForm, either by running JavaScript or by calling a form method. Updates to scrmForm from
 * another thread go through Invoke, after checks on InvokeRequired and IsDisposed. Slow work such
 * as sending a file or loading settings is queued with delegate BeginInvoke. Most JSON keys and
 * message templates come from GetString by numeric id, and exceptions are logged under a handler
 * name instead of reaching the page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;
using WCClient.Forms;
using System.IO;
using WCClient.Code.Models;
using WCClient.Code.Core;
using WCClient.Code;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 微商客户版提供给页面中调用的接口
    /// </summary>
    public partial class JsSCrmObject : JSObject
    {
        /// <summary>
        /// 选择素材库图片接口
        /// </summary>
        private void addSCRMShareMaterialListen(object sender, CfrV8HandlerExecuteEventArgs arg)
        {
            try
            {
                if (arg.Arguments != null && arg.Arguments.Length != 0)
                {
                    // A malformed argument, or a failed cast on a field below, throws into the
                    // catch, which logs it; the script call still returns normally.
                    var data = JsonConvert.DeserializeObject<JObject>(arg.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    // ShowDialog blocks this handler until the user closes the dialog, and only an
                    // OK result goes on to update the form.
                    var frm = new frmMPShareMaterial();
                    frm.Cookie = Utils.ToString(data.GetValue(GetString(9088)));
                    // An explicit (int) on a missing or non-numeric field throws before the dialog
                    // opens; MaxCount on the next line behaves the same way.
                    frm.MaterialType = (int)data.GetValue(GetString(9102));
                    frm.MaxCount = (int)data.GetValue(GetString(9126));
                    var success = frm.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                    if (success == false)
                    {
                        return;
                    }

                    // Goes on only when running on a thread other than scrmForm's and while the
                    // form is open. Called on the form's own thread, the method stops here without
                    // updating the form.
                    if (!scrmForm.InvokeRequired || scrmForm.IsDisposed == true)
                    {
                        return;
                    }
                    scrmForm.Invoke(new Action(() =>
                    {
                        // Passes the same field value that was given to the dialog as Cookie.
                        scrmForm.ChangeImg(Utils.ToString(data.GetValue(GetString(9088))));
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Write("addSCRMShareMaterialListen", ex.ToString());
            }
        }


        /// <summary>
        /// 选择模板消息
        /// </summary>
        private void initSCRMPlayVoice(object sender, CfrV8HandlerExecuteEventArgs arg)
        {
            try
            {
                if (arg.Arguments != null && arg.Arguments.Length != 0)
                {
                    var data = JsonConvert.DeserializeObject<JObject>(arg.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    frmMPTemplate frm = new frmMPTemplate();
                    frm.Cookie = Utils.ToString(data.GetValue(GetString(9088)));
                    bool success = frm.ShowDialog() == System.Windows.Forms.DialogResult.OK;

                    // A cancelled dialog sends nothing back to the page.
                    if (success == false)
                    {
                        return;
                    }

                    if (!scrmForm.InvokeRequired || scrmForm.IsDisposed == true)
                    {
                        return;
                    }
                    scrmForm.Invoke(new Action(() =>
                    {
                        // Checked inside the invoke, so an OK result with nothing selected sends
                        // no callback.
                        if (frm.SelectedMsgInfo == null)
                        {
                            return;
                        }

                        // The page callback receives two strings: the field read earlier and the
                        // selected message serialized to JSON.
                        scrmForm.ExecuteJSMethod("selectCallbackTemplate",
                            Utils.ToString(data.GetValue(GetString(9088))), frm.SelectedMsgInfo.ToJsonString());
                    }));
                }
            }
            catch (Exception ex)
            {
                Log.Write("initSCRMPlayVoice", ex.ToString());
            }
        }


        /// <summary>
        /// 选择文件并发送
        /// </summary>
        private void sendImageListen(object sender, CfrV8HandlerExecuteEventArgs arg)
        {
            try
            {
                if (arg.Arguments == null || arg.Arguments.Length == 0)
                {
                    return;
                }
                var data = JsonConvert.DeserializeObject<JObject>(arg.Arguments[0].ToString());

                if (data == null)
                    return;
                // Needs a non-empty value in the field the other handlers use as Cookie; without
                // it no file dialog opens.
                if (string.IsNullOrEmpty(Utils.ToString(data.GetValue(GetString(9088)))))
                    return;
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = StringConstant._1006;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string type = Utils.ToString(data.GetValue(GetString(105620)));
                string fileName = ofd.FileName;
                FileInfo fileInfo = new FileInfo(fileName);
                // The type field picks the size limit. For example, if the limit were 2,097,152
                // bytes, a 3,000,000-byte file would be refused and the page would show a prompt,
                // with nothing sent.
                if (type == GetString(116790))
                {
                    if (fileInfo.Length > Config.KF_Size_Max)
                    {
                        scrmForm.Browser.ExecuteJavascript(string.Format(GetString(116494), StringConstant._1007, GetString(8204)));
                        return;
                    }
                }
                else if (fileInfo.Length > Config.App_Size_Max)
                {
                    scrmForm.Browser.ExecuteJavascript(string.Format(GetString(116494), StringConstant._1008, GetString(8204)));
                    return;
                }
                // Queues SendKF on a thread-pool thread, so the V8 callback returns without
                // waiting for the upload.
                new Action(() =>
                {
                    scrmForm.SendKF(Utils.ToString(data.GetValue(GetString(9088))), fileName, type);
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Log.Write("sendImageListen", ex.ToString());
            }
        }

        /// <summary>
        /// 获取授权状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="evArgs"></param>
        private void getLoginInfo(object sender, CfrV8HandlerExecuteEventArgs evArgs)
        {
            // Runs loadLoginInfo on a thread-pool thread. This makes scrmForm.InvokeRequired true
            // there, so its result reaches the form through Invoke.
            new Action(loadLoginInfo).BeginInvoke(null, null);
        }

        /// <summary>
        /// 拼接账号参数后打开页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void getUserInfo(object sender, CfrV8HandlerExecuteEventArgs arg)
        {
            try
            {
                string postdata = string.Empty;
                if (arg.Arguments == null || arg.Arguments.Length == 0)
                {
                    return;
                }
                // The page passes a URL-encoded query fragment, which is decoded here so the whole
                // string can be encoded once below.
                postdata = HttpUtility.UrlDecode(arg.Arguments[0].ToString());
                // One specific input is swapped for a fixed replacement before the account fields
                // are added.
                if (string.Compare(postdata, GetString(116840)) == 0)
                {
                    postdata = GetString(116866);
                }
                // For example, an input of "a=1&" becomes "a=1&accountId=42&operator=op1" followed
                // by a fixed suffix. This assumes the input ends with a separator, since none is
                // added here.
                postdata = postdata + "accountId=" + Config.AccountID + "&operator=" + Config.OperatorName + GetString(836);
                string url = string.Format(GetString(18328), HttpUtility.UrlEncode(postdata));
                // When Config.Version does not match the expected value, the built URL is
                // discarded and Config.DefaultUrl is opened instead.
                if (string.Compare(Config.Version, GetString(18448)) != 0)
                {
                    url = Config.DefaultUrl;
                }
                // An empty DefaultUrl means nothing is opened.
                if (!string.IsNullOrEmpty(url))
                {
                    Utils.OpenUrl(url);
                }
            }
            catch (Exception ex)
            {
                Log.Write("getUserInfo", ex.ToString());
            }
        }

        /// <summary>
        /// 切换窗体页签
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void changeTabListen(object sender, CfrV8HandlerExecuteEventArgs arg)
        {
            // Ignores the script arguments and always switches the singleton form to tab 1.
            frmSCRM.Instance.ChangeTab(1);
        }

        /// <summary>
        /// 获取会话列表接口
        /// </summary>
        private void getSessions()
        {
            try
            {
                // The two lists come from cache keys built from one template with 1 and 2.
                List<DictionaryItem> sessions = SettingCacheManager.GetCacheList<DictionaryItem>(string.Format(GetString(8670), 1), "");
                List<DictionaryItem> myUser = SettingCacheManager.GetCacheList<DictionaryItem>(string.Format(GetString(8670), 2), "");
                JObject obj = new JObject();
                // A null or empty list becomes a JSON null. Otherwise the list is serialized to
                // JSON text and stored as a string value, so the page has to parse it a second
                // time.
                obj[GetString(57050)] = sessions == null || sessions.Count == 0 ? null : JsonConvert.SerializeObject(sessions);
                obj[GetString(22726)] = myUser == null || myUser.Count == 0 ? null : JsonConvert.SerializeObject(myUser);
                // Posts to the page only from a background thread and while the form is open.
                if (scrmForm.InvokeRequired && !scrmForm.IsDisposed)
                {
                    scrmForm.Invoke(new Action(() =>
                    {
                        scrmForm.ExecuteJSMethod(GetString(44028), new object[] { obj.ToString() });
                    }));

                }
            }
            catch (Exception ex)
            {
                Log.Write("getSessions", ex.ToString());
            }
        }

        /// <summary>
        /// 在页面中显示提示
        /// </summary>
        private void autoSendImage()
        {
            // Uses the same page prompt template as the size errors in sendImageListen, filled
            // with a message constant.
            scrmForm.Browser.ExecuteJavascript(string.Format(GetString(116494), StringConstant._1009, GetString(8204)));
        }

        /// <summary>
        /// 在页面中显示提示
        /// </summary>
        private void sendImageToClipboard()
        {
            scrmForm.Browser.ExecuteJavascript(string.Format(GetString(116494), StringConstant._1010, GetString(8204)));
        }

        /// <summary>
        /// 在页面中显示提示
        /// </summary>
        private void sendImageClipboard()
        {
            // Shows the same message as autoSendImage.
            scrmForm.Browser.ExecuteJavascript(string.Format(GetString(116494), StringConstant._1009, GetString(8204)));
        }

        /// <summary>
        /// 读取授权设置并通知窗体
        /// </summary>
        private void loadLoginInfo()
        {
            try
            {
                bool success = false;
                JObject obj = new JObject();
                // Asks for two settings, each sent with the value EnumLng.none, under mode 1L.
                string json = scrmForm.GetSettings(new List<SettingParam>() { new SettingParam() { Name = GetString(117030), Value = EnumLng.none.ToString() },
                    new SettingParam() { Name = GetString(117076), Value = EnumLng.none.ToString() }}, 1L);
                // A result equal to this fixed string leaves success false and obj empty. Any
                // other result must parse as JSON with the flag field; a null result or a missing
                // flag throws and is logged.
                if (string.Compare(GetString(27736), json) != 0)
                {
                    obj = JsonConvert.DeserializeObject(json) as JObject;
                    // Login counts as successful when the flag field is false.
                    if (!(bool)obj.GetValue(GetString(27762)))
                    {
                        success = true;
                    }
                }
                // Reached on the thread queued by getLoginInfo, so InvokeRequired is normally true
                // here.
                if (!scrmForm.InvokeRequired || scrmForm.IsDisposed)
                {
                    return;
                }
                scrmForm.Invoke(new Action(() =>
                {
                    scrmForm.RefreshLoginInfo(success, obj);
                }));
            }
            catch (Exception ex)
            {
                Log.Write("getLoginInfo", ex.ToString());
            }
        }

        /// <summary>
        /// Looks up text by numeric id and casts it to string. A non-string result throws
        /// InvalidCastException, while null passes through.
        /// </summary>
        internal static string GetString(int id)
        {
            return (string)OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(id);
        }

    }
}
