/*
 * Parses an arithmetic formula of numbers, names, + - * / and parentheses into a tree of constant,
 * variable and operator nodes, and evaluates it as a double. Compile splits the text recursively
 * at the rightmost lowest-precedence operator outside parentheses, and BuildSimple turns each leaf
 * into a number or a name. Names go into two static tables, which the constructor replaces before
 * compiling and then keeps. One table holds the values the variable nodes read, and the other
 * lists the names for callers. SetVar fills in values before Eval.
 */
using System;
using System.Collections.Generic;

namespace BrimeVel
{
    public class ExpTree
    {
        private class ConstNode : Node
        {
            double m_value = 0;
            public override double Eval()
            {
                return m_value;
            }
            public ConstNode(double value)
            {
                m_value = value;
            }
        }
        /// <summary>
        /// Looks its name up only at Eval time, so values passed to SetVar after the tree is built
        /// are seen. The constructor enters the name with 0, so a name that is never set evaluates
        /// to 0.
        /// </summary>
        private class VarNode : Node
        {
            string m_varName;
            // The table of the tree being built, kept when a later tree starts a new one.
            Dictionary<String, double> m_table = m_lookup;

            public override double Eval()
            {
                try
                {
                    return m_table[m_varName];
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.GetType().FullName);
                    Console.WriteLine(e.Message);
                    return 0;
                }
            }
            public VarNode(String varName)
            {
                m_varName = varName;
                m_lookup[m_varName] = 0;
            }
        }
        private class OpNode : Node
        {
            char m_op;
            Node m_left;
            Node m_right;

            public override double Eval()
            {
                double left = m_left.Eval();   // ask the left child to evaluate itself
                double right = m_right.Eval(); // ask the right child to evaluate itself

                // Any operator other than the four listed yields 0. Division follows double rules,
                // so 1/0 gives positive infinity rather than an exception.
                switch (m_op)  // apply the operator
                {
                    case '-':
                        return (left - right);
                    case '+':
                        return (left + right);
                    case '*':
                        return (left * right);
                    case '/':
                        return (left / right);
                    default:
                        return 0;
                }
            }

            public OpNode(char op, Node left, Node right)
            {
                m_op = op;
                m_left = left;
                m_right = right;
            }
        }
        private Node m_root;
        private Dictionary<String, double> m_treeLookup;
        private Dictionary<String, double> m_treeCellVals;

        /// <summary>
        /// Lists every name in the expression. Only the keys matter, because BuildSimple is the
        /// only writer and it stores 0.
        /// </summary>
        public Dictionary<string, double> Tree_Variables
        {
            get { return m_treeCellVals; }
        }

        public ExpTree(String exp)
        {
            // Compile fills the static tables; each tree starts new ones and keeps them, so a
            // later tree leaves the variables of an earlier one alone.
            m_lookup = new Dictionary<string, double>();
            cell_vals = new Dictionary<string, double>();
            m_root = Compile(exp);
            m_treeLookup = m_lookup;
            m_treeCellVals = cell_vals;

        }

        /// <summary>
        /// A leaf that parses as a double becomes a constant. Anything else becomes a variable and
        /// is listed in cell_vals, including the empty string and text like "A1x".
        /// </summary>
        static Node BuildSimple(String term)
        {
            double value;
            if (Double.TryParse(term, out value))
            {
                return new ConstNode(value);
            }
            else
            {
                cell_vals[term] = 0;
                return new VarNode(term);
            }
        }

        public abstract class Node
        {
            public abstract double Eval();

            protected Node()
            {

            }
        }
        private static Dictionary<String, double> m_lookup = new Dictionary<string, double>();
        private static Dictionary<String, double> cell_vals = new Dictionary<string, double>();
        /// <summary>
        /// Recursion ends at BuildSimple. For "A1-2-3", GetLowOpIndex returns the last '-', so the
        /// tree is (A1-2)-3 and subtraction groups left to right. For "2*(3+4)" the '+' is inside
        /// parentheses, so the split happens at '*', and the next call removes the outer pair from
        /// "(3+4)".
        /// </summary>
        public static Node Compile(String exp)
        {

            exp = exp.Replace(" ", "");
            if (exp.Length == 0)
            {
                // An empty side comes from a leading operator. "-3" splits at index 0 into "" and
                // "3"; the empty left side becomes a variable named "" worth 0, so the result is
                // 0-3 = -3.
                return BuildSimple("");
            }
            int low_op = GetLowOpIndex(exp);
            // Outer parentheses are stripped only when the '(' at index 0 is closed by the last
            // character. In "(1+2)*(3)" it closes at index 4, so the loop breaks and the split at
            // the '*' found above is used.
            if (exp[0] == '(')
            {
                int paren_count = 1;
                //  start at index of 1 to avoid checking first parenthesis
                for (int i = 1; i < exp.Length; i++)
                {
                    if (exp[i] == ')')
                    {
                        paren_count--;
                        if (paren_count == 0)
                        {
                            if (i == exp.Length - 1)
                            {
                                return Compile(exp.Substring(1, exp.Length - 2));

                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else if (exp[i] == '(')
                    {
                        paren_count++;
                    }
                }
            }
            if (low_op != -1)
            {
                return new OpNode(exp[low_op],
                                Compile(exp.Substring(0, low_op)),
                                Compile(exp.Substring(low_op + 1)));
            }
            else
            {
                return BuildSimple(exp);
            }
        }
        /// <summary>
        /// Scans right to left, so ')' lowers the depth and '(' raises it; an operator counts only
        /// at depth 0. The first pass returns the rightmost '+' or '-'. Only if none exists does
        /// the second pass look for '*' or '/', which makes those bind tighter. The depth is not
        /// reset between passes, and for balanced text it ends the first pass back at 0. Returns -1
        /// for a leaf.
        /// </summary>
        private static int GetLowOpIndex(String exp)
        {
            int paren_count = 0;
            //  search for '+' and '-' first to get order of operations correct
            for (int i = exp.Length - 1; i >= 0; i--)
            {
                if (exp[i] == ')')
                {
                    paren_count--;
                    continue;
                }
                if (exp[i] == '(')
                {
                    paren_count++;
                    continue;
                }
                if (exp[i] == '+')
                {
                    if (paren_count == 0)
                    {
                        return i;
                    }
                    else
                    {
                        continue;
                    }
                }
                if (exp[i] == '-')
                {
                    if (paren_count == 0)
                    {
                        return i;
                    }
                    else
                    {
                        continue;
                    }
                }
            } // end for ('+' and '-')
            //  outside of loop means no matches for '+' or '-'
            //  search for '*' and '/' 
            for (int i = exp.Length - 1; i >= 0; i--)
            {
                if (exp[i] == ')')
                {
                    paren_count--;
                    continue;
                }
                if (exp[i] == '(')
                {
                    paren_count++;
                    continue;
                }
                if (exp[i] == '*')
                {
                    if (paren_count == 0)
                    {
                        return i;
                    }
                    else
                    {
                        continue;
                    }
                }
                if (exp[i] == '/')
                {
                    if (paren_count == 0)
                    {
                        return i;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            return -1;
        }
        public double Eval()
        {
            if (m_root == null)
            {
                return double.NaN;
            }

            return m_root.Eval();
        }
        /// <summary>
        /// Writes into this tree's own value table, which its variable nodes read at Eval time. A
        /// name not in the expression only adds an unused entry, and exceptions from the write are
        /// swallowed.
        /// </summary>
        public void SetVar(string varName, double varValue)
        {
            try
            {
                m_treeLookup[varName] = varValue;

            }
            catch (Exception)
            { }
        }
    }
}
