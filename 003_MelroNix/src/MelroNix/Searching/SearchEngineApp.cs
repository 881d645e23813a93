namespace MelroNix.Searching
{
    using System;

    /// <summary>
    /// Hands a hit chosen in the search window on to the add-in (OutlookManager opens it); the
    /// FoundItem is the sender of OnEmailSelected.
    /// </summary>
    public class SearchEngineApp
    {
        private static SearchEngineApp instance;

        public static SearchEngineApp Instance
        {
            get
            {
                if (instance == null)
                    instance = new SearchEngineApp();
                return instance;
            }
        }

        public event EventHandler OnEmailSelected;

        public void CallOnEmailSelected(FoundItem item)
        {
            if (OnEmailSelected != null)
                OnEmailSelected(item, EventArgs.Empty);
        }
    }
}
