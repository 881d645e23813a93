#pragma warning disable 1591

namespace MelroNix
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The VSTO-generated half of the add-in: the host hands it the Outlook Application and the
    /// factory, and FinishInitialization runs InternalStartup.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public sealed partial class WellemexAddIn : Microsoft.Office.Tools.Outlook.OutlookAddInBase
    {
        internal Outlook.Application Application;

        public WellemexAddIn(Microsoft.Office.Tools.Outlook.Factory factory, System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "WellemexAddIn")
        {
            Globals.Factory = factory;
        }

        public override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Outlook.Application>(typeof(Outlook.Application), "Application");
            Globals.WellemexAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
        }

        public override void FinishInitialization()
        {
            this.InternalStartup();
        }
    }

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) :
                base(factory)
        {
        }
    }

    internal sealed partial class Globals
    {
        private static WellemexAddIn _WellemexAddIn;

        private static ThisRibbonCollection _ThisRibbonCollection;
    }
}

#pragma warning restore 1591
