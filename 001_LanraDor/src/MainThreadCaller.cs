using System;
using System.Windows.Forms;

namespace LanraDor
{
    /// <summary>
    /// Polls on a WinForms timer, so CallEvent runs on the thread that created this object; create
    /// it on the UI thread.
    /// </summary>
    public class MainThreadCaller : IDisposable
    {
        System.Windows.Forms.Timer tmr;
        volatile bool need_update;
        string call_event_id;
        /// <summary>
        /// eventove funckce pro vyvolani metody v MainThreadu
        /// </summary>
        public CallEventDelegate CallEvent;
        public delegate void CallEventDelegate(string event_id);


        public MainThreadCaller(int check_miliseconds = 500)
        {
            tmr = new System.Windows.Forms.Timer();
            tmr.Tick += new EventHandler(tmr_Tick);
            tmr.Interval = check_miliseconds;
            tmr.Start();
        }

        void tmr_Tick(object sender, EventArgs e)
        {
            if (need_update == false)
                return;

            // Only the latest id set between two ticks is delivered; earlier ones are overwritten.
            // The request is taken before the event runs, so an id set meanwhile waits for the
            // next tick.
            need_update = false;
            string id = System.Threading.Interlocked.Exchange(ref call_event_id, null);
            if (CallEvent != null && string.IsNullOrEmpty(id) == false)
                CallEvent(id);
        }
        /// <summary>
        /// pokud vlakno potrebuje zmenit nejakou hodnotu v gui, doporuci id, ktery se ma na glavnim vlaknu provest
        /// a to jejm vyvolanim eventu, ktery se pak provede bezpecne
        /// </summary>
        /// <param name="id"></param>
        public void CallThisEvent(string id)
        {
            // May be called from any thread; the id waits until the next tick, up to
            // check_miliseconds later (500 ms by default).
            call_event_id = id;
            need_update = true;
        }

        public void Dispose()
        {
            tmr.Stop();
            tmr.Dispose();
            tmr = null;
        }
    }
}
