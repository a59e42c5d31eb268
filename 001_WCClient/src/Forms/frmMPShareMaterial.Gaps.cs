// Members of frmMPShareMaterial that the JS objects set before they open it (written from the callers).
namespace WCClient.Forms
{
    public partial class frmMPShareMaterial
    {
        /// <summary>文件列表 (JsInterRedObject)</summary>
        public string FileList { get; set; }
        /// <summary>素材id (JsInterRedObject)</summary>
        public string MaterialId { get; set; }
        /// <summary>素材类型 (JsInterRedObject)</summary>
        public string MaterialType { get; set; }
        /// <summary>JsSCrmObject</summary>
        public string Cookie { get; set; }
        /// <summary>最多可选数 (JsSCrmObject)</summary>
        public int MaxCount { get; set; }
    }
}
