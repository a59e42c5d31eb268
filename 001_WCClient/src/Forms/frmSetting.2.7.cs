/*
 * Switches the settings window between its HTML-based modules. A caller passes a module name to
 * LoadModule, which first runs a close script on the current page. For a recognised name it then
 * checks the operator's permission list in Config, registers one or more script-callable bridge
 * objects built around this form, and loads that module's HTML page. A refused permission sends a
 * message instead of loading anything, and an unrecognised name matches no branch and does nothing
 * further. Any exception raised along the way is caught and shown in a message box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {

        #region 模块切换

        /// <summary>
        /// Chooses the page by exact string comparison, except for weixin, which is matched by
        /// prefix; parms is read only by the keyword branch. Twenty-seven module names have
        /// branches. Five of them (personal, reply, quickinfo, keyword and qiye) open without a
        /// permission check, and each other branch requires its own EnumOperatorPermission value in
        /// Config.Permission. Every branch returns once it has either loaded its page or refused,
        /// so at most one page is loaded per call.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            // The whole dispatch sits in one try block, so an exception from the close-script
            // call, a bridge constructor or a page load is reported by the catch below rather than
            // reaching the caller. A null module also ends up there: the equality tests above are
            // false for null, and module.StartsWith then throws.
            try
            {
                // Runs before the module is identified or its permission checked, so the current
                // page receives this call even when the request is later refused or the name is
                // unknown.
                InvokeScript("window.external.Close()");
                if (module == "personal")
                {
                    AddExternalObject("JsPersonalObject", new WCClient.Code.JSObjects.JsPersonalObject(this));
                    LoadResource("personal/setting.htm");
                    return;
                }

                if (module == "knowledge")
                {
                    // This denial path is repeated in most branches. The permission test comes
                    // before AddExternalObject, so a refused operator gets neither the bridge
                    // object nor the page, only a SendPageMessage call with
                    // Localization.NoPermission.
                    if (!Config.Permission.Contains(EnumOperatorPermission.k22))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsKnowledgeObject", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                    LoadResource("knowledge/main.htm");
                    return;
                }

                if (module == "company")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k10))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsCompanyObject", new WCClient.Code.JSObjects.JsCompanyObject(this));
                   
                    LoadResource("company/setting.htm");
                    return;
                }
                // Prefix match: any name beginning with weixin, whether weixin itself or a longer
                // name, must pass the k14 check first.
                if (module.StartsWith("weixin"))
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k14))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    // Only the exact name weixin registers bridges and loads a page. A longer
                    // weixin-prefixed name passes the check and then returns at the end of this
                    // branch without loading anything.
                    if (module == "weixin")
                    {
                        // This page gets fourteen bridge objects at once, each under its own
                        // script name and each constructed around this form.
                        AddExternalObject("JsWebPluginObject", new WCClient.Code.JSObjects.JsWebPluginObject(this));
                        AddExternalObject("JsWeChatMediaObject", new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                        AddExternalObject("JsWeChatProgramObject", new WCClient.Code.JSObjects.JsWeChatProgramObject(this));
                        AddExternalObject("JsWeChatManagementObject", new WCClient.Code.JSObjects.JsWeChatManagementObject(this));
                        AddExternalObject("JsWeChatMassObject", new WCClient.Code.JSObjects.JsWeChatMassObject(this));
                        AddExternalObject("JsWeChatAddressBookObject", new WCClient.Code.JSObjects.JsWeChatAddressBookObject(this));
                        AddExternalObject("JsWeChatTranspondObject", new WCClient.Code.JSObjects.JsWeChatTranspondObject(this));
                        AddExternalObject("JsWeChatSettingObject", new WCClient.Code.JSObjects.JsWeChatSettingObject(this));
                        AddExternalObject("JsWeChatDataAnalysisObject", new WCClient.Code.JSObjects.JsWeChatDataAnalysisObject(this));
                        AddExternalObject("JsScriptObject", new ScriptTargetObject(this));
                        // The script name JsMessageObject is bound here to a JsSMSObject, while
                        // the tempcode branch binds the same name to a JsMessageObject. Which
                        // object a page reaches under that name therefore depends on which module
                        // loaded it.
                        AddExternalObject("JsMessageObject", new WCClient.Code.JSObjects.JsSMSObject(this));
                        AddExternalObject("JsDouyinObject", new WCClient.Code.JSObjects.JsDouyinObject(this));
                        // JsWeChatCPObject is a FormJsBridge rather than a type from the JSObjects
                        // namespace; the qiye branch registers the same name with the same type.
                        AddExternalObject("JsWeChatCPObject", new FormJsBridge(this));
                        AddExternalObject("JsWeChatQiyeObject", new WCClient.Code.JSObjects.JsWeChatQiyeObject(this));

                        LoadResource("weixin/setting.htm");
                    }
                    return;
                }

                if (module == "id")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k12))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsOperatorRoleObject", new WCClient.Code.JSObjects.JsOperatorRoleObject(this));
                    LoadResource("id/setting.htm");
                    return;
                }

                if (module == "antispam")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k33))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsAntiSetting", new WCClient.Code.JSObjects.JsAntiSetting(this));
                    LoadResource("antispam/setting.htm");
                    return;
                }
                // The name user opens a page from the createsetting folder, as tempcode and
                // shortargot also do, rather than from a folder named after the module.
                if (module == "user")
                {                  
                    if (!Config.Permission.Contains(EnumOperatorPermission.k17))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsAllotObject", new WCClient.Code.JSObjects.JsAllotObject(this));
                    LoadResource("createsetting/allotsetting.htm");
                    return;
                }
                if (module == "tempcode")
                {                    
                    if (!Config.Permission.Contains(EnumOperatorPermission.k38))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsMessageObject", new WCClient.Code.JSObjects.JsMessageObject(this));
                    LoadResource("createsetting/tempcodesetting.htm");
                    return;
                }
                if (module == "shortargot")
                {                    
                    if (!Config.Permission.Contains(EnumOperatorPermission.k51))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsSensitiveObject", new WCClient.Code.JSObjects.JsSensitiveObject(this));
                    LoadResource("createsetting/shortargotsetting.htm");
                    return;
                }

                if (module == "queryjob")
                {                  
                    if (!Config.Permission.Contains(EnumOperatorPermission.k41))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsWorkTimeObject", new WCClient.Code.JSObjects.JsWorkTimeObject(this));
                    LoadResource("queryjob/setting.htm");
                    return;
                }


                if (module == "quickmenu")
                {                  
                    if (!Config.Permission.Contains(EnumOperatorPermission.k53))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsSelfMenuObject", new WCClient.Code.JSObjects.JsSelfMenuObject(this));
                    LoadResource("quickmenu/setting.htm");
                    return;
                }

                // reply, quickinfo and keyword have no permission check, so any caller of
                // LoadModule reaches these pages.
                if (module == "reply")
                {                  
                    AddExternalObject("JsFastReplyObject", new WCClient.Code.JSObjects.JsFastReplyObject(this));
                    LoadResource("reply/rapidreply.htm");
                    return;
                }

                if (module == "quickinfo")
                {                  
                    AddExternalObject("JsAutoReplyObject", new WCClient.Code.JSObjects.JsAutoReplyObject(this));
                    LoadResource("setting/AutoReplySetting.htm");
                    return;
                }

                if (module == "keyword")
                {                    
                    AddExternalObject("JsAutoKeywordObject", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                    // parms is appended as a query string only when it is non-empty. For example,
                    // parms "abc" gives setting/AutoKeywordSetting.htm?parms=abc, while null or ""
                    // gives setting/AutoKeywordSetting.htm. The value is concatenated as it is,
                    // without any encoding.
                    LoadResource("setting/AutoKeywordSetting.htm" + (string.IsNullOrEmpty(parms) ? "" : "?parms=" + parms));
                    return;
                }


                if (module == "chatrule")
                {                   
                    if (!Config.Permission.Contains(EnumOperatorPermission.k37))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsChatRuleObject", new WCClient.Code.JSObjects.JsChatRuleObject(this));
                    LoadResource("setting/ChatRuleSetting.htm");
                    return;
                }

                if (module == "chatdistribute")
                {                   
                    if (!Config.Permission.Contains(EnumOperatorPermission.k52))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsChatDisObject", new WCClient.Code.JSObjects.JsChatDisObject(this));
                    LoadResource("setting/ChaPickSetting.htm");
                    return;
                }

                if (module == "evaluate")
                {              
                    if (!Config.Permission.Contains(EnumOperatorPermission.k39))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsEvaluateSettingObject", new WCClient.Code.JSObjects.JsEvaluateSettingObject(this));
                    LoadResource("evaluate/operator.htm");
                    return;
                }

                if (module == "invite")
                {                    
                    if (!Config.Permission.Contains(EnumOperatorPermission.k18))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsInviteObject", new WCClient.Code.JSObjects.JsInviteObject(this));
                    LoadResource("invite/setting.htm");
                    return;
                }


                if (module == "label")
                {                    
                    if (!Config.Permission.Contains(EnumOperatorPermission.k19))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsLabelObject", new WCClient.Code.JSObjects.JsLabelObject(this));
                    LoadResource("label/setting.htm");
                    return;
                }


                if (module == "surveyform")
                {                   
                    if (!Config.Permission.Contains(EnumOperatorPermission.k40))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsSurveyFormObject", new WCClient.Code.JSObjects.JsSurveyFormObject(this));
                    LoadResource("surveyform/setting.htm");
                    return;
                }

              

                if (module == "security")
                {                  
                    if (!Config.Permission.Contains(EnumOperatorPermission.k13))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsSecuritySetting", new WCClient.Code.JSObjects.JsSecuritySetting(this));
                    LoadResource("security/setting.htm");
                    return;
                }

                if (module == "operatorgroup")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k11))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsOperatorGroupObject", new WCClient.Code.JSObjects.JsOperatorGroupObject(this));
                    LoadResource("user/group.htm");
                    // operatorgroup loads from the user folder, while the module named user loads
                    // from createsetting, so page folders cannot be inferred from module names.
                    return;
                }

                
                if (module == "qiye")
                {
                    // qiye, like weixin, registers a FormJsBridge under JsWeChatCPObject, but it
                    // needs no permission and registers only this one bridge.
                    AddExternalObject("JsWeChatCPObject", new FormJsBridge(this));
                    LoadResource("qiye/webchatcp.htm");
                    return;
                }

                if (module == "workorder")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k30))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsWorkOrderSettingObject", new WCClient.Code.JSObjects.JsWorkOrderSettingObject(this));
                    LoadResource("workorder/setting.htm");
                    return;
                }

                if (module == "robot")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k21))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsRobotObject", new WCClient.Code.JSObjects.JsRobotObject(this));
                    LoadResource("robot/setting.htm");
                    return;
                }

                if (module == "survey")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k42))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsAppraiseObject", new WCClient.Code.JSObjects.JsAppraiseObject(this));
                    LoadResource("survey/appraise.htm");
                    return;
                }

                // This is the final branch: a name matching none of the tests leaves the method
                // after it with no page loaded and no message, and only the close script has run.
                if (module == "customer")
                {
                    if (!Config.Permission.Contains(EnumOperatorPermission.k20))
                    {
                        SendPageMessage(Localization.NoPermission);
                        return;
                    }
                    AddExternalObject("JsCustomerObject", new WCClient.Code.JSObjects.JsCustomerObject(this));
                    LoadResource("customer/setting.htm");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Shows the full exception text, stack trace included, through ex.ToString()
                // appended to a fixed prefix. The method then returns normally, so callers cannot
                // tell a failed switch from a successful one.
                MessageBox.Show("打开设置页面出现错误！Form:【" + ex.ToString());
            }
        }

        #endregion
    }
}
