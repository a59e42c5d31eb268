using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Channels (the WeChat address book and the SMS object of the settings window) and the contacts
    /// and news windows, against the server stand-in.</summary>
    [Collection("Config")]
    public class JsChan2Tests
    {
        static readonly string Host = TestServer.Url.Substring("http://".Length);

        /// <summary>Runs open with the client pointed at the stand-in; answers the page output once it holds until, then
        /// closes the window open answered.</summary>
        static string Run(Func<Form> open, string until)
        {
            string url = Config.ServerURL, wc = Config.WeChatHost, sms = Config.SMSHost; long acc = Config.AccountID, perm = Config.Permission;
            var o = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                Config.ServerURL = "http://" + Host + "/"; Config.WeChatHost = Config.SMSHost = Host;
                Config.AccountID = 10001; Config.Permission = -1;
                using (Form f = open())
                    for (int i = 0; i < 200 && !sw.ToString().Contains(until); i++) { Application.DoEvents(); Thread.Sleep(50); }
            }
            finally { Console.SetOut(o); Config.ServerURL = url; Config.WeChatHost = wc; Config.SMSHost = sms; Config.AccountID = acc; Config.Permission = perm; }
            return sw.ToString();
        }

        // The WeChat module (its name is hidden: #38284) registers the address book as WCWXAddressBookObject; a saved
        // contact is kept by the server and the list pushed back to the page.
        [Fact]
        public void AddressBook_SaveThenSearch_AnswersTheKeptContact()
        {
            string saved = Run(() =>
            {
                var setting = new frmSetting();
                setting.Show();
                setting.LoadModule("#38284");
                PagePart.Call(setting, "frmSetting JsSetting/WCWXAddressBookObject.Save [{\"id\":\"t1\",\"name\":\"Wang Wu\"}]");
                return setting;
            }, "addressBookCallback(");
            Assert.Contains("addressBookCallback({\"code\":0,\"success\":true,\"count\":1,\"data\":[{\"id\":\"t1\",\"name\":\"Wang Wu\"", saved);
            string found = Run(() =>
            {
                var setting = new frmSetting();
                setting.Show();
                setting.LoadModule("#38284");
                PagePart.Call(setting, "frmSetting JsSetting/WCWXAddressBookObject.Search [{\"keyword\":\"Nobody\"}]");
                return setting;
            }, "'friend')");
            Assert.Contains("addressBookCallback({\"code\":0,\"success\":true,\"count\":0,\"data\":[]}, 'friend')", found);
        }

        // The WeChat module is refused without its permission bit: no address book is registered.
        [Fact]
        public void AddressBook_WithoutPermission_IsNotRegistered()
        {
            string url = Config.ServerURL; long perm = Config.Permission;
            try
            {
                Config.Permission = (long)EnumOperatorPermission.Bit38;
                using (var setting = new frmSetting())
                {
                    setting.LoadModule("#38284");
                    Assert.False(setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("WCWXAddressBookObject"));
                }
            }
            finally { Config.ServerURL = url; Config.Permission = perm; }
        }

        // JsSMSObject, which the WeChat module registers as JsMessageObject (as frmSetting.2.7 does): an added SMS is kept under the SMS token and the list answers it.
        [Fact]
        public void Sms_AddThenList_AnswersTheKeptMessage()
        {
            string output = Run(() =>
            {
                var setting = new frmSetting();
                setting.LoadModule("#38284");
                PagePart.Call(setting, "frmSetting JsSetting/JsMessageObject.AddSMS [{\"phone\":\"13900000000\",\"content\":\"meeting at 9\"}]");
                for (int i = 0; i < 100 && !Server.Store.All("kept:sms").Any(); i++) Thread.Sleep(50);
                PagePart.Call(setting, "frmSetting JsSetting/JsMessageObject.GetSMSList [{\"page\":1,\"pagesize\":10}]");
                return setting;
            }, "GetSMSListCB(");
            Assert.Contains("AddSMSCB({\"code\":0,\"success\":true", output);
            Assert.Contains("GetSMSListCB({\"code\":0,\"success\":true,\"count\":1,\"data\":[{\"phone\":\"13900000000\",\"content\":\"meeting at 9\"", output);
        }

        // The top bar's contacts and news (frmMain.ShowContacts / ShowNews open them with FormHelper.OpenForm)
        // hand the signed-in operator to their pages once loaded.
        [Fact]
        public void ContactsAndNews_OpenAndHandThePageTheOperator()
        {
            Form contacts = null;
            string output = Run(() => { contacts = FormHelper.OpenForm<frmContacts>(); return FormHelper.OpenForm<frmNews>(); }, "posUser(");
            contacts.Dispose();
            Assert.Contains("js> frmContacts.renderModels({\"appTitle\":", output);
            Assert.Contains("\"accountId\":10001", output);
            Assert.Contains("js> posUser({\"OperatorID\":", output);
        }
    }
}
