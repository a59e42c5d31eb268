/*
 * Builds a JSON description of the app once the main frame has finished loading. OpenLogin filters
 * load-end events down to the main frame and then calls InitGlobalObject. InitGlobalObject gathers
 * the server URLs from Config, the app title and version, and permission strings into one JObject.
 * The role-based part is added only when the role field is set.
 */
using System;
using System.Web;
using System.Web.Configuration;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using System.Drawing.Imaging;
using System.Timers;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using ChromeUI;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {

        public void OpenLogin(object sender, CfxOnLoadEndEventArgs e)
        {
            // Load-end is raised for subframes too, so this check keeps the object from being
            // rebuilt for each iframe.
            if (e.Frame.IsMain)
            {
                InitGlobalObject();
            }
        }

        public void InitGlobalObject()
        {
            JToken serverDomain = WCClient.Code.Config.ServerDomain;
            JToken uploadUrl = WCClient.Code.Config.UploadURL;
            JToken styleUrl = WCClient.Code.Config.StyleURL;
            JToken faceUrl = WCClient.Code.Config.FaceURL;
            JToken avatarUrl = WCClient.Code.Config.AvatarURL;
            // The five Config URLs are grouped under one nested hostDomain key rather than sitting
            // at the top level.
            JObject hostDomainObj = new JObject();
            hostDomainObj.Add("ServerDomain", serverDomain);
            hostDomainObj.Add("UploadURL", uploadUrl);
            hostDomainObj.Add("StyleURL", styleUrl);
            hostDomainObj.Add("FaceURL", faceUrl);
            hostDomainObj.Add("AvatarURL", avatarUrl);
            JObject globalObject = new JObject();
            globalObject.Add("appName", JToken.FromObject(AppInfo.AppTitle));
            globalObject.Add("appVersion", JToken.FromObject(AppInfo.Version));
            globalObject.Add("hostDomain", hostDomainObj);
            // cachePath is always an empty string here.
            globalObject.Add("cachePath", "");
            globalObject.Add("permission0", JToken.FromObject(PermissionHelper.GetAccountPermissionString(permission)));
            // Without a role there is no myPermission key at all, so readers must handle it being
            // absent rather than empty. With a role, its permission, permission1 and permission2
            // map to permission0 to permission2.
            if (role != null)
            {
                JToken myPermission0 = JToken.FromObject(PermissionHelper.GetOperatorPermissionString(role.permission));
                JToken myPermission1 = JToken.FromObject(PermissionHelper.GetGZHPermissionString(role.permission1));
                JToken myPermission2 = JToken.FromObject(PermissionHelper.GetXCXPermissionString(role.permission2));
                JObject myPermission = new JObject();
                myPermission.Add("permission0", myPermission0);
                myPermission.Add("permission1", myPermission1);
                myPermission.Add("permission2", myPermission2);
                globalObject.Add("myPermission", myPermission);
            }
        }

    }
}
