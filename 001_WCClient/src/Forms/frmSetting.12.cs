/*
 * Loads a settings page into a WinFormium window and gives the page's script one host object,
 * chosen by the module key, under the name WebSiteObject in the "external" namespace. LoadModule
 * first makes the web view transparent and loads one shared HTML file. It then picks one of three
 * switch tables by comparing the jscrypto rsa result for License.Plate against two literals, and
 * the third table is the fallback. In the first table nearly every module needs an operator
 * permission from Code.Config.Permission, the second table checks no permissions, and the third
 * checks only two modules. Any exception is shown in a message box and is not rethrown.
 */
using System;
using Net.HtmlUI;

namespace WCClient.Forms
{
    /// <summary>
    /// A WinFormium window whose page content is set by LoadModule; each script object registered
    /// here receives this form through its constructor.
    /// </summary>
    public class frmSetting : WinFormium
    {
        /// <summary>
        /// In one call, registers one host object for the module key, two for wx_conmgr in the
        /// first table, or none. Nothing is registered when the key matches no case in the chosen
        /// table, when a permission or database-type check fails, or when module is null, because a
        /// null string matches no case label. An unmatched key is not reported, and the loaded page
        /// stays up with nothing bound.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            // The page load, the license comparison and every registration share this one try
            // block, so a throw at any step skips the rest of the method and goes to the message
            // box at the end.
            try
            {
                // Transparency is switched on before the page loads, and the page itself does not
                // depend on module.
                WebView.EnableTransparent();
                // Every module loads this same fixed relative path, so only the object registered
                // below decides what the page's script can reach.
                this.LoadHTMLFile("htmls/setting/main.html");
                // A new jscrypto instance applies rsa to License.Plate, and the string result is
                // compared with == (ordinal, case-sensitive) against a literal; a match selects
                // this first table. On a mismatch the else-if makes the same call again for the
                // second literal, so the value can be computed twice per load.
                if (new com.brivolor.script.jscrypto().rsa(WCClient.Code.License.Plate) == "Bpanel_gqg")
                {
                    // Example: for "site_timer" with k28 present, JsInviteObject is registered;
                    // with k28 absent, an alert is shown and nothing is registered. A key missing
                    // from this table, such as "bpanel_label", registers nothing even though the
                    // fallback table lists it.
                    switch (module)
                    {
                        // site_robot and site_antimsg are the only cases in this table that
                        // register without a permission check.
                        case "site_robot":
                            //机器人，不分权限
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsRobotObject(this));
                            break;
                        // Like site_robot, this registers directly, so any operator who reaches
                        // this table gets JsAntimsgObject.
                        case "site_antimsg":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAntimsgObject(this));
                            break;
                        // site_notics, site_roleset, site_autogroup, site_isautologin,
                        // site_interval and site_presetmsg register nothing when the permission is
                        // missing, and they show no alert, so the page simply has no
                        // WebSiteObject.
                        case "site_notics":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k11))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsNoticsObject(this));                        
                            break;
                        // In this table site_roleset binds JsAutoReplyObject under k40, while the
                        // same key in the fallback table binds JsOperatorRoleObject with no check,
                        // so the object a key gets depends on which table was chosen.
                        case "site_roleset":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k40))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoReplyObject(this));
                            break;
                        // site_autogroup binds JsSelfMenuObject here under k11, but the fallback
                        // table binds JsScanObject for the same key.
                        case "site_autogroup":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k11))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSelfMenuObject(this));
                            break;
                        // JsSecuritySetting is gated by k42 here, while the fallback table gates
                        // the same class by k11 under sysSetting and system_safety.
                        case "site_isautologin":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k42))
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsSecuritySetting(this));
                            break;
                        // site_interval binds JsAntiSetting under k36; the fallback exposes the
                        // same class as bpanel_antisetting with no check.
                        case "site_interval":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k36))
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsAntiSetting(this));                            
                            break;
                        case "site_presetmsg":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k30))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                            break;
                        // From site_posttasks onward, each checked case calls ShowAlert with a
                        // null first argument and a fixed permission message when the permission
                        // is missing. wx_conmgr is the one exception and stays silent.
                        case "site_posttasks":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k35))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsFastReplyObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // The same key binds JsSendMsgObject in the fallback table, and there
                        // JsInviteObject is reached through site_invite instead.
                        case "site_timer":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k28))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsInviteObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // The braces here have no effect on behaviour; this case works like its
                        // unbraced neighbours.
                        case "site_wechatgroupdistr":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k25))
                            {
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatDisObject(this));
                            }
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_mgr, wx_showpass, wx_go, wx_account and wx_rooms are gated here by
                        // k9, k44, k55, k50 and k20, while the fallback table binds the same
                        // classes for these keys, or for bpanel_customer, with no check.
                        case "wx_mgr":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k9))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWeChatManagementObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        case "wx_showpass":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k44))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsPersonalObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;                   
                        // wx_go binds JsKnowledgeObject, the class that content_mgr and
                        // site_knowledgebase bind in the other tables.
                        case "wx_go":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k55))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // JsCustomerObject needs k50 here, while bpanel_customer in the fallback
                        // exposes it without a check.
                        case "wx_account":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k50))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsCustomerObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // Both k45 and VisitFun.sysDbType equal to 1 are needed, and either
                        // failure shows the same permission alert. Example: with k45 present and
                        // sysDbType 2, the alert is shown and nothing is registered.
                        case "wx_statistics":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k45) && WCClient.Code.VisitFun.sysDbType == 1)
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatDataAnalysisObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_rooms binds JsChatRoomObject under k20; the other two tables bind it
                        // for the same key with no check.
                        case "wx_rooms":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k20))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatRoomObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_reportfm binds JsSurveyFormObject under k51, the same class the
                        // fallback binds for this key with no check.
                        case "wx_reportfm":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k51))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSurveyFormObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // Both k31 and k32 must be present; if either is missing, nothing is
                        // registered and no alert is shown.
                        case "wx_conmgr":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k31) && Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k32))
                            {
                                // The operator-group object is the module's WebSiteObject, as
                                // under site_conmgr; the company object goes beside it under its
                                // own name, so neither registration replaces the other.
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsOperatorGroupObject(this));
                                // This runs after the WebSiteObject registration, so if this
                                // constructor throws, WebSiteObject is already bound when the
                                // catch block runs.
                                RegisterJSObject("external", "JsCompanyObject", new WCClient.Code.JSObjects.JsCompanyObject(this));                            
                            }
                            break;
                        // wx_piccom binds JsSensitiveObject under k37; the fallback binds the same
                        // class as site_hideSensi with no check.
                        case "wx_piccom":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k37))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSensitiveObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // JsWeChatMediaObject is also reached through wx_picmedia in the second
                        // table, and through bpanel_setkeyword and wx_tomedia in the fallback
                        // table.
                        case "wx_tomedia":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k43))
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_allot binds JsAllotObject under k24; the second table uses the same
                        // key and the fallback uses site_allocation, both unchecked.
                        case "wx_allot":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k24))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAllotObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // Case labels match exactly, so this mixed-case key matches only
                        // "site_workOrd" and not "site_workord".
                        case "site_workOrd":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k29))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWorkOrderSettingObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_justify binds JsEvaluateSettingObject under k27; no other table
                        // exposes this class.
                        case "wx_justify":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k27))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsEvaluateSettingObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_newmsgreply, aboutcustomer and aboutconversiontarget all test k23, so
                        // that one permission opens all three.
                        case "wx_newmsgreply":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k23))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsMessageObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }

                            break;

                        //  以下是意向客户功能添加
                        case "aboutcustomer":
                            // Uses LabelObject, a different class from the JsLabelObject that
                            // bpanel_label binds in the fallback table.
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k23))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.LabelObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }

                            break;
                        case "aboutconversiontarget":
                            // TargetObject is only reachable through this key in this table.
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k23))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.TargetObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }

                            break;
                        // The k16 check is the only difference from the fallback table, which
                        // binds JsSMSObject for smsnotification unconditionally.
                        case "smsnotification":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k16))
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSMSObject(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                    }
                }
                else if (new com.brivolor.script.jscrypto().rsa(WCClient.Code.License.Plate) == "Bpanel_nov")
                {
                    // In this table no case checks a permission; each listed key binds its object
                    // directly, and any unlisted key binds nothing. Example: "site_timer" falls
                    // through this switch with nothing registered.
                    switch (module)
                    {
                        // wx_scantext binds JsScanObject, the class the fallback table binds for
                        // site_autogroup.
                        case "wx_scantext":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsScanObject(this));
                            break;
                        case "wx_splitscreen":
                            // JsImageLayoutObject is also the fallback's site_imglayout object.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsImageLayoutObject(this));
                            break;
                        // JsAutoMsg, JsWatermarkObject, JsImgWaterObject and JsRedPacketsObject
                        // appear only in this table.
                        case "wxgc_automsg":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoMsg(this));
                            break;
                        case "wxgc_watermark":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWatermarkObject(this));
                            break;
                        case "imgwater":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsImgWaterObject(this));
                            break;
                        case "redpackets":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsRedPacketsObject(this));
                            break;
                        // site_conmgr binds only JsOperatorGroupObject, without the
                        // JsCompanyObject that wx_conmgr adds in the first table.
                        case "site_conmgr":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsOperatorGroupObject(this));
                            break;
                        case "site_submenu":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSelfMenuObject(this));
                            break;
                        // content_mgr binds JsKnowledgeObject, the same class as wx_go in the
                        // other tables.
                        case "content_mgr":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                            break;
                        case "wx_mgr":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWeChatManagementObject(this));
                            break;
                        case "wx_rooms":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatRoomObject(this));
                            break;
                        // wx_keywordreply binds JsAutoKeywordObject, which the first table gates
                        // by k30 under site_presetmsg.
                        case "wx_keywordreply":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                            break;
                        case "wx_allot":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAllotObject(this));
                            break;
                        // Only sysDbType equal to 1 is checked; when it is not, nothing is
                        // registered and, unlike in the first table, no alert is shown.
                        case "wx_statistics":
                            if (WCClient.Code.VisitFun.sysDbType == 1)
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatDataAnalysisObject(this));
                            break;
                        // JsChatRuleObject and JsMessageQueryObject are reachable only from this
                        // table.
                        case "wxgc_chatrule":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatRuleObject(this));
                            break;
                        case "wx_picmedia":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                            break;
                        // The last case; a key after it in the list would need its own break like
                        // the others.
                        case "wx_chathistoryview":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsMessageQueryObject(this));
                            break;

                    }
                }
                else
                {
                    // Permissions are checked here only for sysSetting and system_safety, which
                    // registers the same JsSecuritySetting as sysSetting under the same k11 rule.
                    // Every other module in this branch is exposed to any operator.
                    switch (module)
                    {
                        case "system_safety":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k11))
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsSecuritySetting(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // JsLabelObject here is a different class from LabelObject, which
                        // aboutcustomer binds in the first table.
                        case "bpanel_label":
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsLabelObject(this));
                            break;
                        // The first table requires k50 for this class under wx_account; here it is
                        // bound unconditionally.
                        case "bpanel_customer":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsCustomerObject(this));
                                break;
                        case "site_submenu":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSelfMenuObject(this));
                            break;
                        //机器人
                        case "bpanel_robot":
                            // bpanel_robot binds the same JsRobotObject that site_robot binds in
                            // the first table.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsRobotObject(this));
                            break;
                        case "site_isredirect":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsRedirectObject(this));
                            break;
                        case "bpanel_autoreply":
                            // JsAutoReplyObject is reached here by bpanel_autoreply and
                            // wx_autochat, both unchecked.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoReplyObject(this));
                            break;
                        case "bpanel_antisetting":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsAntiSetting(this));
                            break;
                        case "bpanel_wxsetting":
                            // xt_set binds the same JsWeChatSettingObject further down.
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatSettingObject(this));
                            break;
                        case "bpanel_qiye":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatQiyeObject(this));
                            break;
                        case "bpanel_groupsend":
                            // bpanel_groupsend and wx_groupmessage both bind JsWeChatMassObject.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWeChatMassObject(this));
                            break;
                        case "bpanel_transpond":
                            // bpanel_transpond and wx_groupforward both bind
                            // JsWeChatTranspondObject.
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatTranspondObject(this));
                            break;
                        case "bpanel_notice":
                            // bpanel_notice and site_notics both bind JsNoticsObject here, while
                            // the first table gates site_notics by k11.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsNoticsObject(this));
                            break;
                        case "site_roleset":
                            // In this table site_roleset gets JsOperatorRoleObject, not the
                            // JsAutoReplyObject the first table binds for the same key.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsOperatorRoleObject(this));
                            break;
                        case "site_autokeyword":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                            break;
                        case "bpanel_setkeyword":                           
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                            break;
                        //yt设置模块
                        case "site_knowledgebase":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                            break;
                        case "site_fastreply":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsFastReplyObject(this));
                            break;
                        // Same key as the first table's site_autogroup but a different class,
                        // JsScanObject instead of JsSelfMenuObject, and no k11 check.
                        case "site_autogroup":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsScanObject(this));
                            break;
                        case "site_imglayout":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsImageLayoutObject(this));
                            break;
                        //抖音模块
                        case "bpanel_douyin":
                            // JsDouyinObject, JsKuaiShouObject and JsTaoBaoObject appear only in
                            // this table.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsDouyinObject(this));
                            break;
                        case "bpanel_kuaishou":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKuaiShouObject(this));
                            break;
                        case "site_customer":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsTaoBaoObject(this));
                            break;
                        case "site_syncbrowsestayaccount":
                            // JsTimeSettingObject is reached only through this key.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsTimeSettingObject(this));
                            break;
                        case "site_allocation":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAllotObject(this));
                            break;
                        case "site_allocstrategy":
                            // JsDynAllocObject is unique to this key, while site_allocation above
                            // binds the shared JsAllotObject.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsDynAllocObject(this));
                            break;
                        case "site_hideSensi":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSensitiveObject(this));
                            break;
                        case "bpanel_sys":
                            // bpanel_sys binds JsWeChatProgramObject; no other key binds this
                            // class.
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatProgramObject(this));
                            break;
                        //本地模块
                        case "site_local":
                            // JsLocalObject, JsPersonObject, JsKpiObject and JsNodeObject each
                            // appear only once, under the key on their line.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsLocalObject(this));
                            break;
                        //顾客管理模块
                        case "site_personetwork":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsPersonObject(this));
                            break;
                        //考核管理模块
                        case "site_kpiclass":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKpiObject(this));
                            break;
                        //工作流程模块
                        case "site_workflow":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsNodeObject(this));
                            break;
                        case "sysSetting":
                            if (Code.Config.Permission.Exists(WCClient.Code.EnumOperatorPermission.k11))
                                RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsSecuritySetting(this));
                            else
                            {
                                this.ShowAlert(null, "你无此操作权限");
                            }
                            break;
                        // wx_mgr, wx_showpass and wx_rooms bind the same classes the first table
                        // gates by k9, k44 and k20, but here with no check.
                        case "wx_mgr":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWeChatManagementObject(this));
                            break;
                        case "wx_showpass":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsPersonalObject(this));
                            break;
                        case "wx_rooms":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatRoomObject(this));
                            break;
                        case "wx_message":
                            // JsSevMsgLogObject and JsChatHistoryObject are reachable only through
                            // wx_message and wx_chathistory in this table.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSevMsgLogObject(this));
                            break;
                        case "wx_chathistory":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsChatHistoryObject(this));
                            break;
                        // wx_go and site_knowledgebase both bind JsKnowledgeObject.
                        case "wx_go":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsKnowledgeObject(this));
                            break;
                        case "wx_autochat":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoReplyObject(this));
                            break;
                        // wx_keywordreply and site_autokeyword both bind JsAutoKeywordObject.
                        case "wx_keywordreply":                           
                                RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsAutoKeywordObject(this));
                            break;
                        case "wx_tomedia":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatMediaObject(this));
                            break;
                        case "wx_groupmessage":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWeChatMassObject(this));
                            break;
                        case "wx_groupforward":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatTranspondObject(this));
                            break;
                        case "xt_set":
                            RegisterJSObject("external", "WebSiteObject", (object)new WCClient.Code.JSObjects.JsWeChatSettingObject(this));
                            break;
                        //消息通知
                        case "smsnotification":
                            // Unlike the first table's smsnotification, this case has no k16
                            // check.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSMSObject(this));
                            break;
                        case "site_wenshu":
                            // JsWenShuObject is reached only through site_wenshu.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsWenShuObject(this));
                            break;
                        case "wx_reportfm":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSurveyFormObject(this));
                            break;                      
                        case "site_notics":
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsNoticsObject(this));
                            break;
                        case "site_invite":
                            // site_invite binds JsInviteObject, the class the first table binds
                            // for site_timer under k28.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsInviteObject(this));
                            break;
                        case "site_timer":
                            // site_timer binds JsSendMsgObject here, so the same key yields
                            // different objects in the first and fallback tables.
                            RegisterJSObject("external", "WebSiteObject", new WCClient.Code.JSObjects.JsSendMsgObject(this));
                            break;
                    }
                }


            }
            catch (Exception ex)
            {
                // The box shows "LoadModule Error:" followed by ex.ToString(), which includes the
                // exception type, message and stack trace. The exception is not rethrown, so the
                // caller cannot tell that the load failed, and any object already registered
                // before the throw stays registered.
                System.Windows.Forms.MessageBox.Show("LoadModule Error:" + ex.ToString());
            }

        }
    }
}
