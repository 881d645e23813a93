// Stand-in for the Outlook object model (Microsoft.Office.Interop.Outlook): the explorer window
// with its selection, and the inspector windows that show one mail each.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public delegate void InspectorEvents_10_CloseEventHandler();
    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
    }

    public class Explorer : ExplorerEvents_10_Event
    {
        private MAPIFolder currentFolder;
        private readonly List<object> selected = new List<object>();

        internal Explorer(MAPIFolder folder) { currentFolder = folder; }

        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;
        /// <summary>The Office command bars of this window (Outlook 2007); the host supplies them.</summary>
        public dynamic CommandBars { get; set; }
        public Selection Selection { get { return new Selection(selected); } }

        /// <summary>Switching folders clears the selection.</summary>
        public MAPIFolder CurrentFolder
        {
            get { return currentFolder; }
            set { currentFolder = value; ClearSelection(); }
        }

        public void AddToSelection(object Item)
        {
            selected.Add(Item);
            SelectionChange?.Invoke();
        }

        public void ClearSelection()
        {
            selected.Clear();
            SelectionChange?.Invoke();
        }
    }

    public class Selection : IEnumerable
    {
        private readonly object[] list;
        internal Selection(List<object> items) { list = items.ToArray(); }
        public int Count { get { return list.Length; } }
        public dynamic this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public interface _Inspector
    {
        dynamic CurrentItem { get; }
        void Close(OlInspectorClose SaveMode);
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_CloseEventHandler Close;
    }

    public class Inspector : _Inspector, InspectorEvents_10_Event
    {
        private readonly MailItem item;
        private InspectorEvents_10_CloseEventHandler close;

        internal Inspector(MailItem item) { this.item = item; }

        public dynamic CurrentItem { get { return item; } }
        internal bool Shown;

        /// <summary>
        /// Modal is ignored, so the window never blocks; in Outlook, Display(true) shows the item
        /// modally.
        /// </summary>
        public void Display(object Modal = null) { item.Display(); }

        /// <summary>Raises Close while the window is still open (once shown), then removes it; olSave
        /// and olPromptForSave save an unsent mail first.</summary>
        public void Close(OlInspectorClose SaveMode)
        {
            // olPromptForSave saves here without asking, where Outlook asks the user first.
            if (SaveMode != OlInspectorClose.olDiscard && !item.Sent) item.Save();
            if (Shown) close?.Invoke();
            item.Session.Application.Inspectors.Remove(this);
            item.inspector = null;
        }

        event InspectorEvents_10_CloseEventHandler InspectorEvents_10_Event.Close
        {
            add { close += value; }
            remove { close -= value; }
        }
    }

    public class Inspectors : IEnumerable
    {
        private readonly List<Inspector> list = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;
        public int Count { get { return list.Count; } }
        public Inspector this[object Index] { get { return list[(int)Index - 1]; } }
        public IEnumerator GetEnumerator() { return list.ToArray().GetEnumerator(); }

        internal void Add(Inspector inspector)
        {
            list.Add(inspector);
            NewInspector?.Invoke(inspector);
        }

        internal void Activate(Inspector inspector)
        {
            list.Remove(inspector);
            list.Add(inspector);
        }

        internal void Remove(Inspector inspector) { list.Remove(inspector); }
    }
}
