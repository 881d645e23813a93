using System;
using System.ComponentModel;
using RenroLor;
using MelroNix.Searching;

namespace MelroNix
{
    public partial class WellemexAddIn
    {
        /// <summary>
        /// True from class load until Startup ends: the ribbon shows placeholders meanwhile and
        /// the token counts as not connected.
        /// </summary>
        public static bool InitingAddIn { get; private set; } = true;

        /// <summary>
        /// OutlookManager's token change, passed on.
        /// </summary>
        public static event PropertyChangedEventHandler OnTokenPropertyChanged;

        /// <summary>
        /// The Ribbon handed to Office.
        /// </summary>
        internal Ribbon ribbon;
        internal bool isLicense;
        internal bool isSendingNow;
        internal bool refreshRibbon;
        internal int securityProfile;
        internal ToolBar2007 toolbar2007;

        private OutlookManager outlookManager;

        /// <summary>
        /// Office asks for this before Startup, so ribbon exists when Startup invalidates it.
        /// </summary>
        protected override object CreateRibbonExtensibilityObject()
        {
            ribbon = new Ribbon();
            return ribbon;
        }

        /// <summary>
        /// Passes the call through to outlookManager, which is set only in Startup; before that
        /// this throws NullReferenceException.
        /// </summary>
        public Redemption.RDOSession GetRdoSession(bool createNew = false)
        {
            return outlookManager.GetRdoSession(createNew);
        }

        internal void StartSearchForm()
        {
            var form = new FormSearch();
            form.Show();
            form.GuiReady();
        }

        private void WellemexAddIn_Startup(object sender, EventArgs e)
        {
            outlookManager = new OutlookManager();
            // Subscribed before Init, so a token change raised during Init is passed on too.
            outlookManager.OnTokenPropertyChanged += (s, args) => OnTokenPropertyChanged?.Invoke(s, args);
            outlookManager.Init();
            outlookManager.StartInspectorManaging();

            // The licence is valid while the engine counts days left on it.
            isLicense = myRenroLor.GetInstance().__LicenseLeftDays() > 0;
            securityProfile = myRenroLor.GetInstance().GetSecurityProfile();

            if (SharedGlobals.IsOutlook2007)
            {
                toolbar2007 = new ToolBar2007(this.Application.ActiveExplorer());
            }

            // Cleared before Invalidate, so the redrawn ribbon shows real labels instead of
            // placeholders.
            InitingAddIn = false;
            ribbon.Invalidate();
        }

        private void WellemexAddIn_Shutdown(object sender, EventArgs e)
        {
            if (toolbar2007 != null)
            {
                toolbar2007.SaveNowPosition();
                toolbar2007.SaveToolbarPosition();
            }
            // Shutdown expects Startup to have run; otherwise outlookManager is null.
            outlookManager.Dispose();
        }

        private void InternalStartup()
        {
            // Startup and Shutdown are hooked here, from FinishInitialization, before the host
            // raises Startup.
            this.Startup += new EventHandler(WellemexAddIn_Startup);
            this.Shutdown += new EventHandler(WellemexAddIn_Shutdown);
        }
    }
}
