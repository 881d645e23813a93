// Stand-in for Office's command bars (Microsoft.Office.Core.CommandBars, office.dll) that an
// Outlook 2007 window holds as Explorer.CommandBars: toolbars with their buttons, kept in memory.
// The host hands one to each explorer window and clicks a button with Execute. Compiled into the
// add-in beside src/Microsoft, whose CommandBar interfaces only code of that assembly can name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Office.Core
{
    public class CommandBars : IEnumerable
    {
        private readonly List<OfficeCommandBar> bars = new List<OfficeCommandBar>();

        /// <summary>A new toolbar, hidden until made visible, as Office adds one.</summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            var bar = new OfficeCommandBar { Name = (string)Name };
            if (Position != null && !(Position is Missing)) bar.Position = (MsoBarPosition)Position;
            bars.Add(bar);
            return bar;
        }

        public IEnumerator GetEnumerator() { return bars.GetEnumerator(); }
    }

    public class OfficeCommandBar : CommandBar
    {
        private readonly OfficeCommandBarControls controls = new OfficeCommandBarControls();

        public string Name { get; set; }
        public MsoBarPosition Position { get; set; } = MsoBarPosition.msoBarTop;
        public CommandBarControls Controls { get { return controls; } }
        public bool Visible { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int RowIndex { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class OfficeCommandBarControls : CommandBarControls
    {
        private readonly List<CommandBarControl> list = new List<CommandBarControl>();

        /// <summary>Adds a button (the type when none is given) at the end or before the 1-based
        /// index Before.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            if (Type != null && !(Type is Missing) && (int)Type != 1)
                throw new ArgumentException("only buttons (msoControlButton) are supported", "Type");
            var button = new OfficeCommandBarButton();
            list.Insert(Before == null || Before is Missing ? list.Count : (int)Before - 1, button);
            return button;
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class OfficeCommandBarButton : CommandBarButton
    {
        public string Caption { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public string Tag { get; set; } = "";
        public string TooltipText { get; set; } = "";
        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>A click on the button: raises Click.</summary>
        public void Execute()
        {
            bool cancelDefault = false;
            Click?.Invoke(this, ref cancelDefault);
        }
    }
}
