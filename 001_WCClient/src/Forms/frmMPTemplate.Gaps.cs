// Members of frmMPTemplate that the JS objects set before they open it (written from the callers).
namespace WCClient.Forms
{
    public partial class frmMPTemplate
    {
        // No copy has a constructor: the shortest, as frmMPMaterial.2's, with the load handler frmMPTemplate.cs holds
        public frmMPTemplate()
        {
            InitializeComponent();
            LoadHandler.OnLoadEnd += _mLoadingPage_OnLoadEnd;
            this.LoadUrl("ui/MPTemplate/index.html");
        }

        /// <summary>JsSCrmObject</summary>
        public string Cookie { get; set; }

        /// <summary>JsMPCloudTaskObject.LoadTemplate: the editor opens with the page's content</summary>
        public void LoadFrm(string content) { Content = content; }
    }
}
