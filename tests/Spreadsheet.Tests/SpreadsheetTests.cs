/*
 * Tests Spreadsheet and ExpTree through the same calls the main window makes. Each test starts
 * from a fresh 50 by 26 sheet whose PropertyChanged events are logged as text. It drives the sheet
 * through helpers that record each change as one undo step, then checks cell values, event names,
 * undo and redo step names, and a save and load round trip.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BrimeVel.Tests
{
    /// <summary>
    /// Drives Spreadsheet as the main window does: a handler on its PropertyChanged, texts and
    /// colours set on cells from getCell, each change recorded with AddUndo before it and
    /// FinalizeAction after it.
    /// </summary>
    public class SpreadsheetTests
    {
        private Spreadsheet m_sheet = new Spreadsheet(50, 26);
        private List<string> m_events = new List<string>();

        public SpreadsheetTests()
        {
            // Each event is logged as the cell's location and the property name, such as "B2
            // Value", so tests can check which cells were notified.
            m_sheet.PropertyChanged += (sender, e) => m_events.Add(((Cell)sender).m_strLocation + " " + e.PropertyName);
        }

        private Cell At(string name)
        {
            // Takes a one-letter column and a 1-based row, so "B2" gives row 2 - 1 = 1 and column
            // 'B' - 'A' = 1.
            return m_sheet.getCell(int.Parse(name.Substring(1)) - 1, name[0] - 'A');
        }

        private void Edit(string name, string text)
        {
            Cell cell = At(name);
            // The old text is recorded as "" instead of null, as the main window does, so undoing
            // a first edit leaves the cell blank.
            m_sheet.AddUndo(cell, cell.Text ?? "", "Text");
            cell.Text = text;
            m_sheet.FinalizeAction();
            m_sheet.ClearRedo();
        }

        private void Colour(int argb, params string[] names)
        {
            foreach (string name in names)
            {
                // The old colour is recorded before it is replaced, so Undo can restore it.
                m_sheet.AddUndo(At(name), At(name).BGColor, "BGColor");
                At(name).BGColor = argb;
            }
            // Finalizing once after the loop makes all the listed cells a single undo step.
            m_sheet.FinalizeAction();
            m_sheet.ClearRedo();
        }

        [Fact]
        public void PlainTextShowsAsTypedAndClearedTextIsBlank()
        {
            Edit("A1", "hello");
            Edit("B2", "3.5");
            Assert.Equal("hello", At("A1").Value);
            Assert.Equal("3.5", At("B2").Value);
            Assert.Contains("B2 Value", m_events);
            Edit("A1", "");
            Assert.Equal("", At("A1").Value);

            // A lone cell and a sheet with no handler must accept a text and a colour without
            // throwing.
            Cell alone = new Spreadsheet.NewCell(0, 0);
            alone.Text = "x";
            alone.BGColor = -65536;
            Spreadsheet unwatched = new Spreadsheet(50, 26);
            unwatched.getCell(0, 0).Text = "4";
            unwatched.getCell(0, 0).BGColor = -65536;
            Assert.Equal("4", unwatched.getCell(0, 0).Value);
        }

        [Fact]
        public void FormulaFollowsPrecedenceParenthesesAndLeftToRight()
        {
            Edit("A1", "4");
            Edit("B1", "=2+3*A1");
            Edit("B2", "=(2+3)*A1");
            Edit("B3", "=8-2-1");
            Edit("B4", "=16/A1/2");
            // 2+3*4 gives 14 because multiplication binds first, and (2+3)*4 gives 20.
            Assert.Equal("14", At("B1").Value);
            Assert.Equal("20", At("B2").Value);
            // 8-2-1 gives 5 and 16/4/2 gives 2, which shows that equal operators apply left to
            // right.
            Assert.Equal("5", At("B3").Value);
            Assert.Equal("2", At("B4").Value);
            Assert.Equal("=2+3*A1", At("B1").Text);

            ExpTree first = new ExpTree("A1+1");
            first.SetVar("A1", 2);
            // Building a second tree must not add B1 to the first tree's variables.
            new ExpTree("B1");
            Assert.Equal(3, first.Eval());
            Assert.Equal(new[] { "A1" }, first.Tree_Variables.Keys);
        }

        [Fact]
        public void ChangedCellRecomputesItsChainOfReaders()
        {
            Edit("A1", "5");
            Edit("B1", "=A1*2");
            Edit("C1", "=B1+1");
            // Clearing the log means the check below sees only events from the A1 edit.
            m_events.Clear();
            // The change flows along the chain: B1 = 7*2 = 14, then C1 = 14+1 = 15.
            Edit("A1", "7");
            Assert.Equal("14", At("B1").Value);
            Assert.Equal("15", At("C1").Value);
            Assert.Contains("C1 Value", m_events);
        }

        [Fact]
        public void CellReadsOnlyWhatItsNewTextNames()
        {
            Edit("A1", "5");
            Edit("B1", "=A1");
            Edit("B1", "7");
            Edit("A1", "6");
            // B1's new plain text dropped its read of A1, so changing A1 leaves it at 7.
            Assert.Equal("7", At("B1").Value);

            Edit("C1", "=A1");
            Edit("C1", "=2");
            // C1 no longer reads A1, so this is no cycle and A1 shows C1's 2.
            Edit("A1", "=C1");
            Assert.Equal("2", At("A1").Value);
        }

        [Fact]
        public void BadNameShowsBadCellWhereverItStands()
        {
            Edit("A1", "5");
            // A lower-case reference counts as a bad name, and an unknown name fails at the end or
            // start of a formula.
            Edit("B1", "=a1");
            Edit("B2", "=A1+foo");
            Edit("B3", "=foo+A1");
            Assert.Equal("!(bad cell)", At("B1").Value);
            Assert.Equal("!(bad cell)", At("B2").Value);
            Assert.Equal("!(bad cell)", At("B3").Value);
        }

        [Fact]
        public void SelfReferenceAndCycleShowTheirMessages()
        {
            Edit("A1", "=A1+1");
            Assert.Equal("!(self reference)", At("A1").Value);
            Edit("B1", "=C1");
            Edit("C1", "=B1");
            // Both cells in the cycle show the message, not only the cell edited last.
            Assert.Equal("!(circular reference)", At("C1").Value);
            Assert.Equal("!(circular reference)", At("B1").Value);
        }

        [Fact]
        public void CycleBelowAnEditedCellEndsThere()
        {
            Edit("B1", "=A1+C1");
            Edit("C1", "=B1");
            // A1 itself keeps its value; the cycle it triggers is reported only in B1 and C1.
            Edit("A1", "5");
            Assert.Equal("5", At("A1").Value);
            Assert.Equal("!(circular reference)", At("B1").Value);
            Assert.Equal("!(circular reference)", At("C1").Value);
        }

        [Fact]
        public void ColourOfTwoCellsIsUndoneAsOneStep()
        {
            Colour(-65536, "A1", "B2");
            Assert.Contains("B2 BGColor", m_events);
            Assert.Equal("change cell background color", m_sheet.NextUndoCmd);
            // One Undo restores both cells to 0 and empties the undo stack.
            m_sheet.Undo();
            Assert.Equal(0, At("A1").BGColor);
            Assert.Equal(0, At("B2").BGColor);
            Assert.Equal("", m_sheet.NextUndoCmd);
        }

        [Fact]
        public void UndoBringsBackEarlierTextsAndRedoPutsThemBack()
        {
            Edit("A1", "5");
            Edit("B1", "=A1*2");
            Edit("A1", "7");
            m_sheet.Undo();
            Assert.Equal("5", At("A1").Text);
            Assert.Equal("10", At("B1").Value);
            // The second Undo reverts B1's first edit, so it shows blank.
            m_sheet.Undo();
            Assert.Equal("", At("B1").Value);
            m_sheet.Redo();
            Assert.Equal("=A1*2", At("B1").Text);
            Assert.Equal("10", At("B1").Value);
        }

        [Fact]
        public void StepNamesDescribeTheTopOfEachStack()
        {
            Colour(-65536, "A1");
            Edit("A1", "5");
            m_sheet.Undo();
            Assert.Equal("change cell background color", m_sheet.NextUndoCmd);
            // The redo name comes from the text step that was just undone.
            Assert.Equal("change cell text change", m_sheet.NextRedoCmd);
            m_sheet.Redo();
            Assert.Equal("change cell text change", m_sheet.NextUndoCmd);
            Assert.Equal("", m_sheet.NextRedoCmd);
        }

        [Fact]
        public void SavedSheetLoadsIntoAClearedSheet()
        {
            // A1 reads B1 before B1 has a value, so after loading it must still compute 10 from
            // the saved 5.
            Edit("A1", "=B1*2");
            Edit("B1", "5");
            Colour(-16711936, "B1", "C3");
            string path = Path.GetTempFileName();
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                m_sheet.save(stream);
            }
            m_sheet.Clear();
            Assert.Null(At("A1").Text);
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                m_sheet.load(stream);
            }
            File.Delete(path);
            Assert.Equal("=B1*2", At("A1").Text);
            Assert.Equal("10", At("A1").Value);
            Assert.Equal("5", At("B1").Value);
            Assert.Equal(-16711936, At("B1").BGColor);
            Assert.Equal(-16711936, At("C3").BGColor);
            // Loading a file adds no undo step.
            Assert.Equal("", m_sheet.NextUndoCmd);
        }
    }
}
