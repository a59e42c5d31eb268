using Chromium.WebBrowser;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Settings-centre modules that frmSetting.LoadModule creates and no file defines: written from
    // that caller only (a module object made with the settings window); no copy tells their functions.
    public class JsCompanyObject : JSObject
    {
        internal JsCompanyObject(frmSetting frm)
        {
        }
    }

    public class JsPersonalObject : JSObject
    {
        internal JsPersonalObject(frmSetting frm)
        {
        }
    }

    public class JsOperatorGroupObject : JSObject
    {
        internal JsOperatorGroupObject(frmSetting frm)
        {
        }
    }

    public class JsOperatorRoleObject : JSObject
    {
        internal JsOperatorRoleObject(frmSetting frm)
        {
        }
    }

    public class JsSecuritySetting : JSObject
    {
        internal JsSecuritySetting(frmSetting frm)
        {
        }
    }

    public class JsWeChatManagementObject : JSObject
    {
        internal JsWeChatManagementObject(frmSetting frm)
        {
        }
    }

    public class JsWeChatMassObject : JSObject
    {
        internal JsWeChatMassObject(frmSetting frm)
        {
        }
    }

    public class JsWeChatTranspondObject : JSObject
    {
        internal JsWeChatTranspondObject(frmSetting frm)
        {
        }
    }

    public class JsWeChatSettingObject : JSObject
    {
        internal JsWeChatSettingObject(frmSetting frm)
        {
        }
    }

    public class JsWeChatDataAnalysisObject : JSObject
    {
        internal JsWeChatDataAnalysisObject(frmSetting frm)
        {
        }
    }

    public class JsAllotObject : JSObject
    {
        internal JsAllotObject(frmSetting frm)
        {
        }
    }

    public class JsLabelObject : JSObject
    {
        internal JsLabelObject(frmSetting frm)
        {
        }
    }

    public class JsCustomerObject : JSObject
    {
        internal JsCustomerObject(frmSetting frm)
        {
        }
    }

    public class JsAntiSetting : JSObject
    {
        internal JsAntiSetting(frmSetting frm)
        {
        }
    }

    public class JsChatRuleObject : JSObject
    {
        internal JsChatRuleObject(frmSetting frm)
        {
        }
    }

    public class JsEvaluateSettingObject : JSObject
    {
        internal JsEvaluateSettingObject(frmSetting frm)
        {
        }
    }

    public class JsSurveyFormObject : JSObject
    {
        internal JsSurveyFormObject(frmSetting frm)
        {
        }
    }

    public class JsAppraiseObject : JSObject
    {
        internal JsAppraiseObject(frmSetting frm)
        {
        }
    }

    public class JsChatDisObject : JSObject
    {
        internal JsChatDisObject(frmSetting frm)
        {
        }
    }

    public class JsSensitiveObject : JSObject
    {
        internal JsSensitiveObject(frmSetting frm)
        {
        }
    }
}
