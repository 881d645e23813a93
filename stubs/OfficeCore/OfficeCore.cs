// Stand-in for the Office core types (Microsoft.Office.Core, office.dll) that 003's
// src/Microsoft declarations use but do not declare. Compiled into the add-in beside them, as
// embedded interop types are; the host supplies the objects (command bars of Outlook 2007).
namespace Microsoft.Office.Core
{
    public interface _IMsoDispObj
    {
    }

    public interface _IMsoOleAccDispObj : _IMsoDispObj
    {
    }

    public interface CommandBarControl : _IMsoOleAccDispObj
    {
        string Caption { get; set; }
        bool Enabled { get; set; }
        string Tag { get; set; }
        string TooltipText { get; set; }
    }

    public interface CommandBarButton : CommandBarControl
    {
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }
}
