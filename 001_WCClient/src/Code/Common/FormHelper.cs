using System.Windows.Forms;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 窗体帮助 (written from its callers: OpenForm&lt;T&gt;() / OpenOwnedForm&lt;T&gt;(owner) open one
    /// window of a kind, or bring the open one to the front).
    /// </summary>
    public static class FormHelper
    {
        public static T OpenForm<T>() where T : Form, new()
        {
            return OpenOwnedForm<T>(null);
        }

        public static T OpenOwnedForm<T>(Form owner) where T : Form, new()
        {
            foreach (Form open in Application.OpenForms)
            {
                T form = open as T;
                if (form != null)
                {
                    if (form.WindowState == FormWindowState.Minimized)
                    {
                        form.WindowState = FormWindowState.Normal;
                    }
                    form.Activate();
                    return form;
                }
            }
            T created = new T();
            if (owner == null)
            {
                created.Show();
            }
            else
            {
                created.Show(owner);
            }
            return created;
        }
    }
}
