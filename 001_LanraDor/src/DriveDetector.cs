using System;
using System.Windows.Forms;

namespace LanraDor
{
    /// <summary>
    /// Signature for drive detector events.
    /// </summary>
    public delegate void DriveDetectorEventHandler(Object sender, DriveDetectorEventArgs e);
}
