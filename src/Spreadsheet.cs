/*
 * Holds a grid of cells, keeps each cell's shown value in step with its text, and records undoable
 * edits. Every cell's PropertyChanged goes to CellPropertyChanged. Plain text becomes the value
 * directly, while text starting with '=' goes to ChangeCell, which evaluates the rest with ExpTree
 * and registers the cell as a reader of each cell it names. The dependencies map then drives
 * ChangeReferences, which recomputes readers when a value changes unless a cycle is found. Undo
 * steps are grouped as MultiCmd entries on two stacks, and save and load move texts and colors to
 * and from XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;

namespace BrimeVel
{
    public class Spreadsheet
    {
        public class NewCell : Cell
        {            
            public NewCell(int newRowIndex, int newColumnIndex) : base(newRowIndex, newColumnIndex)
            {
            }
            /// <summary>
            /// The only writer of Value shown here. It raises no event, so CellPropertyChanged and
            /// ChangeCell follow it with a "Value" notice.
            /// </summary>
            public void updateVal(string newValue)
            {

                Console.WriteLine("Enter NewCell::updateVal");
                Console.WriteLine("Value = " + newValue);
                m_value = newValue;
                Console.WriteLine("Exit NewCell::updateVal");
            }
        }
        /// <summary>
        /// Indexed [column, row], the reverse of getCell's argument order.
        /// </summary>
        public Cell[,] data;
        /// <summary>
        /// Raised with the changed cell as sender, not the spreadsheet, both for Value changes and
        /// for forwarded cell events.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private String m_nextUndoCmd;
        public String NextUndoCmd
        {
            get
            {
                // Returns empty once the stack drains.
                if (Undos.Count == 0)
                {
                    return "";
                }
                else
                {
                    return m_nextUndoCmd;
                }
            }
        }
        private String m_nextRedoCmd;
        public String NextRedoCmd
        {
            get
            {
                // Same rule as NextUndoCmd.
                if (Redos.Count == 0)
                {

                    return "";
                }
                else
                {
                    return m_nextRedoCmd;
                }
            }
        }
        /// <summary>
        /// Each entry is one user action, and the top of Undos is what Undo reverts.
        /// </summary>
        Stack<MultiCmd> Undos = new Stack<MultiCmd>();
        Stack<MultiCmd> Redos = new Stack<MultiCmd>();
        private List<ICmd> currentAction = new List<ICmd>();
        /// <summary>
        /// Accepts a capital letter followed by a row from 1 to 50 with no leading zero. "B7" and
        /// "Z50" match, but "A0", "a1", "B51" and "AA1" do not.
        /// </summary>
        Regex cellNamePattern = new Regex("^[A-Z]([1-9]|[1-4][0-9]|50)$");
        int ColumnCount;
        int RowCount;

        /// <summary>
        /// Maps a cell name to the names of cells whose formulas read it. After B1 is set to
        /// "=A1+1", dependencies["A1"] holds "B1". ChangeCell adds entries, and they are removed
        /// when the reader's text changes.
        /// </summary>
        Dictionary<String, List<String>> dependencies;

        public Spreadsheet(int numRows, int numColumns)
        {
            ColumnCount = numColumns;
            RowCount = numRows;
            dependencies = new Dictionary<string, List<string>>();

            data = new Cell[numColumns, numRows];
            for (int i = 0; i < numColumns; i++)
            {
                for (int j = 0; j < numRows; j++)
                {
                    // NewCell takes (row, column), so the cell at data[i, j] has row j and column
                    // i.
                    data[i, j] = new NewCell(j, i);
                    data[i, j].PropertyChanged += new PropertyChangedEventHandler(this.CellPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Stores an inverse command for the old value in the pending group. oldValue must be a
        /// string for "Text" and a boxed int for "BGColor", or the cast throws; any other property
        /// records nothing.
        /// </summary>
        public void AddUndo(Cell cell, Object oldValue, String property)
        {
            
            if( property == "Text")
            {
                currentAction.Add(new RestoreText(cell, (string)oldValue));
            }
            if ( property == "BGColor")
            {
                currentAction.Add(new RestoreBGColor(cell, (int)oldValue));
            }
        }

        /// <summary>
        /// Closes the pending group as one undo step and starts a new group. The redo stack is left
        /// alone here, and ClearRedo empties it separately.
        /// </summary>
        public void FinalizeAction()
        {
            Undos.Push(new MultiCmd(currentAction.ToArray()));
            currentAction.Clear();

            if(Undos.Count == 0)
            {
                m_nextUndoCmd = "";
            }
            else
            {
                m_nextUndoCmd = Undos.Peek().getString();
            }
            if(Redos.Count == 0)
            {
                m_nextRedoCmd = "";
            }
            else
            {
                m_nextRedoCmd = Redos.Peek().getString();
            }
            
        }

        public void ClearRedo()
        {
            Redos.Clear();
        }

        /// <summary>
        /// Executing a group returns its inverses, which become the redo entry, so undo and redo
        /// swap the same edits back and forth. Pop throws InvalidOperationException when the stack
        /// is empty. Setting cell text through the commands raises the usual change events, so
        /// values recompute.
        /// </summary>
        public void Undo()
        {
            MultiCmd undo = Undos.Pop();
            MultiCmd redo = new MultiCmd(undo.Exec());
            Console.WriteLine("spreadsheet::Undo() redo.getString() = " + redo.getString());
            Redos.Push(redo);
            m_nextUndoCmd = Undos.Count == 0 ? "" : Undos.Peek().getString();
            m_nextRedoCmd = redo.getString();
        }

        /// <summary>
        /// Mirror of Undo: the inverses become a new undo entry.
        /// </summary>
        public void Redo()
        {
            MultiCmd redo = Redos.Pop();
            MultiCmd undo = new MultiCmd(redo.Exec());
            Console.WriteLine("spreadsheet::Redo() undo.getString() = " + undo.getString());
            Undos.Push(undo);
            m_nextUndoCmd = undo.getString();
            m_nextRedoCmd = Redos.Count == 0 ? "" : Redos.Peek().getString();
        }

        /// <summary>
        /// Builds new cells and an empty dependency map with the same size and empties both stacks.
        /// The pending group in currentAction is kept.
        /// </summary>
        public void Clear()
        {
            dependencies = new Dictionary<string, List<string>>();
            data = new Cell[ColumnCount, RowCount];
            for (int i = 0; i < ColumnCount; i++)
            {
                for (int j = 0; j < RowCount; j++)
                {
                    data[i, j] = new NewCell(j, i);
                    data[i, j].PropertyChanged += new PropertyChangedEventHandler(this.CellPropertyChanged);
                }
            }
            Undos.Clear();
            Redos.Clear();
        }

        /// <summary>
        /// Central recalculation step. For a "Text" change it updates reader lists, then either
        /// sets the value from plain text or re-evaluates the formula. Other events are forwarded
        /// unchanged. Last, changed values spread to reader cells.
        /// </summary>
        void CellPropertyChanged(object sender, EventArgs e)
        {
            Console.WriteLine("Enter Spreadsheet::CellPropertyChanged");
            Console.WriteLine("EventArgs PropertyName: " + (e as PropertyChangedEventArgs).PropertyName);
            NewCell cell = (NewCell) sender;

            Console.WriteLine("Sender.Text = " + cell.Text);

            if ((e as PropertyChangedEventArgs).PropertyName == "Text")
            {
                // The new text reads only the names it holds; ChangeCell records those again.
                foreach (List<string> readers in dependencies.Values)
                {
                    readers.Remove(cell.m_strLocation);
                }
                // Null, empty, a single character and anything not starting with '=' count as
                // plain text. So "=" alone shows as "=", and null shows as "0".
                if (cell.Text == null || cell.Text.Length <= 1 || cell.Text[0] != '=')
                {
                    Console.WriteLine("check.Text[0] != 0");
                    if (cell.Text != null)
                    {
                        cell.updateVal(cell.Text);
                    }
                    else
                    {
                        cell.updateVal("0");
                    }
                    PropertyChanged?.Invoke(cell, new PropertyChangedEventArgs("Value"));
                }
                else
                {
                    Console.WriteLine("check.Text[0] == '='");
                    ChangeCell(cell);

                }
            }
            else
            {
                PropertyChanged?.Invoke(cell, (e as PropertyChangedEventArgs));
            }

            // ChangeCell re-enters this method with a "Value" notice, which also arrives here and
            // spreads the change. Not spreading from a cell on a cycle keeps ChangeReferences and
            // ChangeCell from calling each other without end.
            if (!containsCircularReference(cell))
            {
                ChangeReferences(cell);
            }
            Console.WriteLine("Exit Spreadsheet::CellPropertyChanged");
        }
        /// <summary>
        /// Takes zero-based (row, column). Throughout this class a name such as "B12" becomes
        /// getCell(11, 1). Returns null when row is 50 or more or column is 26 or more.
        /// </summary>
        public Cell getCell(int row, int column)
        {
            if (row < 50 && column < 26)
            {
                return data[column, row];
            }
            return null;
        }

        /// <summary>
        /// Evaluates a formula cell. Each name in the expression must match cellNamePattern and
        /// must not be the cell itself. For each such name, the cell is registered as a reader and
        /// the named cell's value is given to the tree; empty or non-numeric values count as 0. For
        /// "=A1+B2" with A1 showing "3" and B2 showing "hello", the value becomes "3". A failed
        /// check leaves an error message as the value instead of a number.
        /// </summary>
        public void ChangeCell(Cell cell)
        {
            bool C_error = false;
            Console.WriteLine("Enter Spreadsheet::ChangeCell");
            double value;
            Dictionary<string, double> tree_variable;

            string exp = "";
            if (cell.Text != null)
            {
                exp = cell.Text.Remove(0, 1);

            }
            Console.WriteLine("exp = " + exp);
            ExpTree et = new ExpTree(exp);

            tree_variable = et.Tree_Variables;

            foreach (string col_row in tree_variable.Keys)
            {

                if (cellNamePattern.IsMatch(col_row))
                {
                    Console.WriteLine("tree_variable.Key[i] = " + col_row);

                    if (col_row != cell.m_strLocation)
                    {
                        if (!dependencies.ContainsKey(col_row))
                        {
                            dependencies[col_row] = new List<string>();
                        }

                        // Checked so that a reader evaluated many times is listed only once.
                        if (!dependencies[col_row].Contains(cell.m_strLocation))
                        {
                            dependencies[col_row].Add(cell.m_strLocation);
                        }
                        
                        try
                        {
                            if(col_row != "")
                            {
                                Cell refCell = getCell(Int32.Parse(col_row.Substring(1)) - 1, col_row[0] - 65);
                                // Error messages such as "!(bad cell)" fail TryParse, so a cell
                                // that reads an error cell computes with 0 in its place.
                                if (refCell.Value == ""|| refCell.Value == null)
                                {
                                    et.SetVar(refCell.m_strLocation, 0);
                                }
                                else if (Double.TryParse(refCell.Value, out value))
                                {
                                    et.SetVar(refCell.m_strLocation, value);
                                }
                                else
                                {
                                    et.SetVar(col_row, 0);
                                }
                            }

                        }
                        catch(FormatException)
                        {
                            ((NewCell)cell).updateVal("ERROR");
                            C_error = true;
                        }
                    }
                    else
                    {
                        ((NewCell)cell).updateVal("!(self reference)");
                        // A self reference ends the scan, so later names are not registered.
                        C_error = true;
                        break;
                    }
                }
                else
                {
                    ((NewCell)cell).updateVal("!(bad cell)");
                    // The loop continues, so later valid names are still registered as read.
                    C_error = true;
                }
            }
            // Runs after this cell's reads are registered, so a formula that closes a loop is
            // caught here, such as B1 "=A1" after A1 "=B1".
            if (containsCircularReference(cell))
            {
                if(!C_error)
                {
                    ((NewCell)cell).updateVal("!(circular reference)");
                    C_error = true;
                    // Readers in the cycle show the message too; one already showing it ends the
                    // walk.
                    foreach (string col_row in dependencies[cell.m_strLocation].ToArray())
                    {
                        Cell reader = getCell(Int32.Parse(col_row.Substring(1)) - 1, col_row[0] - 65);
                        if (reader.Value != "!(circular reference)")
                        {
                            ChangeCell(reader);
                        }
                    }
                    this.CellPropertyChanged(cell, new PropertyChangedEventArgs("Value"));
                }
            }
            // Only an error-free formula gets a computed value, converted with Convert.ToString,
            // so 3.0 shows as "3". The notice that follows re-enters CellPropertyChanged, which
            // forwards it and recomputes readers.
            if (!C_error)
                ((NewCell)cell).updateVal(Convert.ToString(et.Eval()));
            this.CellPropertyChanged(cell, new PropertyChangedEventArgs("Value"));
            Console.WriteLine("Exit Spreadsheet::ChangeCell");

        }

        /// <summary>
        /// Recomputes each direct reader, and each of those raises its own "Value" notice, so the
        /// change travels further down. The list is copied first because recomputation can modify
        /// the dependency lists during the loop.
        /// </summary>
        public void ChangeReferences(Cell cell)
        {
            if (dependencies.ContainsKey(cell.m_strLocation))
            {
                Cell affected_cell = null;
                foreach (string col_row in dependencies[cell.m_strLocation].ToArray())
                {
                    affected_cell = getCell(Int32.Parse(col_row.Substring(1)) - 1, col_row[0] - 65);
                    ChangeCell(affected_cell);
                }
            }
        }

        /// <summary>
        /// Returns true when the cell can reach itself by following readers. For A1 "=B1" and B1
        /// "=A1", A1's readers are [B1] and B1's readers are [A1], so the helper called with B1
        /// finds A1 and returns true. A cell listed as its own reader returns false without
        /// searching.
        /// </summary>
        public bool containsCircularReference(Cell cell)
        {
            m_visited.Clear();
            if (dependencies.ContainsKey(cell.m_strLocation))
            {
                if (!dependencies[cell.m_strLocation].Contains(cell.m_strLocation))
                {

                    foreach (string col_row in dependencies[cell.m_strLocation])
                    {
                        if (cellNamePattern.IsMatch(col_row))
                        {
                            if (circularReferenceHelper(cell, getCell(Int32.Parse(col_row.Substring(1)) - 1, col_row[0] - 65)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Cells already searched by the current containsCircularReference call.
        /// </summary>
        HashSet<string> m_visited = new HashSet<string>();

        /// <summary>
        /// Searches deeper dependents of test_cell for start_cell, each cell once, so a loop that
        /// does not pass through start_cell ends the search.
        /// </summary>
        public bool circularReferenceHelper(Cell start_cell, Cell test_cell)
        {
            // HashSet.Add returns false for a name already visited, which stops the walk there.
            if (dependencies.ContainsKey(test_cell.m_strLocation) && m_visited.Add(test_cell.m_strLocation))
            {
                if (dependencies[test_cell.m_strLocation].Contains(start_cell.m_strLocation))
                {
                    return true;
                }

                foreach (string col_row in dependencies[test_cell.m_strLocation])
                {
                    if (cellNamePattern.IsMatch(col_row))
                    {
                        if (circularReferenceHelper(start_cell, getCell(Int32.Parse(col_row.Substring(1)) - 1, col_row[0] - 65)))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one Cell element for each cell with non-null text or a nonzero color, holding its
        /// name, its color as a decimal integer and its text. Other cells are left out.
        /// </summary>
        public void save(FileStream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Spreadsheet");

                foreach(Cell c in data)
                {
                    if(c.Text != null || c.BGColor != 0)
                    {
                        writer.WriteStartElement("Cell");
                        writer.WriteAttributeString("name", c.m_strLocation);
                        writer.WriteAttributeString("bgcolor", c.BGColor.ToString());
                        writer.WriteAttributeString("text", c.Text);
                        writer.WriteEndElement();
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Applies each Cell element to the matching existing cell. Cells not in the file keep
        /// their current contents, and no undo entries are made. A missing bgcolor reads as 0
        /// through Convert.ToInt32.
        /// </summary>
        public void load(FileStream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            string name = "";
            int bgcolor = 0;
            string text = "";
            
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                while (reader.Read())
                {
                    switch (reader.Name)
                    {
                        case "Spreadsheet":
                            break;
                        case "Cell":
                            name = reader["name"];
                            bgcolor =Convert.ToInt32(reader["bgcolor"]);
                            text = reader["text"];

                            Cell TargetCell = getCell(Int32.Parse(name.Substring(1)) - 1, name[0] - 65);
                            TargetCell.BGColor = bgcolor;
                            TargetCell.m_strLocation = name;
                            // Text is set after color, so its change event evaluates the formula.
                            // A formula naming a cell that comes later in the file is recomputed
                            // when that cell's text arrives, because the reader is already
                            // registered.
                            TargetCell.Text = text;
                            break;
                        default:
                            break;
                    }
                    
                }
            }

        }
    }

}
