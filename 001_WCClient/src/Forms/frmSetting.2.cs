/*
 * Routes a settings-module name to the page that the embedded browser of this settings form should
 * show. LoadModule first sends one DevTools Protocol command, then switches on the module name.
 * Most branches test one or two operator permissions through Config.Permission.GetWXManageState,
 * may register a .NET object the page can call, and then change the page. They do that either by
 * running JavaScript that assigns window.location.href to a local relative path, or by calling
 * LoadUrl with a remote address. Any exception inside is caught and written to the log, so the
 * caller gets neither a result nor an exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MODCloud.Code.Helpers;
using Net.HtmlUI;
using CommonHelper;
using WCClient.Code.WechatEntity;
using WCClient.Code;
using WCClient.Code.JSObjects;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// 按模块名加载对应的设置页面
        /// </summary>
        /// <param name="module">模块</param>
        /// <param name="parms">模块参数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadModule(string module, string parms = null)
        {
            // Everything, including the DevTools call, sits in one try block. If any step throws,
            // the rest is skipped and control goes to the catch at the end, so a failing command
            // at the top means no page is loaded for any module.
            try
            {
                // Runs the DevTools Protocol method Overlay.setPausedInDebuggerMessage with an
                // empty string argument through the cached protocol object. This happens on every
                // call, before the module name is even looked at.
                ExecuteDevToolsMethod(GetCachedDevToolsProtocol(), "Overlay.setPausedInDebuggerMessage", string.Empty);

                // Matching is on exact, case-sensitive strings and there is no default branch. A
                // null module, an unknown name or a name with different casing falls through the
                // switch and leaves the current page and bridges unchanged.
                switch (module)
                {

                    // Operators for whom k40 tests true go to the allotObject page with no bridge
                    // registered. Everyone else gets a JsPersonalObject bridge and the personal
                    // settings page, the same pair the Personal case opens unconditionally.
                    case "UserInfo_Setting" :  //帐号设置
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k40))
                        {
                            // The script assigns a relative path, so the browser resolves it
                            // against the address of the page currently loaded. The escaped double
                            // quotes make the C# string read window.location.href="..." in
                            // JavaScript.
                            ExecuteJavaScript("window.location.href=\"./JS/allotObject/allotObject.html\";");
                        }
                        else
                        {
                            // The bridge is registered under the fixed name jsSettingObject before
                            // window.location changes, so it is already registered when the new
                            // page starts. Most cases below reuse this same name with a different
                            // object type.
                            this.RegisterJsObject("jsSettingObject", new JsPersonalObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/persionalSetting/index.html\"");
                        }
                        break;
                    // Inquiry has no permission test. It registers a JsAppraiseObject and opens
                    // setEvaluate.html with params=0. QuickDispose reaches the same file with
                    // params=2 and the same bridge type, while Operator uses params=1 with a
                    // JsEvaluateSettingObject.
                    case "Inquiry":
                        this.RegisterJsObject("jsSettingObject", new JsAppraiseObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/evaluateSetting/setEvaluate.html?params=0\"");
                        break;

                    // WeChatSetting is unconditional and passes params=2 to appset.html along with
                    // a JsWeChatSettingObject bridge.
                    case "WeChatSetting":
                        this.RegisterJsObject("jsSettingObject", new JsWeChatSettingObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/WeChatSetting/appset.html?params=2\"");
                        break;



                    case "PrivateChat":// 私聊信息设置
                        // The bridge type is written fully qualified here and in SecuritySetting.
                        // It is the same namespace imported at the top, so either spelling
                        // resolves to the same type.
                        this.RegisterJsObject("jsSettingObject", new WCClient.Code.JSObjects.JsChatDisObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/chatDisplay/globalChatSet.html?flg=0\"");
                        break;



                    // From here down to ChatRule each case is unconditional: one bridge under
                    // jsSettingObject and one fixed local page. Editing one of these cases does
                    // not change any other module's behaviour.
                    case "SecuritySetting":
                        this.RegisterJsObject("jsSettingObject", new WCClient.Code.JSObjects.JsSecuritySetting(this));
                        ExecuteJavaScript("window.location.href=\"./JS/securitySetting/index.html\"");
                        break;


                    case "AutoKeyword":
                        this.RegisterJsObject("jsSettingObject", new JsAutoKeywordObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/autoKeyword/index.html\"");
                        break;


                    case "operateNext":
                        this.RegisterJsObject("jsSettingObject", new JsMessageObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/SMSSetting/send.html?flg=0\"");
                        break;


                    case "Customer":
                        this.RegisterJsObject("jsSettingObject", new JsCustomerObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/customerSetting/index.html\"");
                        break;

                    // Label opens the customerSetting tag page with flag=tag. CommonPhrase opens
                    // the same file with flag=common when its permission test passes, so only that
                    // query value tells the two entries apart.
                    case "Label":
                        this.RegisterJsObject("jsSettingObject", new JsLabelObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/customerSetting/tag_Setting.html?flag=tag\"");
                        break;

                    case "Company":
                        this.RegisterJsObject("jsSettingObject", new JsCompanyObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/companySetting/index.html\"");
                        break;

                    // fastReply.html is reached from several modules. FastReply and CommonPhrase's
                    // fallback use flg=2, QuickDispose's and FastMessage's fallbacks use flg=0,
                    // and FastMessage with k33 uses flg=3. Changing a flag here therefore affects
                    // only this module's entry.
                    case "FastReply":
                        this.RegisterJsObject("jsSettingObject", new JsFastReplyObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/fastReply/fastReply.html?flg=2\"");
                        break;

                    // The same bridge and page are also used by TemplateList and by
                    // CompanyKnowledgeBase when its k14 test is false.
                    case "Knowledge":
                        this.RegisterJsObject("jsSettingObject", new JsKnowledgeObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/knowledge/knowledge.html\"");
                        break;

                    case "SelfMenu":
                        this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/selfMenu/index.html\"");
                        break;

                    case "SurveyForm":
                        this.RegisterJsObject("jsSettingObject", new JsSurveyFormObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/surveyForm/SurveyForm.html?flag=f\"");
                        break;

                    case "AutoReply":
                        this.RegisterJsObject("jsSettingObject", new JsAutoReplyObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/autoReply/index.html\"");
                        break;


                    case "WorkOrderSetting":
                        // This is the only unconditional case whose bridge is registered under
                        // workOrderSetting instead of jsSettingObject. The name and the page it
                        // opens have to be changed together.
                        this.RegisterJsObject("workOrderSetting", new JsWorkOrderSettingObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/workOrderSetting/add.html?flg=0\"");
                        break;

                    case "OperatorGroup":
                        this.RegisterJsObject("jsSettingObject", new JsOperatorGroupObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/operatorGroup/manageOperatorGroup.html?page=1\"");
                        break;

                    case "OperatorRole":
                        this.RegisterJsObject("jsSettingObject", new JsOperatorRoleObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/operatorRole/manageOperatorRole.html?refe=set\"");
                        break;

                    case "Invite":
                        this.RegisterJsObject("jsSettingObject", new JsInviteObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/InviteSetting/invite.html?flg=4\"");
                        break;

                    case "ChatRule":
                        this.RegisterJsObject("jsSettingObject", new JsChatRuleObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/chatRule/rule.html?fromApp=app\"");
                        break;

                    case "Robot":
                        // With k52 the linkagedrobotno page opens without any bridge. Otherwise a
                        // JsRobotObject is registered and linkageCommonIssue opens instead. Both
                        // branches pass refer=set.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k52))
                        {//如果坐席没有权限的话，就跳到对应的网页，有权限就打开对应的页面
                            ExecuteJavaScript("window.location.href=\"./JS/robot/linkagedrobotno.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsRobotObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/robot/linkageCommonIssue.html?refer=set\"");
                        }
                        break;

                    case "Announcement":
                        // Both branches open setCompanyNotice.html. isbeingnoticestatus is 1 when
                        // the k42 test returns true and 0 when it returns false, and only the
                        // false branch registers a bridge (a JsWorkTimeObject).
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k42))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/companyNotice/setCompanyNotice.html?refer=set&isbeingnoticestatus=1\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWorkTimeObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/companyNotice/setCompanyNotice.html?refer=set&isbeingnoticestatus=0\"");
                        }
                        break;
                    case "TemplateList":
                        // After writing this log line, TemplateList does exactly what the
                        // Knowledge case does: same bridge type, same page.
                        WriteLog("模板列表");
                        this.RegisterJsObject("jsSettingObject", new JsKnowledgeObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/knowledge/knowledge.html\"");
                        break;
                    case "Certification": //认证 
                        // GetNetWorkErr is called once. A result of 0 loads the http address and
                        // any other value, for example 1 or -1, loads the https address. Both
                        // branches take uname from ClientService.LoginUsername, whereas
                        // WXProgrammeSetting reads Config.LoginUsername.
                        int netInt = GetNetWorkErr();
                        if (netInt == 0)
                        {
                            // LoadUrl points the browser straight at a remote page instead of
                            // running script inside the current one. No bridge is registered for
                            // it, and the user name is added by plain string concatenation.
                            LoadUrl("http://passport.shopcert.example/shopCertification/CertificationIndex?uname=" + WCClient.Code.ClientService.LoginUsername);
                        }
                        else
                        {
                            LoadUrl("https://passport.shopcert.example/shopCertification/CertificationIndex?uname=" + WCClient.Code.ClientService.LoginUsername);
                        }
                        
                        break;

                    case "StaffIntroduction":

                        // Only a null parms takes the else branch. An empty string takes this
                        // branch and produces an address ending in &parm= with nothing after it.
                        if ((parms != null))
                        {
                            // JavaScriptStringEncode escapes quotes, backslashes and control
                            // characters. A value such as a'b becomes a\'b, so it cannot close the
                            // single-quoted literal inside the script early.
                            this.ExecuteJavaScript($"window.location.href='./JS/Login/index.html?module=show_UserStaffInfo&parm={HttpUtility.JavaScriptStringEncode(parms)}'");
                        }
                        else
                        {
                            this.ExecuteJavaScript($"window.location.href='./JS/Login/index.html?module=show_UserStaffInfo'");
                        }
                        break;
                    // These three names are recognised but share one empty branch. Passing any of
                    // them leaves the page unchanged and registers nothing, which differs from an
                    // unknown name only in that the intent is explicit.
                    case "UserProp":
                    case "GlobalSetting":
                    case "Hold_DM":
                        break;
                    case "Operator"://客服账户
                        // The test passes when either k13 or k52 returns true. Because || stops at
                        // the first true, k52 is only queried when k13 is false. Without either, a
                        // JsEvaluateSettingObject and setEvaluate.html with params=1 are used.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k13) || Config.Permission.GetWXManageState(EnumOperatorPermission.k52))
                        {//如果坐席没有权限的话，就跳到对应的网页，有权限就打开对应的页面
                            ExecuteJavaScript("window.location.href=\"./JS/operator/index.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsEvaluateSettingObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/evaluateSetting/setEvaluate.html?params=1\"");
                        }
                        break;
                    case "TranSpond":
                        // There is no else branch, so when k53 tests false nothing is loaded. The
                        // same k53 test also decides the TaoBaoSetting branch.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k53))
                        {//如果坐席没有权限的话，就跳到对应的网页，有权限就打开对应的页面
                            ExecuteJavaScript("window.location.href=\"./JS/transfer/index.html\"");
                        }
                        break;
                    case "QuickDispose":
                        // Unlike most permission cases, both branches here register a bridge. k19
                        // or k21 gives a JsAppraiseObject with setEvaluate params=2; neither gives
                        // a JsFastReplyObject with fastReply flg=0.
                        if ((Config.Permission.GetWXManageState(EnumOperatorPermission.k19) 
                            || Config.Permission.GetWXManageState(EnumOperatorPermission.k21)))
                        {
                            this.RegisterJsObject("jsSettingObject", new JsAppraiseObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/evaluateSetting/setEvaluate.html?params=2\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsFastReplyObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/fastReply/fastReply.html?flg=0\"");
                        }
                        break;

                    case "CompanyKnowledgeBase":
                        // With k14 the knowledgecategory page opens without a bridge. Otherwise
                        // the module behaves exactly like the Knowledge case.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k14))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/knowledge/knowledgecategory.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsKnowledgeObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/knowledge/knowledge.html\"");
                        }
                        break;
                    case "AutoDispose":
                        // With k12 the module opens autoReply.html with refer=set, a different
                        // file from the AutoReply case's index.html. Otherwise it repeats the
                        // SelfMenu case's bridge and page.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k12))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/autoReply/autoReply.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/selfMenu/index.html\"");
                        }
                        break;

                    case "CommonPhrase":
                        // With k30 the tag page opens in flag=common mode without a bridge.
                        // Otherwise the module behaves exactly like the FastReply case, including
                        // flg=2.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k30))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/customerSetting/tag_Setting.html?flag=common\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsFastReplyObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/fastReply/fastReply.html?flg=2\"");
                        }
                        break;
                    case "Supervise":
                        // With k00 the bridge is named jsSnatchObject, one of only two names other
                        // than jsSettingObject in this switch. SnatchRule registers the same
                        // JsSnatchObject type but under jsSettingObject.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k00))
                        {
                            this.RegisterJsObject("jsSnatchObject", new JsSnatchObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/jiandu/Supervise.html\"");
                        }
                        else
                        {
                            //默认有权限
                            this.RegisterJsObject("jsSettingObject", new JsChatListObject(this));
                            // The parms value in this address is a fixed literal written into the
                            // string. It does not come from the method's parms argument, which
                            // only the StaffIntroduction case reads.
                            ExecuteJavaScript("window.location.href=\"./JS/chatList/chatList.html?module=3&parms=41b181965a2e0e4f0b1508c3fb84410c\"");
                        }
                        break;
                    case "FastMessage":
                        // With k33 the fast-reply page opens with flg=3 and no bridge. Otherwise a
                        // JsFastReplyObject is registered and flg=0 is passed.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k33))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/fastReply/fastReply.html?flg=3\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsFastReplyObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/fastReply/fastReply.html?flg=0\"");
                        }
                        break;

                    case "Personal"://个人设置
                        // Personal has no permission test and matches the fallback branch of
                        // UserInfo_Setting, so that fallback and this case must be changed
                        // together if they are to stay equal.
                        this.RegisterJsObject("jsSettingObject", new JsPersonalObject(this));
                        ExecuteJavaScript("window.location.href=\"./JS/persionalSetting/index.html\"");
                        break;

                    case "WeChatManagement":
                        // There is no else branch: when k56 tests false, WeChatManagement leaves
                        // the current page unchanged.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k56))
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatManagementObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatAccount/index.html\"");
                        }
                        break;

                    case "Timing":
                        // With k15 a JsAllotObject bridge is registered before opening
                        // allotObject.html, the same page UserInfo_Setting opens with k40 but
                        // without a bridge there. Otherwise a remote task page loads through
                        // LoadUrl.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k15))
                        {
                            this.RegisterJsObject("jsSettingObject", new JsAllotObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/allotObject/allotObject.html\"");
                        }
                        else
                        {
                            // Same scheme choice as Certification: a GetNetWorkErr result of 0
                            // picks http, anything else picks https. Here the call only happens
                            // when the k15 test is false.
                            if (GetNetWorkErr() == 0)
                            {
                                LoadUrl("http://worktask.shopcert.example/member/worktask_task_personal/taskIndex.html");
                            }
                            else
                            {
                                LoadUrl("https://worktask.shopcert.example/member/worktask_task_personal/taskIndex.html");
                            }
                        }
                        break;

                    case "WXMessageMass":
                        // Both branches open the same weChatDataTransfer page; the only difference
                        // is whether a JsWeChatMassObject is registered. WXTransmit, DouYIN,
                        // TaoBaoSetting, SnatchRule, BatchAddFriend, WeChatProgramm and
                        // MomentSynchronization follow the same pattern.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k18))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/weChatDataTransfer/index.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatMassObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatDataTransfer/index.html\"");
                        }
                        break;

                    case "WXTransmit"://微信消息转发
                        // Both branches open weChatForward/index.html. A JsWeChatTranspondObject
                        // is registered only when the k17 test returns false.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k17))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/weChatForward/index.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatTranspondObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatForward/index.html\"");
                        }
                        break;

                    case "WXProgrammeSetting":
                        // With k41 the equiSetting page opens with the login name in its query.
                        // Otherwise a JsWeChatDataAnalysisObject is registered and a page in a
                        // different folder, weChatDataAnalysis, opens.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k41))
                        {
                            // The name is escaped for a JavaScript string literal. A login name
                            // containing a double quote, for example a"b, is written as a\"b, so
                            // the double-quoted address literal still ends where intended.
                            ExecuteJavaScript("window.location.href=\"./JS/equiSetting/index.html?uname=" + HttpUtility.JavaScriptStringEncode(Config.LoginUsername) + "\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatDataAnalysisObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatDataAnalysis/index.html\"");
                        }
                        break;

                    case "WXAddressBook":
                        // k40 is tested here as well as in UserInfo_Setting and WXMedia. The true
                        // branch opens the weChatAddressBookControl folder, and the false branch
                        // registers a bridge and opens the weChatAddressBookSeeting folder.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k40))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/weChatAddressBookControl/index.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatAddressBookObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatAddressBookSeeting/index.html\"");
                        }
                        break;



                    case "WXMedia":
                        // Same k40 split as WXAddressBook. The true branch opens
                        // weChatMediaControl, and the false branch registers a JsWeChatMediaObject
                        // and opens weChatMediaSetting.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k40))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/weChatMediaControl/index.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatMediaObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatMediaSetting/index.html\"");
                        }
                        break;
                    case "DouYIN":
                        // Both branches open douYIN.html with refer=set. Only when the k37 test is
                        // false is a JsDouyinObject registered.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k37))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/douYIN/douYIN.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsDouyinObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/douYIN/douYIN.html?refer=set\"");
                        }
                        break;
                    case "Planet":
                        // Both branches open the planet page. modelper is 0 when k39 tests true
                        // and 1 otherwise, and only the latter registers a
                        // JsWechatFriendCircleObject.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k39))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/planet/index.html?modelper=0&refer=setting\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWechatFriendCircleObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/planet/index.html?modelper=1&refer=setting\"");
                        }
                        break;
                    case "Qiye":
                        // Both pages live in the securitySetting folder used by the
                        // SecuritySetting case. k22 selects qywxIndex.html; otherwise a
                        // JsWeChatQiyeObject is registered and qywxSetting.html opens.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k22))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/securitySetting/qywxIndex.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatQiyeObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/securitySetting/qywxSetting.html\"");
                        }

                        break;
                    case "TaoBaoSetting":
                        // Because TranSpond tests the same k53 value, one permission result
                        // decides both modules. Here both branches open the same page and differ
                        // only in the JsTmallObject bridge.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k53))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/TaoBaoSetting/taobaoIndex.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsTmallObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/TaoBaoSetting/taobaoIndex.html?refer=set\"");
                        }
                        break;
                    case "SnatchRule":
                        // k58 is also tested by MomentSynchronization. Both branches open
                        // snatch.html, and only the false branch registers a bridge.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k58))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/snatchSetting/snatch.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsSnatchObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/snatchSetting/snatch.html\"");
                        }
                        break;
					case "BatchAddFriend":
                        // Both branches open batchAdd.html with refer=set. A JsBatchObject is
                        // registered only when the k60 test is false.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k60))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/batchAdd/batchAdd.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsBatchObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/batchAdd/batchAdd.html?refer=set\"");
                        }
                        break;
                    case "XhsSetting":
                        // Both branches open xhsIndex.html. spState is 0 when k61 tests true and 1
                        // otherwise, and only the latter registers a JsXhsObject.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k61))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/XhsSetting/xhsIndex.html?refer=set&spState=0\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsXhsObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/XhsSetting/xhsIndex.html?refer=set&spState=1\"");
                        }
                        break;
                    case "WorkMomentSetting":
                        // k59 is also tested by MomentDataMassAssist. The true branch opens
                        // workMomentIndex.html, and the false branch registers a JsSelfMenuObject
                        // and opens workMomentSetting.html in the same folder.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k59))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentSetting/workMomentIndex.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentSetting/workMomentSetting.html\"");
                        }
                        break;

                    case "WeChatProgramm":
                        // Both branches open weChatProgram/index.html with refer=set. A
                        // JsWeChatProgramObject is registered only when the k63 test is false.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k63))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/weChatProgram/index.html?refer=set\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsWeChatProgramObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/weChatProgram/index.html?refer=set\"");
                        }
                        break;
						case "MomentSynchronization":
                        // Uses the same k58 test as SnatchRule. Both branches open
                        // workMomentManage.html, and the false branch registers a JsSelfMenuObject
                        // under jsSettingObject.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k58))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentManage/workMomentManage.html\"");
                        }
                        else
                        {
                            this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentManage/workMomentManage.html\"");
                        }
                        break;
						case "MomentDataMassAssist":
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k59))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentMediaMC/workMomentmediamc_mc.html\"");
                        }
                        else
                        {
                            // When the operator lacks k59, this branch registers a bridge and
                            // opens the same page as the permitted branch.
                            this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentMediaMC/workMomentmediamc_mc.html\"");
                        }
                        break;
					case "WorkMomentDataAssist":
                        // k57 is tested only by this case, so changing its meaning affects no
                        // other module.
                        if (Config.Permission.GetWXManageState(EnumOperatorPermission.k57))
                        {
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentDataAssist/workMomentDataAssist.html\"");
                        }
                        else
                        {
                            // When the operator lacks k57, a bridge is registered and the same
                            // page as the permitted branch is opened.
                            this.RegisterJsObject("jsSettingObject", new JsSelfMenuObject(this));
                            ExecuteJavaScript("window.location.href=\"./JS/workMomentDataAssist/workMomentDataAssist.html\"");
                        }
                        break;
						
						
                }
            }
            catch (Exception ex)
            {
                // ToString includes the exception type, message and stack trace. The exception is
                // not rethrown, so callers cannot tell a failed load from a successful one, and no
                // partial page change is undone.
                this.WriteLog("出异常了：" + ex.ToString());
            }
        }
    }
}
