// Members of frmMassLabel that no copy holds, written from its caller (JsWeChatMediaObject.2 OpenMassLabelForm: new frmMassLabel(),
// SelectedLabels), its JS object (MassLabelJsBridge takes the form) and the constructors of frmMPMaterial.2/frmMPShareMaterial.2.
namespace WCClient.Forms
{
    public partial class frmMassLabel
    {
        public string SelectedLabels { get; set; }

        public frmMassLabel()
        {
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += Chromium_LoadEnd;
            this.Chromium.GlobalObject.Add("MassLabelJsBridge", new WCClient.MassLabelScripts.MassLabelJsBridge(this));
            this.LoadUrl("ui/MassLabel/index.html");
        }
    }
}
