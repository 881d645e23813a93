using System;
using System.Windows.Forms;

namespace RenroLor
{
    /// <summary>
    /// Umozni volat eventy v hlavnim UI threadu.
    /// Nekdy to totiz je nutne a pri volani primo z hlavniho threadu se to nestane.
    /// Vyvolavaci thead musi ovsem volat aplikaci pres WinFormsaplikaci.
    /// Takze vyvolavajici thread si tuhle instanci musi v nejakem zapouzdreni nechat
    /// a bit aktivni.
    /// </summary>
    public class MainThreadCaller : IDisposable
    {
        #region globals
        /// <summary>
        /// This is a Windows Forms timer, so Tick runs on the thread that created this instance.
        /// That thread must pump messages.
        /// </summary>
        Timer tmr;

        volatile bool need_update;
        string call_event_id;

        #endregion

        #region events
        public delegate void CallEventDelegate(string event_id);

        public CallEventDelegate CallEvent;
        #endregion
        #region constructors
        /// <summary>
        /// The event fires up to check_miliseconds after the request, 500 ms by default.
        /// </summary>
        public MainThreadCaller(int check_miliseconds = 500)
        {
            tmr = new Timer();
            tmr.Tick += tmr_Tick;
            tmr.Interval = check_miliseconds;
            tmr.Start();
        }
        #endregion  
        #region event listeners
        void tmr_Tick(object sender, System.EventArgs e)
        {
            if (!need_update)
                return;
            // A null or empty id clears the pending request without raising the event. The
            // request is taken before the event runs, so an id set meanwhile waits for the next tick.
            need_update = false;
            string id = System.Threading.Interlocked.Exchange(ref call_event_id, null);
            if (CallEvent != null && !string.IsNullOrEmpty(id))
                CallEvent(id);
        }
        #endregion
        #region methods
        /// <summary>
        /// Nastavi, ze se ma z hlavniho threadu zavolat dany event.
        /// </summary>
        /// <param name="id"></param>
        public void CallThisEvent(string id)
        {
            // Only the last id set before a tick is raised. Earlier ones are overwritten.
            call_event_id = id;
            need_update = true;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            tmr.Stop();
            tmr.Dispose();
            tmr = null;
        }

        #endregion

    }
}
