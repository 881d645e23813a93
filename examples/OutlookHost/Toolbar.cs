// Office's side of the Outlook 2007 toolbar (examples/OutlookHost): the explorer's command bars,
// where the add-in puts its toolbar on Outlook 2007, printed, clicked and dragged as a user would.
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Toolbar
    {
        /// <summary>toolbar: prints each toolbar, its position and its buttons | toolbar click N:
        /// clicks the N-th button (from 1) unless it is disabled | toolbar move POSITION LEFT TOP
        /// ROW: drags the toolbar there (POSITION: an MsoBarPosition number).</summary>
        public static void Perform(Outlook.Application outlook, Queue<string> actions)
        {
            string what = actions.Count > 0 && (actions.Peek() == "click" || actions.Peek() == "move") ? actions.Dequeue() : "print";
            foreach (dynamic bar in (CommandBars)outlook.ActiveExplorer().CommandBars)
            {
                if (what == "move")
                {
                    bar.Position = (dynamic)Enum.ToObject(((object)bar.Position).GetType(), int.Parse(actions.Dequeue()));
                    bar.Left = int.Parse(actions.Dequeue());
                    bar.Top = int.Parse(actions.Dequeue());
                    bar.RowIndex = int.Parse(actions.Dequeue());
                    return;
                }
                var buttons = new List<OfficeCommandBarButton>();
                foreach (OfficeCommandBarButton button in bar.Controls) buttons.Add(button);
                if (what == "click")
                {
                    var button = buttons[int.Parse(actions.Dequeue()) - 1];
                    if (button.Enabled) button.Execute();
                    else Console.WriteLine("  not clickable (disabled)");
                    return;
                }
                Console.WriteLine("  {0}: position={1} left={2} top={3} row={4} visible={5}", bar.Name, bar.Position, bar.Left, bar.Top, bar.RowIndex, bar.Visible);
                for (int i = 0; i < buttons.Count; i++)
                    Console.WriteLine("  {0}: caption=\"{1}\" enabled={2} tooltip=\"{3}\"", i + 1, buttons[i].Caption, buttons[i].Enabled, buttons[i].TooltipText);
            }
        }
    }
}
