/*
 * Base for spreadsheet cells: holds a position, a background color, the text a user typed and a
 * computed value. Setting BGColor or Text to a different value raises PropertyChanged with that
 * property's name, and assigning an equal value raises nothing. Value has no setter here, so a
 * subclass writes m_value and raises any notice itself.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrimeVel
{
    public abstract class Cell : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public int BGColor
        {
            get
            {
                return m_bgcolor;
            }
            set
            {
                if (m_bgcolor != value)
                {
                    m_bgcolor = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BGColor"));
                }
            }
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                if (m_text != value)
                {
                    Console.WriteLine("Changing Cell Text property to \"" + value + "\"");
                    m_text = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
                }
                
            }
        }
        public string Value
        {
            get
            {
                return m_value;
            }
        }
        public int RowIndex
        {
            get
            {
                return m_row;
            }
            
        }
        public int ColIndex
        {
            get
            {
                return m_col;
            }
        }
        
        public int    m_row;
        public int    m_col;
        protected string m_text;
        protected string m_value;
        protected int    m_bgcolor;
        public    string m_strLocation;

        public Cell(int newRowIndex, int newColumnIndex)
        {
            m_row = newRowIndex;
            m_col = newColumnIndex;
            // Builds the A1-style name from the zero-based indexes: column 2, row 0 gives 'C' (2 +
            // 65) followed by "1", so "C1". Column indexes above 25 give characters after 'Z'.
            m_strLocation = Convert.ToChar(newColumnIndex + 65) + (newRowIndex + 1).ToString();
        } 
    }
}
