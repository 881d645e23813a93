/*
 * Wraps one WinForms ListView and builds its columns and rows from simple definitions.
 * CreateColumns parses a "Name:width" list, puts a zero-width placeholder column at index 0 and
 * records each column's size in col_sizes_perc. UpdateWidthAuto, SaveColumnsWidths and
 * RestoreColumnsWidths read and rewrite that list to resize columns or move widths through
 * comma-separated strings. Rows are built in addItemCore, which uses either one-shot row settings
 * (cleared after every row) or per-column styles set through SetColumnBold/ForeColor/BackColor.
 * SortListView installs one of three comparers, guessing the data type from the first non-empty
 * cell when asked to autodetect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using RenroLor;

namespace MelroNix
{
    /// <summary>
    /// Kniznice prace s formami
    /// </summary>
    public class NLListViewCreator
    {
         /// <summary>
         /// Added to lv.Width before any percentage is turned into pixels, so the default shrinks
         /// the base by 20: a 420 px list view and 50% give (420 - 20) * 50 / 100 = 200 px.
         /// </summary>
         public int PercentComputeSizeRepair = -20;
        /// <summary>
        /// Pixel width for columns whose definition gives no usable width.
        /// </summary>
        public int DEFAULT_COL_WIDTH = 100;

        /// <summary>
        /// If still null when the first row is added, addItemCore fills it from lv.Font. It is also
        /// the base for boldRowFont.
        /// </summary>
        public Font DefaultRowFont;
        /// <summary>
        /// One-shot setting for the next added row only; addItemCore clears it after building that
        /// row.
        /// </summary>
        public bool RowFontBold; 
        /// <summary>
        /// One-shot font for the next row, used only when no column styles are active, and cleared
        /// after each row.
        /// </summary>
        public Font RowFont;         
        /// <summary>
        /// Used as the row or cell colour whenever no row or column colour is set.
        /// </summary>
        public Color DefaultBackgroundColor = SystemColors.Window;
        public Color DefaultForegroundColor = SystemColors.WindowText;
        /// <summary>
        /// Transparent marks "not set" for both row colours; addItemCore resets them to Transparent
        /// after each row, so they must be set again before every AddRow.
        /// </summary>
        public Color RowBackgroundColor = Color.Transparent;
        public Color RowForegroudColor = Color.Transparent;
        /// <summary>
        /// Only AddRow stores a result here; addItemCore nulls it at its start, so the AddRowItem
        /// and AddRowItemFirst overloads leave it null.
        /// </summary>
        public ListViewItem LastAddedItem = null; // Posledni pridana polozka
        
        public bool ShowException = true;
        /// <summary>
        /// Overwritten by every CreateColumns call with the separators it was given.
        /// </summary>
        public char SeparatorColumns = ',';
        public char SeparatorWitdh = ':';

        /// <summary>
        /// May be null; most methods check for that and return false or null.
        /// </summary>
        private ListView lv;
        /// <summary>
        /// One entry per list view column, with index 0 for the zero-width placeholder column. A
        /// positive value is a percentage of the list view width, a negative one a pixel width.
        /// </summary>
        private List<int> col_sizes_perc = new List<int>();
        /// <summary>
        /// Copy of col_sizes_perc taken at the end of CreateColumns; ResetColumnsWidths copies it
        /// back.
        /// </summary>
        private List<int> col_sizes_perc_default = new List<int>();

        /// <summary>
        /// Built once from DefaultRowFont on the first added row and not rebuilt when
        /// DefaultRowFont changes later.
        /// </summary>
        private Font boldRowFont;
        /// <summary>
        /// Record whether the previous row got a special font, so the next plain row is explicitly
        /// switched back to DefaultRowFont.
        /// </summary>
        private bool font_bold_set = false;
        private bool font_set = false;
        /// <summary>
        /// Indexed by list view column, placeholder included; checkColumnStyles keeps the length
        /// equal to lv.Columns.Count.
        /// </summary>
        private bool[] apply_cols_bolds;
        private Color[] apply_cols_backcolors;
        private Color[] apply_cols_forecolors;
        /// <summary>
        /// Set by any SetColumn* call and cleared by ResetColumnsStyles; while set, addItemCore
        /// styles each sub item instead of the whole row.
        /// </summary>
        private bool useColumnsStyles = false;

        /// <summary>
        /// Create listview with normal horizontal line.
        /// </summary>
        /// <param name="lv"></param>
        public NLListViewCreator(ListView lv)
        {
            this.lv = lv;
            // Clears any rows the list view already holds.
            this.ResetItems();
            this.SetDefaultSettings();
        }

        /// <summary>
        /// Details view is needed for columns to show. The other settings select whole rows, make
        /// headers clickable and keep the selection visible when focus leaves.
        /// </summary>
        public void SetDefaultSettings()
        {
            if (lv == null) return;
            lv.FullRowSelect = true;
            lv.HeaderStyle = ColumnHeaderStyle.Clickable;
            lv.HideSelection = false;
            lv.View = View.Details;
        }

        /// <summary>
        /// Properties contain ListView
        /// </summary>
        public ListView GetListView
        {
            get { return lv; }
        }

        /// <summary>
        /// Before CreateColumns the default list is empty, so this clears the sizes and
        /// UpdateWidthAuto then returns false.
        /// </summary>
        public void ResetColumnsWidths()
        {
            if (this.col_sizes_perc_default == null) return;
            if (this.col_sizes_perc == null) col_sizes_perc = new List<int>();
            col_sizes_perc.Clear();
            col_sizes_perc.AddRange(col_sizes_perc_default);
            UpdateWidthAuto();
        }

        /// <summary>
        /// Returns false when there are no columns, no recorded sizes or no positive entry, so an
        /// all-pixel layout is never touched. Otherwise it sizes columns up to the shorter of the
        /// two counts. With lv.Width 520: entry 25 gives (520 - 20) * 25 / 100 = 125 px, entry -80
        /// gives 80 px and the placeholder's 0 gives 0 px.
        /// </summary>
        public bool UpdateWidthAuto()
        {
            if (lv == null || lv.Columns.Count == 0) return false; // nie je co updatovat / vypocitavat 
            if (this.col_sizes_perc == null || this.col_sizes_perc.Count == 0) return false; // nie je ani co update
            int had_perc = 0;
            for (int i = 0; i < col_sizes_perc.Count; i++)
                if (col_sizes_perc[i] > 0) had_perc++;
            if (had_perc <= 0) return false;
            int x;
            for (int i = 0; i < lv.Columns.Count; i++)
            {
                if (i >= col_sizes_perc.Count) break;
                x = col_sizes_perc[i];
                if (x < 0) x = -x; // sirka v pixeloch
                else x = (int)((float)(lv.Width + PercentComputeSizeRepair) * x / 100f);
                lv.Columns[i].Width = x;
            }
            return true;
        }


        /// <summary>
        /// Restore widths from registry or settings.... parameters in the working object
        /// </summary>
        /// <param name="name"></param>
        /// <param name="folderName"></param>
        /// <returns></returns>
        public bool RestoreColumnsWidthsFromRegs(string name, string folderName)
        {
            // An empty or missing stored string returns false without changing any width.
            string sizes = WellemexRegistry.GetListViewCols(name, folderName);
            if (string.IsNullOrEmpty(sizes)) return false;
            return RestoreColumnsWidths(sizes);
        }

        /// <summary>
        /// Expects a string like SaveColumnsWidths produces, e.g. "0,30,70", which sets entries 1
        /// and 2 to 30 and 70 percent. Entry 0 (the placeholder) is skipped, as is any entry
        /// NLConvs.PInt returns below zero (-1 is the default passed in). Every accepted value is a
        /// percentage, so restored pixel columns become percentage columns. More entries than
        /// recorded sizes make the indexer throw; earlier entries stay written, UpdateWidthAuto is
        /// skipped and false is returned.
        /// </summary>
        public bool RestoreColumnsWidths(string stringCols)
        {
            if (string.IsNullOrEmpty(stringCols)) return false;
            try
            {
                string[] cols_wdiths = stringCols.Split(',');
                for (int i = 1; i < cols_wdiths.Length; i++)
                {
                    int perc = NLConvs.PInt(cols_wdiths[i], -1);
                    if (perc < 0) continue;
                    this.col_sizes_perc[i] = perc;
                }
                this.UpdateWidthAuto();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns each column's current pixel width into a truncated percentage of lv.Width and
        /// writes it back into col_sizes_perc, so pixel columns become percentages here too. With
        /// lv.Width 500, a 120 px column saves as 24; restoring it gives (500 - 20) * 24 / 100 =
        /// 115 px, because PercentComputeSizeRepair is applied only on the way back.
        /// </summary>
        public string SaveColumnsWidths()
        {
            float w = lv.Width;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lv.Columns.Count; i++)
            {
                if (i >= this.col_sizes_perc.Count) break;
                int pi = lv.Columns[i].Width;
                pi = (int)((pi / w) * 100);
                this.col_sizes_perc[i] = pi;
                sb.AppendFormat("{0},", pi);
            }
            string wcols = sb.ToString();
            // Drops the trailing comma. With no columns the result is an empty string.
            if (wcols.EndsWith(",")) wcols = wcols.Substring(0, wcols.Length - 1);
            return wcols;
        }


        /// <summary>
        /// Accepts entries such as "Name:120", "Name:30%" or just "Name" (DEFAULT_COL_WIDTH
        /// pixels). It returns true without changes when columns already exist and
        /// removeExistsColumns is false.
        /// </summary>
        public bool CreateColumns(string defineCols, char colSeparator = ',', char widthSeparator = ':', bool removeExistsColumns = false)
        {
            if (lv == null) return false;
            this.SeparatorColumns = colSeparator;
            this.SeparatorWitdh = widthSeparator;
            if (removeExistsColumns) ClearColumns();
            if (lv.Columns.Count > 0) return true;
            if (string.IsNullOrEmpty(defineCols)) return false;
            string[] cols = defineCols.Split(colSeparator);
            if (cols.Length == 0) throw new Exception("NLListViewCreator: CreateColumns#538: Musi byt nejake sloupce ve formatu NazevSloupce:sirka, DalsiSloupec:sirka ...");
            col_sizes_perc = new List<int>();
            // Every row's value 0 goes into column 1, because this zero-width column takes
            // item.Text. That is why every row method requires items.Length == Columns.Count - 1.
            lv.Columns.Add(" ", 0); // null 
            col_sizes_perc.Add(0);
            // Existing rows would not match the new column count.
            lv.Items.Clear();
            string col;
            int x;
            string name;
            int width;
            int width_perc;
            foreach (string c in cols)
            {
                col = c.Trim();
                if (col.Length < 1) continue;
                x = col.IndexOf(widthSeparator);
                name = col;
                width = DEFAULT_COL_WIDTH;
                width_perc = 0;
                if (x != -1)
                {
                    name = col.Substring(0, x).Trim();
                    col = col.Remove(0, x + 1);
                    width = NLConvs.PInt(col, DEFAULT_COL_WIDTH);
                    // For "30%" on a 420 px list view: width_perc 30 and width (420 - 20) * 30 /
                    // 100 = 120 px.
                    if (col.Contains("%"))
                    {
                        col = col.Replace("%", "");
                        width = NLConvs.PInt(col, -1);
                        // If the number before % can't be read, the column starts at
                        // DEFAULT_COL_WIDTH pixels but is recorded as 10%, so the next
                        // UpdateWidthAuto gives it a tenth of the width.
                        if (width == -1)
                        {
                            width = DEFAULT_COL_WIDTH;
                            width_perc = 10;      // lebo -1 nechceme reportovat toto robim kvoli UpdateWidthAuto()  
                        }
                        else
                        {
                            width_perc = width;
                            width = (int)((float)(lv.Width + PercentComputeSizeRepair) * width / 100f);
                        }
                    }
                }
                lv.Columns.Add(name, width); // width plus odsadenie pre fokus
                // A pixel column is kept as its negative width, so UpdateWidthAuto gives it back.
                if (width_perc == 0 && width > 0) width_perc = -width;
                this.col_sizes_perc.Add(width_perc);
            }
            // Snapshot used by ResetColumnsWidths.
            col_sizes_perc_default = new List<int>();
            col_sizes_perc_default.AddRange(col_sizes_perc);
          
            // Resizes the style arrays to the new column count and clears all column styles.
            ResetColumnsStyles(); // reset all custom styles in the columns

            return true;
        }

        /// <summary>
        /// Pripravi polia stylov podla poctu stlpcov
        /// </summary>
        private void checkColumnStyles()
        {
            // A count change reallocates the arrays and so loses every column style; with the same
            // count the styles are kept.
            if (lv == null) return;
            int count = lv.Columns.Count;
            if (apply_cols_bolds == null || apply_cols_bolds.Length != count) apply_cols_bolds = new bool[count];
            if (apply_cols_backcolors == null || apply_cols_backcolors.Length != count) apply_cols_backcolors = new Color[count];
            if (apply_cols_forecolors == null || apply_cols_forecolors.Length != count) apply_cols_forecolors = new Color[count];
        }

        /// <summary>
        /// Vynuluje vsetky styly stlpcov
        /// </summary>
        public void ResetColumnsStyles()
        {
            checkColumnStyles();
            for (int i = 0; i < apply_cols_bolds.Length; i++) apply_cols_bolds[i] = false;
            for (int i = 0; i < apply_cols_backcolors.Length; i++) apply_cols_backcolors[i] = Color.Transparent;
            for (int i = 0; i < apply_cols_forecolors.Length; i++) apply_cols_forecolors[i] = Color.Transparent;
            useColumnsStyles = false;
        }

        /// <summary>
        /// index is the list view column index, so the first data column is 1 and 0 is the
        /// placeholder.
        /// </summary>
        public bool SetColumnBold(int index, bool setBold = true)
        {
            if (lv == null) return false;
            int count = lv.Columns.Count;
            if (index < 0 || index >= count) return false;
            checkColumnStyles();
            apply_cols_bolds[index] = setBold;
            useColumnsStyles = true;
            return true;
        }

        public bool SetColumnForeColor(int index, Color foreColor)
        {
            if (lv == null) return false;
            int count = lv.Columns.Count;
            if (index < 0 || index >= count) return false;
            checkColumnStyles();
            apply_cols_forecolors[index] = foreColor;
            useColumnsStyles = true;
            return true;
        }

        public bool SetColumnBackColor(int index, Color backColor)
        {
            if (lv == null) return false;
            int count = lv.Columns.Count;
            if (index < 0 || index >= count) return false;
            checkColumnStyles();
            apply_cols_backcolors[index] = backColor;
            useColumnsStyles = true;
            return true;
        }

        /// <summary>
        /// Aplikuje styl stlpca na polozku (index je bez prveho prazdneho stlpca)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="lvi"></param>
        /// <returns></returns>
        private bool applyColumnStyle(int index, ListViewItem lvi)
        {
            // Called from addItemCore right after the sub item for value index i is added, so that
            // sub item is the last one.
            if (lvi == null) return false;
            // The styles are kept by list view column, like the sub items: value index + 1.
            ListViewItem.ListViewSubItem sub = lvi.SubItems[++index];
            if (sub == null) return false;

            if (apply_cols_bolds != null && index >= 0 && index < apply_cols_bolds.Length)
            {
                // Unbolded columns get DefaultRowFont explicitly, because each sub item is styled
                // separately.
                if (apply_cols_bolds[index]) sub.Font = boldRowFont;
                else sub.Font = DefaultRowFont;
            }
            if (apply_cols_forecolors != null && index >= 0 && index < apply_cols_forecolors.Length)
            {
                // Transparent means no colour for the column, so the default colour is used.
                if (apply_cols_forecolors[index] != Color.Transparent) sub.ForeColor = apply_cols_forecolors[index];
                else sub.ForeColor = DefaultForegroundColor;
            }
            if (apply_cols_backcolors != null && index >= 0 && index < apply_cols_backcolors.Length)
            {
                if (apply_cols_backcolors[index] != Color.Transparent) sub.BackColor = apply_cols_backcolors[index];
                else sub.BackColor = DefaultBackgroundColor;
            }

            // Without this, WinForms draws every sub item with the item's own font and colours and
            // the per-cell styles would not show.
            lvi.UseItemStyleForSubItems = false;
            // nastavenia riadku maju prednost
            if (RowBackgroundColor != Color.Transparent)
            {
                // Row settings are applied to all sub items present so far, placeholder included,
                // and again on each later call. So when set they win over column colours and
                // fonts, while RowFont itself is never used in this mode.
                for (int i = 0; i < lvi.SubItems.Count; i++) lvi.SubItems[i].BackColor = RowBackgroundColor;
            }
            if (RowForegroudColor != Color.Transparent)
            {
                for (int i = 0; i < lvi.SubItems.Count; i++) lvi.SubItems[i].ForeColor = RowForegroudColor;
            }
            if (RowFontBold)
            {
                for (int i = 0; i < lvi.SubItems.Count; i++) lvi.SubItems[i].Font = boldRowFont;
            }
            return true;
        }

        /// <summary>
        /// Reset and remove already created columns ( for repeat creation puprpose )
        /// </summary>
        /// <returns></returns>
        public bool ResetColumns()
        {
            // Removes columns only; col_sizes_perc and the style arrays stay as they were until
            // the next CreateColumns.
            if (lv == null) return false;
            lv.Columns.Clear();
            return true;
        }

        /// <summary>
        /// Method for reset columns in th object
        /// </summary>
        /// <returns></returns>
        public bool ClearColumns()
        {
            return this.ResetColumns();
        }

        /// <summary>
        /// Vynuluje vsetky polozky (fakticky v prvom sloupci)
        /// </summary>
        public bool ResetItems()
        {
            // Same effect as ClearRows.
            if (lv == null) return false;
            lv.Items.Clear();
            return true;
        }

      
        public bool ClearRows()
        {
            if (lv == null) return false;
            lv.Items.Clear();
            return true;
        }

        public bool AddRow(object tag, params object[] items)
        {
            // False when the list view is null or the value count does not match the data columns.
            this.LastAddedItem = AddRowItem(tag, items);
            return this.LastAddedItem != null;
        }

        /// <summary>
        /// Returns the same instance when given null or an already bold font. Otherwise it makes a
        /// new font of the same family and size with only the Bold style, so italic or underline
        /// are dropped.
        /// </summary>
        public static Font GetFontBold(Font orig)
        {
            if (orig == null) return orig;
            if (orig.Bold) return orig;
            return new Font(orig.FontFamily, orig.Size, FontStyle.Bold);
        }

        /// <summary>
        /// Priamo prida 1 riadok
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        private ListViewItem addItemCore(object tag, params object[] items)
        {
            // Builds the item without adding it; AddRowItem and AddRowItemFirst do the adding.
            this.LastAddedItem = null;
            if (lv == null || items == null) return null;
            // With the placeholder plus 3 data columns, exactly 3 values are needed; any other
            // count returns null.
            if (lv.Columns.Count - 1 != items.Length) return null; // pocet musi sediet nasetko alebo lost synchronized       
            if (this.DefaultRowFont == null) DefaultRowFont = lv.Font;
            if (boldRowFont == null) boldRowFont = NLListViewCreator.GetFontBold(DefaultRowFont);
            // The item's own Text stays empty and fills the placeholder column; values go into
            // SubItems.
            ListViewItem itm = new ListViewItem();
            itm.Tag = tag;

            if (!useColumnsStyles)
            {
                if (this.RowBackgroundColor != Color.Transparent) itm.BackColor = RowBackgroundColor;
                else itm.BackColor = this.DefaultBackgroundColor;
                if (this.RowForegroudColor != Color.Transparent) itm.ForeColor = RowForegroudColor;
                else itm.ForeColor = this.DefaultForegroundColor;

                if (this.RowFont != null)
                {
                    itm.Font = RowFont;
                    this.font_set = true;
                }
                else
                {
                    // Only a row after a RowFont row is switched back explicitly; otherwise the
                    // item keeps its default font.
                    if (this.font_set) itm.Font = this.DefaultRowFont;
                    this.font_set = false;
                }

                // Runs after the RowFont step, so RowFontBold wins when both are set.
                if (this.RowFontBold)
                {
                    itm.Font = boldRowFont;
                    this.font_bold_set = true;
                }
                else
                {
                    if (this.font_bold_set) itm.Font = DefaultRowFont;
                    this.font_bold_set = false;
                }
            }

            for (int i = 0; i < items.Length; i++)
            {
                itm.SubItems.Add(NLConvs.PString(items[i]));
                if (useColumnsStyles) applyColumnStyle(i, itm);
            }

            // Clears the one-shot row settings whether or not column styles were used.
            this.RowBackgroundColor = Color.Transparent;
            this.RowForegroudColor = Color.Transparent;
            this.RowFontBold = false;
            this.RowFont = null;

            return itm;
        }

        /// <summary>
        /// Pre serializaciu - prida 1 riadok a vrati odkaz naidne
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public ListViewItem AddRowItem(object tag, params object[] items)
        {
            ListViewItem its = addItemCore(tag, items);
            if (its == null) return null;
            // Appends the item built above; LastAddedItem stays null on this path.
            AddRowItem(its);
            return its;
        }




        /// <summary>
        /// Prida item do listView
        /// </summary>
        /// <param name="lvi"></param>
        public bool AddRowItem(ListViewItem lvi)
        {
            if (lvi == null) return false; 
            lv.Items.Add(lvi);
            return true;
        }

        /// <summary>
        /// Prida 1 riadok na prve miesto
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public ListViewItem AddRowItemFirst(object tag, params object[] items)
        {
            // Builds the row like AddRowItem but inserts it at index 0.
            ListViewItem its = addItemCore(tag, items);
            if (its == null) return null;
            AddRowItemFirst(its);
            return its;
        }

        /// <summary>
        /// Pridanie nejakeho Itemu na prve miesto
        /// </summary>
        /// <param name="lvi"></param>
        /// <returns></returns>
        public bool AddRowItemFirst(ListViewItem lvi)
        {
            if (lvi == null) return false;
            lv.Items.Insert(0, lvi);
            return true;
        }


        /// <summary>
        /// Updates 
        /// </summary>
        /// <param name="lvi"></param>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public ListViewItem UpdateRowItem(ListViewItem lvi, object tag, params object[] items)
        {
            // Finds the row by reference; an item not in this list view gives null.
            if (lvi == null) return null;
            int r = lv.Items.IndexOf(lvi);
            if (r < 0) return null;
            return UpdateRowItem(r, tag, items);
        }

        /// <summary>
        /// Updatuje udany row.. zachova sa tag?
        /// </summary>
        /// <param name="row"></param>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        /// <returns>lvi - vrati na potenc. dalsiu editaciu</returns>
        public ListViewItem UpdateRowItem(int row, object tag, params object[] items)
        {
            // Replaces the tag and cell texts of an existing row in place with the same count
            // check as addItemCore. It applies no row or column styles and leaves the one-shot row
            // settings alone.
            if (lv == null || items == null) return null;
            if (row < 0 || row >= lv.Items.Count) return null;
            if (lv.Columns.Count - 1 != items.Length) return null; // pocet musi sediet nasetko alebo lost synchronized     
            ListViewItem itm = lv.Items[row];
            if (itm == null) itm = new ListViewItem();
            itm.Tag = tag;
            itm.SubItems.Clear();
            for (int i = 0; i < items.Length; i++)
            {
                itm.SubItems.Add(NLConvs.PString(items[i]));
            }
            return itm;
        }

        /// <summary>
        /// Nahradi jednu polozku inou - podla find_lvi
        /// </summary>
        /// <param name="find_lvi"></param>
        /// <param name="new_lvi"></param>
        public bool UpdateRowItem(ListViewItem find_lvi, ListViewItem new_lvi)
        {
            // Puts new_lvi at the position of find_lvi; false if either is null or find_lvi is not
            // in the list.
            if (find_lvi == null || new_lvi == null) return false;
            int r = lv.Items.IndexOf(find_lvi);
            if (r < 0) return false;
            lv.Items[r] = new_lvi;
            return true;
        }

        /// <summary>
        /// Nevklada to (add row),
        /// Prave Vytvori list view item ale neprida to row ale pojde to cez list view item
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public ListViewItem CreateRowItem(object tag, params object[] items)
        {
            // Same value check and cell filling as addItemCore, but with no styling, no
            // LastAddedItem change and no reset of row settings. The item is not added to the list
            // view.
            ListViewItem myind;
            if (lv == null || items == null) return null;
            if (lv.Columns.Count - 1 != items.Length) return null; // pocet musi sediet nasetko alebo lost synchronized       
            myind = new ListViewItem();
            myind.Tag = tag;
            for (int i = 0; i < items.Length; i++)
            {
                myind.SubItems.Add(NLConvs.PString(items[i]));
            }
            return myind;
        }


        /// <summary>
        /// Oznaci LVI ako vybrany
        /// </summary>
        /// <param name="index"></param>
        public bool MarkItemAsSelected(int index)
        {
            // Deselects items one by one until it reaches index, selects that one and returns
            // true. Items after index keep their selection. An out-of-range index leaves every
            // item deselected and returns false.
            if (lv == null) return false;
            for (int i = 0; i < lv.Items.Count; i++)
            {
                if (lv.Items[i] == null) continue;
                lv.Items[i].Selected = false;
                if (i == index)
                {
                    lv.Items[i].Selected = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns TAG item som of type object or null - Vrati tag oznaceneho aktivneho riadku daneho ListView, 
        /// alebo samotny oznaceny riadok
        /// </summary>
        /// <param name="returnTag"></param>
        /// <returns></returns>
        public object GetSelectedItem( bool returnTag = true)
        {
            // Uses only the first selected item; returns that item or its Tag, or null when
            // nothing is selected.
            if (lv == null || lv.SelectedItems.Count == 0) return null;
            if (lv.SelectedItems[0] == null) return null;
            if (!returnTag) return lv.SelectedItems[0];
            return lv.SelectedItems[0].Tag;
        }


        /// <summary>
        /// Utriedenie so stl NLSortAbleListView, 
        /// </summary>
        /// <param name="column">Column start 0..N</param>
        /// <param name="sortBy"></param>
        /// <param name="sortDescending"></param>
        /// <param name="autoSortSwap"></param>
        public void SortListView(int column, SortDataTypes sortBy, bool sortDescending, bool autoSortSwap)
        {
            // column indexes sub items, so 0 is the empty placeholder and data starts at 1.
            if (lv == null) return;
            // Swapping flips the current order and ignores sortDescending; from None it goes to
            // Ascending.
            if (autoSortSwap)
            {
                if (lv.Sorting == SortOrder.Ascending) lv.Sorting = SortOrder.Descending;
                else lv.Sorting = SortOrder.Ascending;
            }
            else
            {
                if (sortDescending) lv.Sorting = SortOrder.Descending;
                else lv.Sorting = SortOrder.Ascending;
            }
            // The sort order is stored even when there are no rows to sort.
            if (lv.Items == null || lv.Items.Count == 0) return;

            // The type is guessed from the first non-empty cell in item order. If all cells are
            // empty the sample stays empty, and the date, then number, tests run on that.
            if (sortBy == SortDataTypes.Autodetect)
            {
                string sample = string.Empty;
                string actl = string.Empty;
                foreach (ListViewItem lvi in lv.Items)
                {
                    actl = lvi.SubItems[column].Text.ToString();
                    if (!string.IsNullOrEmpty(actl))
                    {
                        sample = actl;
                        break;
                    }
                }
                bool needFinish = false;
                // test na datum
                if (!needFinish)
                {
                    try
                    {
                        // The date test comes first, so a value read as both a date and a number
                        // sorts as a date.
                        DateTime dt = NLConvs.PDateTime(sample, DateTime.MinValue);
                        if (dt != DateTime.MinValue)
                        {
                            sortBy = SortDataTypes.DateTime;
                            needFinish = true;
                        }
                    }
                    catch
                    {
                    }
                }
                // test na cisla
                if (!needFinish)
                {
                    try
                    {
                        // -1 marks "not a number" here, matching the default passed to PDecimal;
                        // GetNumberFromStr is tried as a second chance.
                        Decimal dz = NLConvs.PDecimal(sample, -1M);
                        if (dz == -1)
                        {
                            float fl = NLConvs.GetNumberFromStr(sample, true, float.MinValue);
                            if (fl != float.MinValue) dz = (decimal)fl;
                        }
                        if (dz != -1)
                        {
                            sortBy = SortDataTypes.Decimal;
                            needFinish = true;
                        }
                    }
                    catch
                    {
                    }
                }
                // inak to padne na string
                if (!needFinish)
                {
                    sortBy = SortDataTypes.String;
                }
            }

            // sortuj uz s opravenym typom stlpca
            switch (sortBy)
            {
                // Setting ListViewItemSorter makes the list view sort at once. The comparer takes
                // the direction now, from lv.Sorting set above.
                case SortDataTypes.Decimal: lv.ListViewItemSorter = new ListDecimalComparer(column, lv.Sorting); break;
                case SortDataTypes.DateTime: lv.ListViewItemSorter = new ListDateTimeComparer(column, lv.Sorting); break;
                case SortDataTypes.String: lv.ListViewItemSorter = new ListStringComparer(column, lv.Sorting); break;
            }
        }

        /// <summary>
        /// Sorter ako String
        /// </summary>
        private class ListStringComparer : System.Collections.IComparer
        {
            private int col;
            private int desc = 1;
            public ListStringComparer(int column, System.Windows.Forms.SortOrder sort)
            {
                col = column;
                desc = 1;
                if (sort == System.Windows.Forms.SortOrder.Descending) desc = -1;
            }
            public int Compare(object x, object y)
            {
                // Culture-aware string comparison; desc -1 reverses it for descending order.
                return desc * String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
            }
        }

        /// <summary>
        /// Sorter ako Decimal
        /// </summary>
        private class ListDecimalComparer : System.Collections.IComparer
        {
            private int col;
            private int desc = 1;
            public ListDecimalComparer(int column, System.Windows.Forms.SortOrder sort)
            {
                col = column;
                desc = 1;
                if (sort == System.Windows.Forms.SortOrder.Descending) desc = -1;
            }
            public int Compare(object x, object y)
            {
                // Cells PDecimal can't read come back as -1 and sort together with a real -1.
                decimal dx = NLConvs.PDecimal(((ListViewItem)x).SubItems[col].Text, -1);
                decimal dy = NLConvs.PDecimal(((ListViewItem)y).SubItems[col].Text, -1);
                return desc * Decimal.Compare(dx, dy);
            }
        }

        /// <summary>
        /// Sorter ako DateTime
        /// </summary>
        private class ListDateTimeComparer : System.Collections.IComparer
        {
            private int col;
            private int desc = 1;
            public ListDateTimeComparer(int column, System.Windows.Forms.SortOrder sort)
            {
                col = column;
                desc = 1;
                if (sort == System.Windows.Forms.SortOrder.Descending) desc = -1;
            }
            public int Compare(object x, object y)
            {
                // Unreadable dates become DateTime.MinValue and sort first in ascending order.
                DateTime dx = NLConvs.PDateTime(((ListViewItem)x).SubItems[col].Text, DateTime.MinValue);
                DateTime dy = NLConvs.PDateTime(((ListViewItem)y).SubItems[col].Text, DateTime.MinValue);
                return desc * DateTime.Compare(dx, dy);
            }
        }
        /// <summary>
        /// Autodetect is turned into one of the other three values inside SortListView before a
        /// comparer is picked.
        /// </summary>
        public enum SortDataTypes { Autodetect, String, Decimal, DateTime }

    }
}
