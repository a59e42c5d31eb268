/*
 * Opens a settings page in the form's main browser frame, chosen by a module key. Most pages open
 * only when the operator holds a matching permission. Each call first clears the highlighted menu
 * link, then picks one branch and navigates. For three pages the call also registers a callback
 * object tied to this form under a fixed name. Any exception is reported with an alert and not
 * rethrown.
 */
using System;
using System.Windows.Forms;
using ChromeUI;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Microsoft.Win32;
using WCClient.Code;
using WCClient.Forms;
using Net.HtmlUI;
using WCClient.Code.JSObjects;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// An unknown module key, or a key whose permission check fails, leaves the frame where it
        /// was, though the menu highlight is still cleared; parms is read only by the "oper_set"
        /// branch and may be null.
        /// </summary>
        public void LoadModule(string module, string parms = null)
        {
            // This runs before any branch is chosen, so the "current-page" class is removed even
            // when no page is then loaded.
            this.MainFrame.ExecuteJavaScript($"$('.menu_link').removeClass('current-page')");

            try
            {
                if (module == "set_comp")
                {
                    this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/CompanySetting.aspx");
                }
                else if (module == "acc_per")
                {
                    // "acc_per" opens the same page as "set_person" but needs permission k12 and
                    // registers no callback object, while "set_person" below has no permission
                    // check and does register one.
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k12))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/PersonalSetting.aspx");
                    }
                }
                else if (module == "set_person")
                {
                    this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/PersonalSetting.aspx");

                    // The object is registered after NavigateTo and under the literal name string,
                    // so the loaded page can only reach it by that exact name.
                    this.MainFrame.BindObjectAsyncCallback(
                        "WCClient.Code.JSCallback.JsPersonalObject",
                        new JsPersonalObject(this));
                }
                else if (module == "set_app" || module == "112")
                {
                    this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/AppSetting.aspx");

                    this.MainFrame.BindObjectAsyncCallback(
                        "WCClient.Code.JSCallback.JsApplicationObject",
                        new JsApplicationObject(this));
                }
                else if (module == "feed_reply")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k13))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/AutoReply.aspx");
                    }
                }
                else if (module == "feed_type")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k14))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/KeywordMenu.aspx");
                    }
                }
                else if (module == "feed_word")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k15))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/AutoKeyword.aspx");
                    }
                }
                else if (module == "set_trouble")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k22))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/WorkOrderSetting.aspx");
                    }
                }
                else if (module == "acc_fw")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k30))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/AllotTransfer.aspx");
                    }
                }
                else if (module == "oper_set")
                {
                    // Holding any one of these four permissions is enough to open the page.
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k34)
                    || WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k35)
                    || WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k36)
                    || WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k37)
                    )
                    {
                        // parms is appended as it is as the _cmd query value, so parms "add" gives
                        // OperatorGroup.aspx?_cmd=add; null gives the bare page.
                        if (parms != null)
                        {
                            this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/OperatorGroup.aspx?_cmd={parms}");
                        }
                        else
                        {
                            this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/OperatorGroup.aspx");
                        }

                        // The callback object is registered in both the query and no-query cases,
                        // but only when the permission check passed.
                        this.MainFrame.BindObjectAsyncCallback(
                            "WCClient.Code.JSCallback.JsOperatorGroupObject",
                            new JsOperatorGroupObject(this));
                    }
                }
                else if (module == "set_customer_field")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k53))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/CustomerSetting.aspx");
                    }
                }
                else if (module == "set_sensitive")
                {
                    if (WCClient.Code.Config.Permission.Has(EnumOperatorPermission.k51))
                    {
                        this.MainFrame.NavigateTo($"{this.RootDirectory}Pages/Sensitive.aspx");
                    }
                }

                return;
            }
            catch (System.Exception ex)
            {
                // Failures from the permission checks, navigation or binding end up here, and the
                // alert shows the full exception text to the user.
                this.Alert($"读取设置页面发生错误，错误如下：{ex}");
            }
        }
    }
}
