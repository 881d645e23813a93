// The Outlook host's part for the add-in (examples/OutlookHost): starts the Outlook stand-in on a
// mailbox folder, loads the add-in through the VSTO stand-in's life cycle, and plays Office's
// side of the ribbon: it asks for the ribbon XML of each window, calls Ribbon_Load, and calls
// the callbacks that the XML names for a control, with the window as the control's Context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Tools.Outlook;
using Microsoft.VisualStudio.Tools.Applications;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    /// <summary>A ribbon control as Office hands it to a callback (as IRibbonControl).</summary>
    public class RibbonControl
    {
        public RibbonControl(string id, object context) { Id = id; Context = context; }
        public string Id { get; }
        public object Context { get; }
    }

    /// <summary>Office's ribbon (as IRibbonUI): Invalidate only counts its calls; the host asks the callbacks
    /// when a control's state is printed (the state action).</summary>
    public class RibbonUI
    {
        public int Invalidations { get; private set; }
        public void Invalidate() { Invalidations++; }
    }

    /// <summary>
    /// The add-in declares Office's interfaces itself (embedded interop types), which no other
    /// assembly can name: Office's objects are handed to it as types made here at run time that
    /// implement such an interface by calling the same-named members of a plain object.
    /// </summary>
    public static class OfficeInterface
    {
        private static readonly ModuleBuilder module = AppDomain.CurrentDomain
            .DefineDynamicAssembly(new AssemblyName("OfficeInterfaces"), AssemblyBuilderAccess.Run).DefineDynamicModule("OfficeInterfaces");
        private static readonly Dictionary<string, Type> made = new Dictionary<string, Type>();

        public static object Implement(string interfaceName, object target)
        {
            string key = interfaceName + "/" + target.GetType().FullName;
            if (!made.ContainsKey(key))
            {
                Type iface = typeof(MelroNix.Ribbon).Assembly.GetType(interfaceName, true);
                TypeBuilder type = module.DefineType("Office" + made.Count, TypeAttributes.Public | TypeAttributes.Class, typeof(object), new[] { iface });
                FieldBuilder field = type.DefineField("target", target.GetType(), FieldAttributes.Public);
                foreach (MethodInfo m in iface.GetMethods())
                {
                    Type[] ps = m.GetParameters().Select(p => p.ParameterType).ToArray();
                    MethodBuilder method = type.DefineMethod(m.Name, MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot, m.ReturnType, ps);
                    ILGenerator il = method.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, field);
                    for (short i = 1; i <= ps.Length; i++) il.Emit(OpCodes.Ldarg, i);
                    il.Emit(OpCodes.Callvirt, target.GetType().GetMethod(m.Name, ps));
                    il.Emit(OpCodes.Ret);
                    type.DefineMethodOverride(method, m);
                }
                made[key] = type.CreateType();
            }
            object o = Activator.CreateInstance(made[key]);
            made[key].GetField("target").SetValue(o, target);
            return o;
        }
    }

    /// <summary>The user at the screen: every 300 ms the modal dialog on top is written down and
    /// answered: by Act when it is set and returns true, else a PIN dialog gets Pin (when set) and
    /// any other is closed with Yes or No.</summary>
    public class User
    {
        private readonly Timer timer = new Timer { Interval = 300 };

        public User()
        {
            timer.Tick += (s, e) => Answer();
            timer.Start();
        }

        public string Pin { get; set; }
        public bool Yes { get; set; }
        public List<string> Dialogs { get; } = new List<string>();
        public Func<Form, bool> Act { get; set; }

        private void Answer()
        {
            if (Application.OpenForms.Count == 0) return;
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            if (!form.Modal) return;
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            string dialog = string.Format("{0}: {1}{2}", form.GetType().Name, form.Text, text == null ? "" : " | " + text.GetValue(form));
            Dialogs.Add(dialog);
            Console.WriteLine("  [dialog " + dialog + "]");
            if (Act != null && Act(form)) return;
            if (form is LanraDor.FormEnterPin && Pin != null)
            {
                form.Controls.Find("tbPin", true)[0].Text = Pin;
                ((Button)form.Controls.Find("butLogin", true)[0]).PerformClick();
                return;
            }
            form.DialogResult = Yes ? DialogResult.Yes : DialogResult.No;
            form.Close();
        }
    }

    public class Host : IServiceProvider, IHostItemProvider
    {
        private readonly Dictionary<string, XDocument> ribbonXml = new Dictionary<string, XDocument>();

        public Host(Outlook.Application outlook) { Outlook = outlook; }

        public Outlook.Application Outlook { get; }
        public MelroNix.WellemexAddIn AddIn { get; private set; }
        public MelroNix.Ribbon Ribbon { get; private set; }
        public RibbonUI RibbonUI { get; } = new RibbonUI();

        public object GetService(Type serviceType) { return serviceType == typeof(IHostItemProvider) ? this : null; }
        public object GetHostObject(Type primaryType, string primaryCookie) { return Outlook; }

        /// <summary>The VSTO life cycle up to Startup; the ribbon is asked for before Startup.</summary>
        public void Start()
        {
            Outlook.ActiveExplorer().CommandBars = new Microsoft.Office.Core.CommandBars();
            AddIn = new MelroNix.WellemexAddIn(new Factory(), this);
            AddIn.Initialize();
            AddIn.FinishInitialization();
            Ribbon = (MelroNix.Ribbon)AddIn.RequestService(OutlookAddInBase.IRibbonExtensibilityGuid);
            GetCustomUI("Microsoft.Outlook.Explorer");
            AddIn.OnStartup();
        }

        public void Stop() { AddIn.OnShutdown(); }

        /// <summary>Ribbon XML of a window type, asked for once; its onLoad gets the IRibbonUI.</summary>
        public string GetCustomUI(string ribbonId)
        {
            if (!ribbonXml.ContainsKey(ribbonId))
            {
                string xml = (string)Call("GetCustomUI", ribbonId);
                ribbonXml[ribbonId] = string.IsNullOrEmpty(xml) ? null : XDocument.Parse(xml);
                string onLoad = (string)ribbonXml[ribbonId]?.Root.Attribute("onLoad");
                if (onLoad != null) Call(onLoad, OfficeInterface.Implement("Microsoft.Office.Core.IRibbonUI", RibbonUI));
            }
            return ribbonXml[ribbonId]?.ToString();
        }

        public static string RibbonIdOf(object window)
        {
            var inspector = window as Outlook.Inspector;
            if (inspector == null) return "Microsoft.Outlook.Explorer";
            Outlook.MailItem mail = inspector.CurrentItem;
            return mail.Sent ? "Microsoft.Outlook.Mail.Read" : "Microsoft.Outlook.Mail.Compose";
        }

        /// <summary>The attributes of a control (or group) in the ribbon of that window; null when
        /// the ribbon has no such control.</summary>
        public XElement Control(string id, object window)
        {
            GetCustomUI(RibbonIdOf(window));
            return ribbonXml[RibbonIdOf(window)]?.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);
        }

        /// <summary>Calls the callback that the attribute names; dflt when the control has none.</summary>
        public object Get(string id, object window, string attribute, object dflt)
        {
            string callback = (string)Control(id, window)?.Attribute(attribute);
            return callback == null ? dflt : Call(callback, Control(new RibbonControl(id, window)));
        }

        public string State(string id, object window)
        {
            if (Control(id, window) == null) return string.Format("{0}: not in this ribbon", id);
            return string.Format("{0}: label=\"{1}\" enabled={2} pressed={3} visible={4}", id,
                Get(id, window, "getLabel", null), Get(id, window, "getEnabled", true),
                Get(id, window, "getPressed", null) ?? "-", Get(id, window, "getVisible", true));
        }

        /// <summary>A click: onAction, a toggle button also gets its new pressed state. A hidden or
        /// disabled control cannot be clicked (false).</summary>
        public bool Click(string id, object window)
        {
            XElement control = Control(id, window);
            if (control == null) throw new ArgumentException(id + " is not in the ribbon of this window");
            if (!(bool)Get(id, window, "getVisible", true) || !(bool)Get(id, window, "getEnabled", true)) return false;
            var rc = Control(new RibbonControl(id, window));
            if (control.Name.LocalName == "toggleButton")
                Call((string)control.Attribute("onAction"), rc, !(bool)Get(id, window, "getPressed", false));
            else
                Call((string)control.Attribute("onAction"), rc);
            return true;
        }

        private static object Control(RibbonControl control)
        {
            return OfficeInterface.Implement("Microsoft.Office.Core.IRibbonControl", control);
        }

        private object Call(string callback, params object[] args)
        {
            return Ribbon.GetType().GetMethod(callback).Invoke(Ribbon, args);
        }

        /// <summary>Runs the message loop (timers, forms) for the given time.</summary>
        public static void Pump(int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }
    }
}
