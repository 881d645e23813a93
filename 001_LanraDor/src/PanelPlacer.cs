/*
 * Stacks a set of controls vertically in list order, keeping each one's horizontal position and
 * leaving a fixed gap between them. The list is a snapshot taken at construction.
 * MoveControlToLast reorders the parent's children and takes the snapshot again, so the moved
 * control ends up at the bottom on the next arrangement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanraDor
{
    public class PanelPlacer
    {
        List<System.Windows.Forms.Control> ctrls;

        public PanelPlacer(params System.Windows.Forms.Control[] ctrls)
        {
            this.ctrls = new List<System.Windows.Forms.Control>();

            this.ctrls.AddRange(ctrls);
            
        }
        public PanelPlacer(System.Windows.Forms.Control.ControlCollection collection)
        {
            ctrls = new List<System.Windows.Forms.Control>();
            ctrls.AddRange(collection.Cast<System.Windows.Forms.Control>().ToList());
        }
        public void AutoArrange(int autoStartY = 12, int autoVerticalSpace = 16, bool apply_to_hidden = false)
        {
            if (ctrls == null || ctrls.Count == 0)
                return;

            int y = autoStartY;
            // The stack starts at the smallest Top in the list, hidden controls included. Example:
            // tops 40 and 100, heights 30 and 50 and a gap of 16 place them at 40 and 86.
            y = ctrls.Min(s => s.Top);
            ctrls.ForEach(s => s.SuspendLayout());
            for (int i = 0; i < ctrls.Count; i++)
            {
                System.Windows.Forms.Control con = ctrls[i];
                if(con == null)
                    continue;
                // Skipped controls take no space in the stack.
                if(con.Visible==false && apply_to_hidden == false)
                    continue;
                
                con.Location = new System.Drawing.Point(con.Left, y);
                y += con.Height;
                y += autoVerticalSpace;
            }
            ctrls.ForEach(s => s.ResumeLayout());
        }

        public bool MoveControlToLast(System.Windows.Forms.Control parent ,System.Windows.Forms.Control ctrlToLast, bool autoArrange, int autoVerticalSpace = 16)
        {
            if (parent == null || ctrlToLast == null)
                return false;

            System.Windows.Forms.Control.ControlCollection collection = parent.Controls;
            // With fewer than two children there is nothing to reorder, and the call reports
            // success.
            if (collection.Count < 2)
                return true;
            int index = collection.IndexOf(ctrlToLast);
            if (index < 0)
                return false;

            // Removing the control and adding it again puts it at the end of the parent's
            // collection.
            collection.Remove(ctrlToLast);
            collection.Add(ctrlToLast);
            ctrls.Clear();
            ctrls.AddRange(collection.Cast<System.Windows.Forms.Control>().ToList());
            if (autoArrange)
            {
                AutoArrange(autoVerticalSpace: autoVerticalSpace);
            }
            return true;
        }
    }
}
