using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace BrimeVel
{
    /// <summary>
    /// Main window: shows the sheet in a grid of columns A to Z and rows 1 to 50, and turns edits,
    /// colour choices and menu clicks into calls on the Spreadsheet.
    /// </summary>
    public class MainForm : Form
    {
        private Spreadsheet m_sheet = new Spreadsheet(50, 26);
        private DataGridView m_grid = new DataGridView();
        private ToolStripMenuItem m_undoItem = new ToolStripMenuItem();
        private ToolStripMenuItem m_redoItem = new ToolStripMenuItem();

        public MainForm()
        {
            Text = "Spreadsheet";
            Size = new Size(900, 600);
            m_grid.Dock = DockStyle.Fill;
            m_grid.AllowUserToAddRows = false;
            m_grid.RowHeadersWidth = 50;
            for (char c = 'A'; c <= 'Z'; c++)
            {
                m_grid.Columns.Add(c.ToString(), c.ToString());
            }
            m_grid.Rows.Add(50);
            for (int i = 0; i < 50; i++)
            {
                m_grid.Rows[i].HeaderCell.Value = (i + 1).ToString();
            }
            m_grid.EditingControlShowing += GridEditingControlShowing;
            m_grid.CellEndEdit += GridCellEndEdit;
            m_sheet.PropertyChanged += SheetPropertyChanged;

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Save", null, SaveClick);
            file.DropDownItems.Add("Load", null, LoadClick);
            ToolStripMenuItem edit = new ToolStripMenuItem("Edit");
            edit.DropDownItems.Add(m_undoItem);
            edit.DropDownItems.Add(m_redoItem);
            edit.DropDownOpening += EditOpening;
            m_undoItem.Click += (sender, e) => m_sheet.Undo();
            m_redoItem.Click += (sender, e) => m_sheet.Redo();
            ToolStripMenuItem cell = new ToolStripMenuItem("Cell");
            cell.DropDownItems.Add("Change background color", null, BGColorClick);
            menu.Items.AddRange(new ToolStripItem[] { file, edit, cell });

            Controls.Add(m_grid);
            Controls.Add(menu);
            MainMenuStrip = menu;
        }

        /// <summary>
        /// Shows a cell's new value or background colour; colour 0 means never coloured.
        /// </summary>
        void SheetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Cell cell = (Cell)sender;
            DataGridViewCell gridCell = m_grid[cell.ColIndex, cell.RowIndex];
            if (e.PropertyName == "Value")
            {
                gridCell.Value = cell.Value;
            }
            else if (e.PropertyName == "BGColor")
            {
                gridCell.Style.BackColor = cell.BGColor == 0 ? Color.Empty : Color.FromArgb(cell.BGColor);
            }
        }

        /// <summary>
        /// Shows the cell's text, such as a formula, while it is edited; the grid cell keeps its
        /// value, so a cancelled edit shows the value again.
        /// </summary>
        void GridEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            e.Control.Text = m_sheet.getCell(m_grid.CurrentCell.RowIndex, m_grid.CurrentCell.ColumnIndex).Text;
        }

        /// <summary>
        /// Records a changed text as one undo step; the sheet gets empty texts, never null, so a
        /// cleared or undone cell stays blank.
        /// </summary>
        void GridCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            Cell cell = m_sheet.getCell(e.RowIndex, e.ColumnIndex);
            string oldText = cell.Text ?? "";
            string newText = Convert.ToString(m_grid[e.ColumnIndex, e.RowIndex].Value);
            if (newText != oldText)
            {
                m_sheet.AddUndo(cell, oldText, "Text");
                cell.Text = newText;
                m_sheet.FinalizeAction();
                m_sheet.ClearRedo();
            }
            m_grid[e.ColumnIndex, e.RowIndex].Value = cell.Value;
        }

        void EditOpening(object sender, EventArgs e)
        {
            m_undoItem.Text = "Undo " + m_sheet.NextUndoCmd;
            m_undoItem.Enabled = m_sheet.NextUndoCmd != "";
            m_redoItem.Text = "Redo " + m_sheet.NextRedoCmd;
            m_redoItem.Enabled = m_sheet.NextRedoCmd != "";
        }

        /// <summary>
        /// Colours every selected cell as one undo step; with none selected there is no step, as
        /// the sheet cannot name an empty one.
        /// </summary>
        void BGColorClick(object sender, EventArgs e)
        {
            ColorDialog dialog = new ColorDialog();
            if (dialog.ShowDialog() == DialogResult.OK && m_grid.SelectedCells.Count > 0)
            {
                foreach (DataGridViewCell gridCell in m_grid.SelectedCells)
                {
                    Cell cell = m_sheet.getCell(gridCell.RowIndex, gridCell.ColumnIndex);
                    m_sheet.AddUndo(cell, cell.BGColor, "BGColor");
                    cell.BGColor = dialog.Color.ToArgb();
                }
                m_sheet.FinalizeAction();
                m_sheet.ClearRedo();
            }
        }

        void SaveClick(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "XML files (*.xml)|*.xml";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    m_sheet.save(stream);
                }
            }
        }

        /// <summary>
        /// Clears the sheet and the grid, then reads the chosen file into them.
        /// </summary>
        void LoadClick(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "XML files (*.xml)|*.xml";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                m_sheet.Clear();
                foreach (DataGridViewRow row in m_grid.Rows)
                {
                    foreach (DataGridViewCell gridCell in row.Cells)
                    {
                        gridCell.Value = null;
                        gridCell.Style.BackColor = Color.Empty;
                    }
                }
                using (FileStream stream = new FileStream(dialog.FileName, FileMode.Open))
                {
                    m_sheet.load(stream);
                }
            }
        }
    }
}
