

// Members of frmHistory that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmHistory
    {
        //历史记录开始时间
        public System.DateTime HistoryStartTime { get; set; }

        //历史记录结束时间
        public System.DateTime HistoryEndTime { get; set; }

        /// <summary>Shows a picture of the record in the picture viewer (JsHistoryObject).</summary>
        public void ShowPicture(string src)
        {
            frmPictureViewer.Instance.ShowPicture(src);
        }
    }
}
