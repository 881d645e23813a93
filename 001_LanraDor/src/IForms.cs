/*
 * Contracts for hosted form content: a button panel chosen by an integer, and a content panel with
 * a name, refresh and close hooks and a continue event.
 */
using System;
using System.Windows.Forms;

namespace LanraDor
{
    public interface IButtons
    {
        Panel GetButtons
        {
            get;
        }
        void SetButtons(int buttonPanel);
    }

    public interface IFormPanel
    {
        Panel GetPanel
        {
            get;
        }
        string GetFormName
        {
            get;
        }
        void UpdateMe();
        void ClosingMe();

        event EventHandler OnContinue;
    }
}
