// The constructor frmViewer.Instance calls (`new frmViewer()`) and no copy holds, written from the members it must join:
// the designer setup, the load-end push of the viewer data, the drag guard and the page's save (download) function,
// registered under its handler's name (the page's own name for it is not in the first commit).
using Chromium.Remote.Event;

namespace WCClient.Forms
{
    public partial class frmViewer
    {
        public frmViewer()
        {
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += Chromium_OnLoadEnd;
            this.DragHandler.OnDragEnter += Dragenter;
            this.Chromium.GlobalObject.AddFunction("localhostDLL_DownLoad").Execute += new CfrV8HandlerExecuteEventHandler(localhostDLL_DownLoad);
        }
    }
}
