// Tests of the cloud-task window: frmCloudTask with JsMPCloudTaskObject through the page stand-in.
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Cloud task (the top bar's showCloudTask opens frmCloudTask): the window registers JsMPCloudTaskObject,
    /// driven through the page stand-in. Its page names are hidden-string placeholders ("#25746") but for LoadTemplate.</summary>
    public class CloudTaskTests
    {
        // LoadTemplate opens the template editor over the cloud-task window with the page's content
        [Fact]
        public void CloudTask_LoadTemplate_OpensTheEditorWithThePageContent()
        {
            string content = null;
            using (var frm = new frmCloudTask())
            using (var t = new Timer { Interval = 100 })
            {
                var h = frm.Handle;
                t.Tick += (s, e) =>
                {
                    var editor = Application.OpenForms.OfType<frmMPTemplate>().FirstOrDefault(f => f.Modal);
                    if (editor == null) return;
                    t.Stop();
                    content = editor.Content;
                    editor.DialogResult = DialogResult.OK;
                };
                t.Start();
                PagePart.Call(frm, "frmCloudTask JsMPCloudTaskObject.LoadTemplate [{\"Content\":\"云任务模板\"}]");
            }
            Assert.Equal("云任务模板", content);
        }

        // A page call without "Content" opens no editor
        [Fact]
        public void CloudTask_LoadTemplate_WithoutContent_OpensNoEditor()
        {
            using (var frm = new frmCloudTask())
            {
                var h = frm.Handle;
                PagePart.Call(frm, "frmCloudTask JsMPCloudTaskObject.LoadTemplate [{\"AppID\":\"x\"}]");
                Assert.Empty(Application.OpenForms.OfType<frmMPTemplate>());
            }
        }
    }
}
