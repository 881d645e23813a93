// Stand-in for the VSTO runtime that hosts an Outlook add-in (Microsoft.Office.Tools.*,
// Microsoft.VisualStudio.Tools.Applications.*): the add-in base class with its life cycle
// (Initialize, FinishInitialization, RequestService for the ribbon, OnStartup, OnShutdown), the
// factories and the form-region collections. The host program drives the life cycle.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Tools.Applications;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications
{
    /// <summary>Gives the add-in its host objects, e.g. the Outlook Application for "Application".</summary>
    public interface IHostItemProvider
    {
        object GetHostObject(Type primaryType, string primaryCookie);
    }
}

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>The calls the runtime makes on an add-in, in this order; OnShutdown when it unloads.</summary>
    public interface IEntryPoint
    {
        void Initialize();
        void FinishInitialization();
        void OnStartup();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools
{
    public class Factory
    {
        private readonly Ribbon.RibbonFactory ribbonFactory = new Ribbon.RibbonFactory();
        public Ribbon.RibbonFactory GetRibbonFactory() { return ribbonFactory; }
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public class RibbonFactory { }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) { Factory = factory; }
        protected RibbonFactory Factory { get; }
    }
}

namespace Microsoft.Office.Tools.Outlook
{
    public class Factory : Microsoft.Office.Tools.Factory { }

    public interface IFormRegion { }

    public class FormRegionCollectionBase : ReadOnlyCollection<IFormRegion>
    {
        public FormRegionCollectionBase(IList<IFormRegion> list) : base(list) { }
    }

    public abstract class OutlookAddInBase : IEntryPoint
    {
        /// <summary>IID of Office's IRibbonExtensibility, the service Office asks for the ribbon.</summary>
        public static readonly Guid IRibbonExtensibilityGuid = new Guid("000C0396-0000-0000-C000-000000000046");
        private readonly IServiceProvider serviceProvider;
        private readonly List<IFormRegion> formRegions = new List<IFormRegion>();

        protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            Factory = factory;
            this.serviceProvider = serviceProvider;
        }

        public Factory Factory { get; }
        public event EventHandler Startup;
        public event EventHandler Shutdown;

        public virtual void Initialize() { }
        public virtual void FinishInitialization() { }
        public virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
        public virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }

        /// <summary>Office asks for the ribbon (IRibbonExtensibility) before Startup.</summary>
        public object RequestService(Guid serviceGuid)
        {
            return serviceGuid == IRibbonExtensibilityGuid ? CreateRibbonExtensibilityObject() : null;
        }

        protected virtual object CreateRibbonExtensibilityObject() { return null; }

        protected T GetHostItem<T>(Type primaryType, string primaryCookie)
        {
            var provider = (IHostItemProvider)serviceProvider.GetService(typeof(IHostItemProvider));
            return (T)provider.GetHostObject(primaryType, primaryCookie);
        }

        public IList<IFormRegion> GetFormRegions() { return formRegions.AsReadOnly(); }
        public object GetFormRegions(Microsoft.Office.Interop.Outlook.Explorer explorer, Type formRegionCollectionType) { return Activator.CreateInstance(formRegionCollectionType, GetFormRegions()); }
        public object GetFormRegions(Microsoft.Office.Interop.Outlook.Inspector inspector, Type formRegionCollectionType) { return Activator.CreateInstance(formRegionCollectionType, GetFormRegions()); }
    }
}
