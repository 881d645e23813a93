using System;
using System.Windows.Forms;

namespace LanraDor
{
    /// <summary>
    /// Signature for drive detector events.
    /// </summary>
    public delegate void DriveDetectorEventHandler(Object sender, DriveDetectorEventArgs e);

    /// <summary>
    /// Arguments of a drive detector event.
    /// </summary>
    public class DriveDetectorEventArgs : EventArgs
    {
    }
}
