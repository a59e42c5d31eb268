/*
 * Routes a settings module name to its settings page inside a WinFormium window. LoadModule first
 * empties the shared "app" global object. For the chosen module it then checks the operator's
 * permission where a check exists, registers one or more script objects on "app" under fixed keys,
 * and launches the page path with LaunchMiniWeb. A denied module shows Config.NoPermissionPage
 * instead. Since "app" is cleared on every call, only the last loaded module's objects stay
 * registered, and any exception is shown to the user rather than thrown.
 */
using Net.HtmlUI;
using System;
using System.Windows.Forms;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>
    /// Settings window built on WinFormium; its only member here is LoadModule, which swaps the
    /// page and the "app" objects together on each call.
    /// </summary>
    public class frmSetting : WinFormium
    {

        /// <summary>
        /// module selects a branch by exact, case-sensitive string comparison; parms is used only
        /// by "module_autoreply_keyword". An unknown or null module matches no branch, so nothing
        /// is launched but "app" has still been cleared.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            // Everything, including Clear, every permission check, Add and page launch, runs
            // inside this try, so a failure in any step ends in the message box below instead of
            // reaching the caller.
            try
            {
                // Clearing before the permission check means even a denied or unknown module
                // leaves "app" empty. It also lets the same key be reused: "message" is bound to
                // one object type in the WeChat branch and another in the message-push branch, and
                // "wx_tool" appears in two branches, without an earlier call's object remaining.
                GlobalObject.GetObject("app").Clear();
                if (module == "module_org")
                {
                    // The usual branch shape: check one permission value, then register the object
                    // and launch the page, else load the shared no-permission page. The object is
                    // registered only when the check passes.
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.公司设置))
                    {
                        // Each script object gets this form as its constructor argument, and the
                        // Add comes before LaunchMiniWeb in every branch, so the object is in
                        // place before the page is launched.
                        GlobalObject.GetObject("app").Add(@"wei_custom", new WCClient.Code.JSObjects.JsCompanyObject(this));
                        LaunchMiniWeb("seting/company_manage.aspx");//公司设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_personal")
                {
                    // The personal branch has no permission check, so any operator reaches this
                    // page.
                    GlobalObject.GetObject("app").Add(@"personal", new WCClient.Code.JSObjects.JsPersonalObject(this));
                    LaunchMiniWeb("seting/personal_setting.aspx");//个人设置
                }
                else if (module == "module_group")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.组织架构设置))
                    {
                        // Only the key given to Add differs between branches; the key has to match
                        // the name the launched page uses, so renaming one side alone breaks that
                        // pairing.
                        GlobalObject.GetObject("app").Add(@"operator_global", new WCClient.Code.JSObjects.JsOperatorGroupObject(this));
                        LaunchMiniWeb("seting/ope_group.aspx");//组织架构
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_role")
                {
                    // The staff branch registers its object under "operator_role" although the
                    // page path names user settings; the key and the path are independent strings.
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.员工设置))
                    {
                        GlobalObject.GetObject("app").Add(@"operator_role", new WCClient.Code.JSObjects.JsOperatorRoleObject(this));
                        LaunchMiniWeb("seting/user_setting.aspx");//员工设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_security")
                {
                    // Same check-register-launch shape as above, gated by its own permission
                    // value.
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.安全设置))
                    {
                        GlobalObject.GetObject("app").Add(@"security_setting", new WCClient.Code.JSObjects.JsSecuritySetting(this));
                        LaunchMiniWeb("seting/security_setting.aspx");//安全设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_weixin")
                {
                    // One permission gates the whole WeChat group: when it passes, all 14 objects
                    // below are registered, and when it fails none are.
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.微信设置))
                    {
                        // These 14 Adds run in order before the single launch; a failure part way
                        // through stops here, leaving "app" with only the objects added so far,
                        // and goes to the catch.
                        GlobalObject.GetObject("app").Add(@"web_plugin", new WCClient.Code.JSObjects.JsWebPluginObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_media", new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                        GlobalObject.GetObject("app").Add(@"wei_industry", new WCClient.Code.JSObjects.JsWeChatProgramObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_management", new WCClient.Code.JSObjects.JsWeChatManagementObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_mass", new WCClient.Code.JSObjects.JsWeChatMassObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_address_book", new WCClient.Code.JSObjects.JsWeChatAddressBookObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_transpond", new WCClient.Code.JSObjects.JsWeChatTranspondObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_assistant", new WCClient.Code.JSObjects.JsWeChatSettingObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_chat_record", new WCClient.Code.JSObjects.JsWeChatDataAnalysisObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_contact", new WCClient.Code.JSObjects.JsWeChatContactObject(this));
                        // "message" here holds the SMS object; the message-push branch uses the
                        // same key for a different type, and the Clear at the top keeps them
                        // apart.
                        GlobalObject.GetObject("app").Add(@"message", new WCClient.Code.JSObjects.JsSMSObject(this));
                        GlobalObject.GetObject("app").Add(@"zndiy_config", new WCClient.Code.JSObjects.JsDouyinObject(this));
                        // The same object type is also registered under "wx_tool" by the
                        // "module_wx_tool" branch, which launches a different page.
                        GlobalObject.GetObject("app").Add(@"wx_tool", new WCClient.Code.JSObjects.JsWeChatToolObject(this));
                        GlobalObject.GetObject("app").Add(@"wx_qiye", new WCClient.Code.JSObjects.JsWeChatQiyeObject(this));
                        // The WeChat group launches a page under the wx_assistant folder rather
                        // than the seting folder used by most branches.
                        LaunchMiniWeb("wx_assistant/wx_assistant_settings.aspx");//微信接待规则
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_quick_reply")
                {
                    // Quick reply, auto reply, keyword reply and the standalone WeChat tool
                    // branches register and launch with no permission check.
                    GlobalObject.GetObject("app").Add(@"quick_r", new WCClient.Code.JSObjects.JsFastReplyObject(this));
                    LaunchMiniWeb("seting/reply_manage.aspx");//快捷回复
                }
                else if (module == "module_auto_reply")
                {
                    GlobalObject.GetObject("app").Add(@"auto_reply_rule", new WCClient.Code.JSObjects.JsAutoReplyObject(this));
                    LaunchMiniWeb("seting/day_question.aspx");//自动回复
                }
                else if (module == "module_autoreply_keyword")
                {
                    GlobalObject.GetObject("app").Add(@"wx_autoreply_keyword", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                    // parms is appended as a raw query string with no encoding: null or "" gives
                    // "wx_assistant/wx_autoreply_keyword.aspx", while "id=5" gives
                    // "wx_assistant/wx_autoreply_keyword.aspx?id=5". The caller must pass text
                    // already in query form.
                    LaunchMiniWeb("wx_assistant/wx_autoreply_keyword.aspx" + (string.IsNullOrEmpty(parms) ? "" : "?" + parms));//朋友圈回复关键词设置
                }
                else if (module == "module_allot")
                {
                    // From here on each branch again follows the check-register-launch-or-deny
                    // shape; only the permission value, key, object type and page differ.
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.分配设置))
                    {
                        GlobalObject.GetObject("app").Add(@"allot", new WCClient.Code.JSObjects.JsAllotObject(this));
                        LaunchMiniWeb("seting/Allot.aspx");//分配设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_invite")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.邀请设置))
                    {
                        GlobalObject.GetObject("app").Add(@"invite", new WCClient.Code.JSObjects.JsInviteObject(this));
                        LaunchMiniWeb("seting/invite_setting.aspx");//邀请设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_label")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.标签设置))
                    {
                        GlobalObject.GetObject("app").Add(@"operator_tag", new WCClient.Code.JSObjects.JsLabelObject(this));
                        LaunchMiniWeb("seting/label_setting.aspx");//标签设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_customer")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.客户设置))
                    {
                        GlobalObject.GetObject("app").Add(@"wei_customer", new WCClient.Code.JSObjects.JsCustomerObject(this));
                        LaunchMiniWeb("seting/wcustomer_setting.aspx");//客户设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_robot")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.机器人设置))
                    {
                        GlobalObject.GetObject("app").Add(@"robot", new WCClient.Code.JSObjects.JsRobotObject(this));
                        LaunchMiniWeb("seting/robot_setting.aspx");//机器人设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_kb")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.知识库设置))
                    {
                        GlobalObject.GetObject("app").Add(@"kb", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                        LaunchMiniWeb("seting/knowledgebase.aspx");//知识库设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_workorder")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.工单设置))
                    {
                        // The work-order key "work_sheet" is unrelated to the page file name, so
                        // both have to be looked up when tracing this page.
                        GlobalObject.GetObject("app").Add(@"work_sheet", new WCClient.Code.JSObjects.JsWorkOrderSettingObject(this));
                        LaunchMiniWeb("seting/woorderset_scaffold.aspx");//工单设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_safe")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.企业微信自动通过设置))
                    {
                        // The branch named "module_safe" registers "anti_r" and opens the
                        // auto-pass page; module name, key and page name are three separate
                        // strings.
                        GlobalObject.GetObject("app").Add(@"anti_r", new WCClient.Code.JSObjects.JsAntiSetting(this));
                        LaunchMiniWeb("seting/set_isAutoPass.aspx");//企业微信自动通过设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_chat_rule")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.规则设置))
                    {
                        GlobalObject.GetObject("app").Add(@"chat_tip", new WCClient.Code.JSObjects.JsChatRuleObject(this));
                        LaunchMiniWeb("seting/visit_rrule.aspx");//提醒规则
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_message")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.消息推送))
                    {
                        // Same "message" key as the WeChat branch, bound here to the message-push
                        // object.
                        GlobalObject.GetObject("app").Add(@"message", new WCClient.Code.JSObjects.JsMessageObject(this));
                        LaunchMiniWeb("seting/message_setting.aspx");//消息推送
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_evaluate")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.评价设置))
                    {
                        GlobalObject.GetObject("app").Add(@"evaluate_setting", new WCClient.Code.JSObjects.JsEvaluateSettingObject(this));
                        LaunchMiniWeb("seting/evaluate_setting.aspx");//评价设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_form")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.表单设置))
                    {
                        GlobalObject.GetObject("app").Add(@"operator_form", new WCClient.Code.JSObjects.JsSurveyFormObject(this));
                        LaunchMiniWeb("seting/select_form.aspx");//表单设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_work_time")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.工作时间设置))
                    {
                        // Unlike the other keys this one is a normal string literal, not a
                        // verbatim one; with no escapes in it the resulting key text is the same.
                        GlobalObject.GetObject("app").Add("operator_customer", new WCClient.Code.JSObjects.JsWorkTimeObject(this));
                        LaunchMiniWeb("seting/work_time.aspx");//工作时间设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_appraise")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.客户评价规则))
                    {
                        // The appraise branch uses the key "operator_order" and the page
                        // rule_setting.aspx, again not derived from the module name.
                        GlobalObject.GetObject("app").Add(@"operator_order", new WCClient.Code.JSObjects.JsAppraiseObject(this));
                        LaunchMiniWeb("seting/rule_setting.aspx");//评价规则
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_chat_dis")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.聊天分配设置))
                    {
                        GlobalObject.GetObject("app").Add(@"chat_dis", new WCClient.Code.JSObjects.JsChatDisObject(this));
                        LaunchMiniWeb("seting/chat_dis.aspx");//聊天分配设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_sensitive")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.敏感词设置))
                    {
                        GlobalObject.GetObject("app").Add(@"sensitive", new WCClient.Code.JSObjects.JsSensitiveObject(this));
                        LaunchMiniWeb("seting/sensitive_setting.aspx");//敏感词设置
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_surpassion")
                {
                    if (Config.Permission.CheckPermission(EnumOperatorPermission.自定义菜单设置))
                    {
                        // The module name "module_surpassion" opens the custom-menu page with key
                        // "self_menu_mange"; callers must pass this exact spelling.
                        GlobalObject.GetObject("app").Add(@"self_menu_mange", new WCClient.Code.JSObjects.JsSelfMenuObject(this));
                        LaunchMiniWeb("seting/self_menu_mange.aspx");//超级助手
                    }
                    else
                        LoadPage(Config.NoPermissionPage);
                }
                else if (module == "module_wx_tool")
                {
                    // No permission check here, unlike the WeChat group, which registers the same
                    // object type under the same key.
                    GlobalObject.GetObject("app").Add(@"wx_tool", new WCClient.Code.JSObjects.JsWeChatToolObject(this));
                    LaunchMiniWeb("seting/wx_tool.aspx");
                }

            }
            catch (Exception ex)
            {
                // The full exception text, with type and stack trace, goes to ShowMsg after the
                // fixed prefix; the exception is not rethrown, and whatever was registered before
                // the failure stays on "app".
                ShowMsg($"{"无法加载设置模块"}:{ex.ToString()}");
            }

        }
    }
}
