using System;
using System.IO;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Job 9 (settings centre): the settings page asks the window for a module through the
    /// LoadModule function the window registers on the page.</summary>
    [Collection("Config")]
    public class JsKnowledgeTests
    {
        // 9. The page's LoadModule call registers the module's object in the JsSetting frame and loads its script;
        //    the next module replaces it.
        [Fact]
        public void Setting_PageLoadsModule_ThenAnotherReplacesIt()
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            bool autoreply, afterSwitch, fastreply;
            try
            {
                using (var setting = new frmSetting())
                {
                    PagePart.Call(setting, "frmSetting LoadModule [\"autoreply\"]");
                    autoreply = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsAutoReplyObject");
                    PagePart.Call(setting, "frmSetting LoadModule [\"fastreply\"]");
                    afterSwitch = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsAutoReplyObject");
                    fastreply = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsFastReplyObject");
                }
            }
            finally { Console.SetOut(old); }
            string js = sw.ToString();
            Assert.DoesNotContain("not registered", js);
            Assert.True(autoreply);
            Assert.False(afterSwitch);
            Assert.True(fastreply);
            Assert.Contains("js> LoadJS(", js);
        }
    }
}
