/*
 * Implements undo and redo as commands that each apply a stored cell value and return a command
 * holding the value they replaced. RestoreText and RestoreBGColor each restore one property.
 * MultiCmd groups them so one user action is one step, and its label comes from the group's first
 * command.
 */
using System;

namespace BrimeVel
{
    class UndoRedo
    {
    }

    public interface ICmd
    {
        ICmd Exec();
        String getString();
    }


    public class RestoreText : ICmd
    {
        private Cell m_cell;
        private string m_text;
        public RestoreText(Cell c, string text)
        {
            m_cell = c;
            m_text = text;
        }

        public ICmd Exec()
        {
            var inverse = new RestoreText(m_cell, m_cell.Text);
            m_cell.Text = m_text;
            return inverse;
        }

        public String getString()
        {
            return "change cell text change";
        }
    }

    public class RestoreBGColor : ICmd
    {
        private Cell m_cell;
        private int m_bgcolor;

        public RestoreBGColor(Cell c, int bgcolor)
        {
            m_cell = c;
            m_bgcolor = bgcolor;
        }
        public ICmd Exec()
        {
            var inverse = new RestoreBGColor(m_cell, m_cell.BGColor);
            m_cell.BGColor = m_bgcolor;
            return inverse;
        }

        public String getString()
        {
            return "change cell background color";
        }
    }
    public class MultiCmd
    {
        ICmd[] m_cmds;

        public MultiCmd(ICmd[] commands)
        {
            m_cmds = commands;
        }

        public ICmd[] Exec()
        {
            ICmd[] inverses = new ICmd[m_cmds.Length];
            for(int i = 0; i < m_cmds.Length; i ++)
            {
                // Runs the commands last to first and stores the inverses in run order. For [c0,
                // c1, c2] it runs c2, c1, c0 and returns [i2, i1, i0]. Executing that group runs
                // i0, i1, i2, which reverses the edits in their original order.
                inverses[i] = m_cmds[m_cmds.Length - 1 - i].Exec();
            }
            return inverses;
        }

        public String getString()
        {
            if(m_cmds != null)
            {
                Console.Write("MultiCmd::getString = " + m_cmds[0].getString());
                return m_cmds[0].getString();
            }
            return "nothing";
        }
    }
}
