using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Tools.Applications;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Microsoft.Office.Tools.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;


#pragma warning disable 1591

namespace MelroNix { 
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "16.0.0.0")]
    internal sealed partial class Globals
    {
        
        private Globals()
        {
        }
        
        /// <summary>
        /// Settable only once. A second assignment throws NotSupportedException, even with the same
        /// value. Assigning null while unset leaves it open for a later set.
        /// </summary>
        internal static WellemexAddIn WellemexAddIn
        {
            get
            {
                return _WellemexAddIn;
            }
            set
            {
                if ((_WellemexAddIn == null))
                {
                    _WellemexAddIn = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        private static Microsoft.Office.Tools.Outlook.Factory _factory;
        
        /// <summary>
        /// Same set-once rule as WellemexAddIn. Ribbons depends on this value.
        /// </summary>
        internal static Microsoft.Office.Tools.Outlook.Factory Factory
        {
            get
            {
                return _factory;
            }
            set
            {
                if ((_factory == null))
                {
                    _factory = value;
                }
                else
                {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static ThisRibbonCollection Ribbons
        {
            get
            {
                // Built on first access from _factory. If Factory has not been set yet,
                // GetRibbonFactory is called on null and throws.
                if ((_ThisRibbonCollection == null))
                {
                    _ThisRibbonCollection = new ThisRibbonCollection(((Microsoft.Office.Tools.Factory)(_factory)).GetRibbonFactory());
                }
                return _ThisRibbonCollection;
            }
        }
        
        private static ThisFormRegionCollection _ThisFormRegionCollection;
        
        internal static ThisFormRegionCollection FormRegions
        {
            get
            {
                // Built once on first access, so WellemexAddIn must already be set by then.
                if ((_ThisFormRegionCollection == null))
                {
                    _ThisFormRegionCollection = new ThisFormRegionCollection(WellemexAddIn.GetFormRegions());
                }
                return _ThisFormRegionCollection;
            }
        }
    }
	/// <summary>
	///   Represents the strongly typed collection that provides access to the FormRegion1Base.  
	///   You can use this class to access a specific FormRegion1 instance based on the inspector 
	///   your form region appears on.
	/// </summary>
	/// <value>
	///   Explorer or Inspector
	/// </value>
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        
        public ThisFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }
        
        /// <summary>
        ///   Gets the form region based on the given explorer.
        /// </summary>
        /// <param name="explorer">
        ///   The explorer that hosts the form region
        /// </param>
        /// <value>
        ///   The instance of the form region that appears on the explorer
        /// </value>
        internal WindowFormRegionCollection this[Outlook.Explorer explorer]
        {
            get
            {
                // Looked up on every access for the given window rather than cached.
                return ((WindowFormRegionCollection)(Globals.WellemexAddIn.GetFormRegions(explorer, typeof(WindowFormRegionCollection))));
            }
        }
        
        /// <summary>
        ///   Gets the form region based on the given inspector.
        /// </summary>
        /// <param name="inspector">
        ///   The inspector that hosts the form region.
        /// </param>
        /// <value>
        ///   The instance of the form region that appears on the inspector.
        /// </value>
        internal WindowFormRegionCollection this[Outlook.Inspector inspector]
        {
            get
            {
                return ((WindowFormRegionCollection)(Globals.WellemexAddIn.GetFormRegions(inspector, typeof(WindowFormRegionCollection))));
            }
        }
    }
	/// <summary>
	///   Represents the strongly typed collection that provides access to the WindowFormRegionBase.  
	///   You can use this class to access a specific WindowFormRegion instance based on the window 
	///   your form region appears on.
	/// </summary>
	/// <value>
	///   Explorer or Inspector
	/// </value>
	[System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class WindowFormRegionCollection : Microsoft.Office.Tools.Outlook.FormRegionCollectionBase
    {
        
        public WindowFormRegionCollection(System.Collections.Generic.IList<Microsoft.Office.Tools.Outlook.IFormRegion> list) : 
                base(list)
        {
        }
    }
}

#pragma warning restore 1591
