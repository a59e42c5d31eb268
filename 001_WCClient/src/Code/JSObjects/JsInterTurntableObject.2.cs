/*
 * Bridges JavaScript calls from the embedded Chromium page to HTTP requests, file dialogs and
 * window updates for a turntable activity. Every handler takes its first V8 argument, parses it as
 * a JSON object, and returns quietly when that parse yields null. Most then switch to the main
 * window's thread with MainWindow.Current.Invoke and start an HttpAction request with the same
 * object. The completion callback may feed another handler here, push data back through
 * MainWindow's extern_ methods, or do nothing. Exceptions thrown in a handler's body are caught
 * and logged under that handler's name, so they never reach the page.
 */
using System;
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System.Windows.Forms;
using JaltaZo.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JaltaZo.Code.Chrom.Action;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        /// <summary>
        /// Asks HttpAction.GetTurntable for the activity and passes RecTurntable as the callback,
        /// so the reply's first argument is parsed and sent to GetTurntable again.
        /// </summary>
        private void ReceiveActivityInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // DeserializeObject returns null for the JSON literal null, which the next
                    // check handles. Text that is not a JSON object throws and is logged by the
                    // catch below.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // The (string) conversion gives null for a missing key rather than throwing,
                    // so tid and openid are not required for the request to go out.
                    var tid = (string)data["tid"];
                    var openid = (string)data["openid"];
                    {
                        // Control.Invoke is synchronous and rethrows exceptions from the delegate
                        // on this thread, so a failure inside GetTurntable is also logged by this
                        // catch.
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            HttpAction.GetTurntable(data, this.RecTurntable);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ReceiveActivityInfo error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Takes the same JSON shape as ReceiveActivityInfo and forwards it unchanged to
        /// GetTurntable with an empty callback.
        /// </summary>
        private void RecTurntable(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // A missing tid reads as null and does not stop the request.
                    var tid = (string)data["tid"];
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            // The empty callback ends the chain that ReceiveActivityInfo starts:
                            // the first reply triggers exactly one more GetTurntable call, and its
                            // reply is dropped.
                            HttpAction.GetTurntable(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                            {
                            });
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("RecTurntable error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Sends a prize update, then reflects its state value in the window once
        /// HttpAction.UpdatePrize answers.
        /// </summary>
        private void UpdatePrize(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    var tid = (string)data["tid"];
                    // The int conversions throw when num or page is missing or not numeric. The
                    // catch then logs the error and no request is sent, so these keys act as
                    // required fields. For example, {"tid":"a","page":1} fails here.
                    var num = (int)data["num"];
                    var page = (int)data["page"];
                    var sort = (string)data["sort"];
                    var ttpid = (string)data["ttpid"];
                    var prizecode = (string)data["prizecode"];
                    var state = (string)data["state"];
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            HttpAction.UpdatePrize(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                            {

                                // The nested Invoke runs extern_SetState on the window's thread
                                // whichever thread raises the callback. If that is already the UI
                                // thread, Invoke runs the delegate directly.
                                MainWindow.Current.Invoke((Action)(() =>
                                {
                                    // Reads state from the captured request object rather than
                                    // from the callback's arguments, so the window shows the value
                                    // that was sent.
                                    MainWindow.Current.extern_SetState(data["state"].ToString());
                                }));
                            });
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("UpdatePrize error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Saves an activity with HttpAction.SaveActivity, then hands the original request object,
        /// not the server reply, to extern_turntableEnd.
        /// </summary>
        private void AddTurntable(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // A missing begintime, endtime or tid reads as null and does not block the
                    // save.
                    var begintime = (string)data["begintime"];
                    var endtime = (string)data["endtime"];
                    var tid = (string)data["tid"];
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            HttpAction.SaveActivity(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                            {
                                MainWindow.Current.extern_turntableEnd(data);
                            });
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("AddTurntable error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Saves a prize with any JSON object as the payload and, on completion, reloads the
        /// treasure view with the same object on the window's thread.
        /// </summary>
        private void AddPrize(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            HttpAction.SavePrize(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                            {

                                MainWindow.Current.Invoke((Action)(() =>
                                {
                                    MainWindow.Current.extern_loadTreasure(data);
                                }));
                            });

                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("AddPrize error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Asks HttpAction.GetWX for system information and chooses which webview texture type the
        /// window uses from the reply's code field.
        /// </summary>
        private void GetSystemInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {

                            HttpAction.GetWX(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                            {
                                // Any failure in reading the reply falls back to the backup
                                // texture type instead of being logged: no arguments, unparsable
                                // JSON, or a missing code key (which throws a
                                // NullReferenceException on ToString).
                                try
                                {
                                    JObject json = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                                    // The check compares the token's text, so both {"code":0} and
                                    // {"code":"0"} select the primary path, while {"code":1} or
                                    // {"code":"00"} select the backup.
                                    if (json["code"].ToString().Equals("0"))
                                    {
                                        MainWindow.Current.extern_SelectWXXCXWebviewTextureType(json);
                                    }
                                    else
                                    {
                                        MainWindow.Current.extern_SelectBackUpWebviewTextureType();
                                    }
                                }catch(Exception ex)
                                {
                                    MainWindow.Current.extern_SelectBackUpWebviewTextureType();
                                }
                            });
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("GetSystemInfo error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Validates a download request, asks the user where to save it, and only then starts
        /// HttpAction.SaveFile with the original request object.
        /// </summary>
        private void SelectSavePath(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            #region
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    var url = (string)data["url"];
                    // width and height must be present and numeric. Otherwise the conversion
                    // throws, the error is logged, and no dialog opens.
                    var width = (int)data["width"];
                    var height = (int)data["height"];
                    // An empty or missing url ends the call before any dialog appears. Trimming
                    // happens only after this check, so a url of spaces still passes.
                    if (string.IsNullOrEmpty(url))
                    {
                        return;
                    }
                    url = url.Trim();
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Title = "选择保存位置";
                    // The filter comes from the Resources img_ext string, so the offered file
                    // types are set in the resource file, not here.
                    dialog.Filter = Resources.img_ext;
                    bool flag;
                    // flag is true when the user closes or cancels the dialog, and in that case
                    // nothing is saved.
                    flag = dialog.ShowDialog() != DialogResult.OK;
                    if (!flag)
                    {
                        var index = dialog.FilterIndex;
                        var saveFile = dialog.FileName;
                        {
                            MainWindow.Current.Invoke((Action)(() =>
                            {
                                // SaveFile receives data, not the chosen path. The dialog result
                                // only decides whether the request is made, and the empty callback
                                // ignores the reply.
                                HttpAction.SaveFile(data, delegate(object o, CfrV8HandlerExecuteEventArgs args)
                                {
                                });
                            }));
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("SelectSavePath error:" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Requests the activity status with HttpAction.GetTurntableStatus and routes the reply to
        /// RecActivityStatus.
        /// </summary>
        private void ReceiveActivityStatus(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            HttpAction.GetTurntableStatus(data, this.RecActivityStatus);
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("ReceiveActivityStatus error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick a local image and passes its full path to the window. The JSON
        /// argument is only checked for being a non-null object and is not otherwise read.
        /// </summary>
        private void SelectComputerPic(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    {
                        MainWindow.Current.Invoke((Action)(() =>
                        {
                            // The dialog is created and shown inside Invoke, so it runs on the
                            // main window's thread.
                            OpenFileDialog dialog = new OpenFileDialog();
                            dialog.AddExtension = true;
                            // The first filter entry limits the view to png, jpg, jpeg and gif.
                            // The second lets the user switch to all files, so the returned path
                            // is not guaranteed to be an image.
                            dialog.Filter = "图片文件(*.png,*.jpg,*.jpeg,*.gif)|*.png;*.jpg;*.jpeg;*.gif|所有文件(*.*)|*.*";
                            bool flag;
                            flag = dialog.ShowDialog() != DialogResult.OK;

                            if (!flag)
                            {
                                MainWindow.Current.extern_CallSelectComputerPic(dialog.FileName);
                            }
                        }));
                    }

                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("SelectComputerPic error:" + ex.ToString());
            }
        }
    }
}
