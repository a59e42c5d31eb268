/*
 * Holds more of the main window's event handlers, which forward translation results, colleague
 * chat selection and ignore-all requests to the page. The translation handler first stores the
 * translated text in the message cache. It then marshals the UI update onto the window's thread,
 * but only while the window handle still exists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    partial class frmMain
    {
        #region 翻译完成
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTranslateCompleted(object _msg)
        {
            try
            {
                // The callback gets its Owner before any check, but it is only used once a message
                // with translated text has been found.
                TranslateCallback callback = new TranslateCallback();
                callback.Owner = this;
                if (_msg == null)
                {
                    return;
                }
                // The as-cast returns null for any object that is not a MessageItem, and the check
                // below then drops it without an error.
                callback.Message = _msg as MessageItem;
                if (callback.Message == null || string.IsNullOrEmpty(callback.Message.TranslateContent))
                {
                    return;
                }

                string msgId = Convert.ToString(callback.Message.MsgId) ?? string.Empty;
                // Single quotes in the id are doubled before it goes into the filter text. For
                // example, ab'c becomes MsgId = 'ab''c'. The cache is updated before the UI is
                // touched, so the stored text is kept even when the window is already gone.
                Code.MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "TranslateContent", callback.Message.TranslateContent } }, "MsgId = '" + msgId.Replace("'", "''") + "'");

                // Invoke throws if the window has no handle, so the UI step is skipped before the
                // handle is created and after the window is disposed. Invoke also blocks until
                // Apply has finished on the UI thread.
                if (IsHandleCreated && !IsDisposed)
                {
                    this.Invoke(new System.Action(callback.Apply));
                }
            }
            catch (Exception ex)
            {
                Utils.Log("翻译完成：" + ex.ToString());
            }
        }
        #endregion


        #region 收到同事会话选择通知


        /// <summary>
        /// 收到同事会话选择通知
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSelectVisitorChat(string args)
        {
            try
            {
                // Unread notifications are cleared before the chat frame is told to select the
                // chat. The selection argument is sent as a quoted string, and null is sent as an
                // empty string.
                IgnoreAll(false);
                Chromium.Browser.GetFrame(ChatFrameName).ExecuteJavascript("bind(\"selectVisitorChat\"," + JsonConvert.ToString(args ?? string.Empty) + ")");
            }
            catch (Exception ex)
            {
                Utils.Log("收到同事会话选择通知：" + ex.ToString());
            }
        }
        #endregion        

 

        #region 忽略全部的通知消息

        /// <summary>
        /// 忽略全部的通知
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnIgnoreAllUnread()
        {
            try
            { 
                // The clear event is sent to the chat frame with no argument.
                Chromium.Browser.GetFrame(ChatFrameName).ExecuteJavascript("bind(\"clearAllNewMsg\")");
            }
            catch (Exception ex)
            {
                Utils.Log("忽略全部的通知：" + ex.ToString());
            }
        }
        #endregion
    }
}
