// Members of frmMPTemplate that the JS objects set before they open it (written from the callers).
namespace WCClient.Forms
{
    public partial class frmMPTemplate
    {
        /// <summary>JsSCrmObject</summary>
        public string Cookie { get; set; }
    }
}
