/*
 * Exposes named functions to JavaScript running in the settings window's embedded Chromium page
 * and turns each call into background work. Almost every handler shown does the same thing: it
 * checks that an argument was passed, parses the first argument as a JSON object, and stores that
 * object with a back-reference to this instance in a fresh per-call context object. It then starts
 * one of that context's methods with Action.BeginInvoke, so the V8 callback returns without
 * waiting. Errors raised before that hand-off are caught and reported through a helper together
 * with ex.ToString().
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ChromeUI;
using WCClient.Code;
using WCClient.Code.Component;
using WCClient.Code.SQLite;
using WCClient.Code.DTO;
using WCClient.Code.Business;
using WCClient.Code.Models;
using WCClient.Forms;
using WCClient.Resources;

namespace RlAkjhmoCIOfOUlQlN3
{
    internal partial class LA7bAumYIfvGmTXSet1 : JSObject
    {
        /// <summary>
        /// Settings window passed to the constructor; the picture handler uses it as the owner of
        /// its size-limit message.
        /// </summary>
        private frmSetting settingForm;
        /// <summary>
        /// These four JSON objects are set to null when the instance is built and are not assigned
        /// in any handler shown here.
        /// </summary>
        private JObject userInfo, loginInfo, userConfig, deviceInfo;
        /// <summary>
        /// Reply rule list, also null when the instance is built.
        /// </summary>
        private List<ReplyRuleItem> replyRules;
        /// <summary>
        /// Registers 20 JavaScript-callable functions, each named by a resolved string id, and
        /// attaches a handler to each one's Execute event.
        /// </summary>
        public LA7bAumYIfvGmTXSet1(frmSetting form)
        {
            this.settingForm = form;
            userInfo = userConfig = loginInfo = deviceInfo = null;
            replyRules = null;
            AddFunction(v1n9EDtlC2irEnCVEIfp(132442)).Execute += cPeJBxbuond;
            AddFunction(v1n9EDtlC2irEnCVEIfp(132454)).Execute += CsyJBGJZUTv;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148462)).Execute += McbJB5LJkcA;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148494)).Execute += BNFJBuYpu5y;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148524)).Execute += lduJBiZ7j7h;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148558)).Execute += Gp4JBETx4hS;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148578)).Execute += xnwJBV0pvld;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148604)).Execute += FbvJBrubC0Q;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148630)).Execute += exqJBHRmFOr;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148664)).Execute += OnDataReceived;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148690)).Execute += fZ7JBg4TVK9;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148732)).Execute += dr6JBnbvHXa;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148764)).Execute += OnSetDeviceInfo;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148798)).Execute += OnSetRoomReplyRule;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148840)).Execute += OnSetReplyRule;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148874)).Execute += OnSetUserConfig;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148908)).Execute += OnSettingDataReceived;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148938)).Execute += OnSelectPicture;
            AddFunction(v1n9EDtlC2irEnCVEIfp(148960)).Execute += OnSetUserInfo;
            AddFunction(v1n9EDtlC2irEnCVEIfp(114654)).Execute += aiFJBh8P7Zo;
        }

        private void OnDataReceived(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call from the page with no arguments is ignored without any error report.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajb context = new ajb();
                    context.elt = this;
                    // Only the first argument is read, and any extra arguments are dropped. Text
                    // that is not a JSON object makes this line throw, and the catch below reports
                    // it.
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // The JSON literal null deserializes to a null JObject, so that payload is
                    // dropped here instead of being handed to the worker.
                    if (context.data == null)
                        return;
                    // BeginInvoke queues the context method to run asynchronously and no EndInvoke
                    // follows. Exceptions inside the worker therefore never reach this catch
                    // block.
                    new Action(context.elu).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // The message is built from a resolved prefix and the full exception text, so it
                // includes the stack trace.
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(148992), ex.ToString()));
            }
        }

        /// <summary>
        /// Same parse-and-dispatch pattern as the data handler, with its own context type and its
        /// own error prefix.
        /// </summary>
        private void OnSetUserInfo(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajd context = new ajd();
                    context.elx = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.ely).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149060), ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one also does work on the calling thread before it
        /// dispatches: it shows a file dialog and checks the chosen file's size.
        /// </summary>
        private void OnSelectPicture(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajf context = new ajf();
                    context.emb = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    // The call stops here when a helper applied to one property of the payload
                    // returns true. In that case no dialog is opened.
                    if (JAshPktlJADpJ6s5HKyT(mf2SoJtloyha72flLV1F(MbUjRZtllTDQ0lvwcyOG(context.data, v1n9EDtlC2irEnCVEIfp(9088)))))
                        return;
                    // The dialog is kept on the context so the background step can reach it later,
                    // along with the file name.
                    context.ofd = new OpenFileDialog();
                    // A helper sets a property of the dialog from a value supplied by another
                    // helper before the dialog is shown.
                    zJNRxHtlisVByoa18TRd(context.ofd, dZtyxTtlRsdt8ZiqhX03());
                    // Cancel or closing the dialog ends the call quietly.
                    if (context.ofd.ShowDialog() != DialogResult.OK)
                        return;
                    // The file name is copied out before the size check so the background step can
                    // read it.
                    context.filename = context.ofd.FileName;
                    FileInfo file = new FileInfo(context.filename);
                    // FileInfo.Length is in bytes and the test is strictly greater-than. A file
                    // exactly at Config.Pic_Size_Max is accepted, and one byte more is rejected.
                    if (file.Length > Config.Pic_Size_Max)
                    {
                        // A rejected file produces a message owned by the settings window, and
                        // nothing is dispatched.
                        UTojsvtlyyb4RCCVD52g(hYJma6tl9q1IskFb6keg(settingForm), WIqT9YtlgjmOSyDpChUl(v1n9EDtlC2irEnCVEIfp(42166), eegqgltlEZaBNaNfnEqh(), v1n9EDtlC2irEnCVEIfp(8204)));
                        return;
                    }
                    // The background step starts only after the user has picked a file that is
                    // within the size limit.
                    new Action(context.emc).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(141340), ex.ToString()));
            }
        }

        /// <summary>
        /// Settings payloads follow the shared pattern, with the parsed JSON handed to the context
        /// method.
        /// </summary>
        private void OnSettingDataReceived(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    aji context = new aji();
                    context.emg = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.emh).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149134), ex.ToString()));
            }
        }

        /// <summary>
        /// User configuration payloads are parsed and dispatched in the same way, and each call
        /// gets its own context object.
        /// </summary>
        private void OnSetUserConfig(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajj context = new ajj();
                    context.emi = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.emj).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149206), ex.ToString()));
            }
        }

        /// <summary>
        /// Reply rule payloads are dispatched on a background thread, so two quick calls can run at
        /// the same time.
        /// </summary>
        private void OnSetReplyRule(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajk context = new ajk();
                    context.eml = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.emm).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149282), ex.ToString()));
            }
        }

        /// <summary>
        /// Room reply rule payloads use the same steps with a separate context type and error
        /// prefix.
        /// </summary>
        private void OnSetRoomReplyRule(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajl context = new ajl();
                    context.emo = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.emp).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149358), ex.ToString()));
            }
        }

        /// <summary>
        /// Device information payloads are the last handler of this kind, and they follow the
        /// identical parse, null check and dispatch steps.
        /// </summary>
        private void OnSetDeviceInfo(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ajm context = new ajm();
                    context.emr = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    new Action(context.ems).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                whDU3TtlsaZrpBGhvSVf(CVlXeZtlqTZXiDmZdvu8(v1n9EDtlC2irEnCVEIfp(149442), ex.ToString()));
            }
        }
    }
}
