/*
 * Connects a settings page to its script bridge. LoadModule takes a module identifier and finds
 * the first branch whose key appears in it. It then registers the matching handler object on the
 * form's HTML panel under the single name "handle", so the page's script can call back into the
 * form. Many branches first ask Config.Permission whether the operator holds the permission tied
 * to that module; when the answer is no, and when no key matches at all, LoadHtml is called
 * instead. A loading indicator is requested from the page before matching starts, and any
 * exception raised during matching or registration is shown to the page as a script alert instead
 * of reaching the caller.
 */
using Net.HtmlUI;
using System;
using WCClient.Code;
using WCClient.Code.Cefs;
using WCClient.Code.Cefs.CefHandler;
using WCClient.Code.JSObjects;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// Matching is by substring, so module can be a longer path or name that merely contains a
        /// key. Branches are tested top to bottom and only the first hit runs, so their order is
        /// part of the behaviour: moving a shorter key above a longer one that contains it changes
        /// which handler gets registered. Each call registers at most one handler.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            // showLoading() is sent before the try, so it runs even when module is null or a later
            // step throws. This method makes no matching call to end the loading state.
            jsHandle("showLoading();");

            // The permission lookups, handler construction and registration all sit inside this
            // try, as does the first use of module. A failure in any of them becomes an alert on
            // the page instead of an exception for the caller.
            try
            {
                // LastIndexOf(...) >= 0 works purely as a contains test. For example,
                // "pages/setting_message.html" gives a non-negative index and picks this branch,
                // while an unrelated or empty identifier gives -1 and moves on. A null module
                // throws NullReferenceException here, which ends in the catch below.
                if (module.LastIndexOf("setting_message") >= 0)
                {
                    // This is the permission-gated pattern used by every "setting_" branch. Only
                    // the enum member passed to IsPermission and the handler type differ between
                    // branches. A false result means no "handle" object is registered for this
                    // page.
                    bool isMessage = Config.Permission.IsPermission(EnumOperatorPermission.k10);
                    if (isMessage)
                    {
                        // Every branch registers under the same name "handle", so the page's
                        // script always talks to one object whose concrete type depends on the
                        // module. The form itself is passed to each handler's constructor.
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsMessageObject(this));
                    }
                    else
                    {
                        // Without the permission the module gets no handler. LoadHtml takes no
                        // arguments, so whatever it loads is decided by the form, not by the
                        // module string.
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_chat_rule") >= 0)
                {
                    bool isRule = Config.Permission.IsPermission(EnumOperatorPermission.k11);
                    if (isRule)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsChatRuleObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_quick_reply") >= 0)
                {
                    bool isQuickReply = Config.Permission.IsPermission(EnumOperatorPermission.k12);
                    if (isQuickReply)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsFastReplyObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_auto_reply") >= 0)
                {
                    bool isAutoReply = Config.Permission.IsPermission(EnumOperatorPermission.k13);
                    if (isAutoReply)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsAutoReplyObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_keyword") >= 0)
                {
                    bool isKeyWord = Config.Permission.IsPermission(EnumOperatorPermission.k14);

                    if (isKeyWord)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsAutoKeywordObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_knowledge") >= 0 && module.LastIndexOf("wechat_setting_knowledge") < 0)
                {
                    // The second test excludes "wechat_setting_knowledge", which also contains
                    // "setting_knowledge". Without it, that identifier would stop here and require
                    // k15, and the JsRobotObject branch further down could never be reached.
                    bool isKnowledge = Config.Permission.IsPermission(EnumOperatorPermission.k15);
                    if (isKnowledge)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsKnowledgeObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_label") >= 0)
                {
                    bool isLabel = Config.Permission.IsPermission(EnumOperatorPermission.k16);
                    if (isLabel)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsLabelObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_wechat_setting") >= 0)
                {
                    bool isWeChatSetting = Config.Permission.IsPermission(EnumOperatorPermission.k17);
                    if (isWeChatSetting)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatSettingObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_chat_allot") >= 0)
                {
                    bool isChatAllot = Config.Permission.IsPermission(EnumOperatorPermission.k18);
                    if (isChatAllot)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsAllotObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_chat_invite") >= 0)
                {
                    bool isInvite = Config.Permission.IsPermission(EnumOperatorPermission.k19);

                    if (isInvite)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsInviteObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_chat_dismiss") >= 0)
                {
                    bool isDismiss = Config.Permission.IsPermission(EnumOperatorPermission.k20);
                    if (isDismiss)
                    {
                        // The setting_chat_dismiss key is paired with JsCustomerObject. This
                        // key-to-type pairing alone decides which handler the page receives.
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsCustomerObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_operator_role") >= 0)
                {
                    bool isOperatorRole = Config.Permission.IsPermission(EnumOperatorPermission.k21);
                    if (isOperatorRole)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsOperatorRoleObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_operator_group") >= 0)
                {
                    bool isOperatorGroup = Config.Permission.IsPermission(EnumOperatorPermission.k22);

                    if (isOperatorGroup)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsOperatorGroupObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("setting_allow_transpond") >= 0)
                {
                    bool isWeChatTranspond = Config.Permission.IsPermission(EnumOperatorPermission.k39);
                    if (isWeChatTranspond)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatTranspondObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("wechat_setting_personal") >= 0)
                {
                    // From here on, most "wechat_" branches register their handler without any
                    // permission check. Only the sendsms, work_order, control_operator,
                    // control_wechat and channel_group branches below are gated.
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsPersonalObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_browser") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWebPluginObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_address") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatAddressBookObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_channel") >= 0 && module.LastIndexOf("wechat_setting_channel_group") < 0)
                {
                    // "wechat_setting_channel_group" also contains "wechat_setting_channel", so it
                    // is excluded here. It then falls through to its own gated branch near the end
                    // of the chain, which would otherwise be unreachable.
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatMediaObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_throttle") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatMassObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_qy_switch") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatQiyeObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_account") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatManagementObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_wxapplet") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatProgramObject(this));
                }
                else if (module.LastIndexOf("wechat_douyin_list") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsDouyinObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_sendsms") >= 0)
                {
                    // The SMS page is one of the few "wechat_" identifiers that is gated. It uses
                    // the same LoadHtml fallback as the "setting_" branches.
                    bool isSMS = Config.Permission.IsPermission(EnumOperatorPermission.k7);
                    if (isSMS)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsSMSObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("wechat_setting_app_switch") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatDataAnalysisObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_multirights") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsSecuritySetting(this));
                }
                else if (module.LastIndexOf("wechat_setting_diract_text") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsChatDisObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_chat_channel") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsCompanyObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_knowledge") >= 0)
                {
                    // Only identifiers containing "wechat_setting_knowledge" reach this branch,
                    // because the earlier "setting_knowledge" branch skips them. It registers
                    // JsRobotObject without a permission check.
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsRobotObject(this));
                }
                else if (module.LastIndexOf("wechat_menus") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsSelfMenuObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_multi_number") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsAntiSetting(this));
                }
                else if (module.LastIndexOf("wechat_setting_work_order") >= 0)
                {
                    bool isWorkSetting = Config.Permission.IsPermission(EnumOperatorPermission.k30);
                    if (isWorkSetting)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsWorkOrderSettingObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("wechat_setting_evaluation") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsEvaluateSettingObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_distribution_wechat") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsAllotWeChatWeChatObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_distribution_operator") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsAllotWeChatOperatorObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_control_operator") >= 0)
                {
                    bool isControlOperator = Config.Permission.IsPermission(EnumOperatorPermission.k37);
                    if (isControlOperator)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsControlOperatorObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("wechat_setting_control_wechat") >= 0)
                {
                    bool isControlWeChat = Config.Permission.IsPermission(EnumOperatorPermission.k38);
                    if (isControlWeChat)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsControlWeChatObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }
                else if (module.LastIndexOf("wechat_setting_offline") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JSOfflineTransferObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_anti_darkness") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsAntiDarknessObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_channel_group") >= 0)
                {
                    // "wechat_setting_channel_group" arrives here only because the earlier channel
                    // branch rejects it. It needs the permission checked on this line; otherwise
                    // LoadHtml is called.
                    bool isply = Config.Permission.IsPermission(EnumOperatorPermission.k41);
                    if (isply)
                    {
                        HTMLPanel.RegisterAsyncJsObject("handle", new JsWeChatGroupObject(this));
                    }
                    else
                    {
                        LoadHtml();
                    }
                }      
                else if (module.LastIndexOf("wechat_bottom_menu") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsBottomMenuObject(this));
                }
                else if (module.LastIndexOf("wechat_setting_feishu") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsFSRobotObject(this));
                }
                else if (module.LastIndexOf("wechat_feishu_list") >= 0)
                {
                    HTMLPanel.RegisterAsyncJsObject("handle", new JsFSMsgObject(this));
                }
                else
                {
                    // Any identifier that matched no key, including an empty string, ends here
                    // with LoadHtml and no handler registered.
                    LoadHtml();
                }
            }
            catch (Exception e)
            {
                // The exception text is placed inside a single-quoted JavaScript string, so it is
                // escaped first. Backslashes are doubled before anything else; otherwise the
                // backslashes added for quotes and line breaks would themselves be doubled and
                // break the literal. For example, It's followed by a real newline becomes It\'s\n,
                // with the last two characters a backslash and n, which the alert shows as a line
                // break again. The full ToString output, stack trace included, is what the user
                // sees.
                jsHandle("alert('" + e.ToString().Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "')");
            }
        }
    }
}
