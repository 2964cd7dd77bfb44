/*
 * Wraps one source line with its editor line number, and reads or rewrites the line's leading
 * instruction number, its jump target and its command name through regular expressions.
 * RegisterTracker builds these objects from editor lines. It renumbers them through
 * InstructionNumber, and it uses ReferenceLineNumber with CompareTo to decide whether a jump
 * target still points at the same instruction after an edit.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using HmmmIDE.Syntax;

namespace HmmmIDE.Intellisense
{
    public class Instruction:IComparable
    {
        public string Text { get; set; }
        public int LineNumber { get; set; }

        /// <summary>
        /// Joins the regexes of every command whose key starts with 'j' or 'c' and ends with 'n'
        /// into one alternation. The Substring cuts off the '|' appended after the last pattern.
        /// </summary>
        internal static string jumpPattern
        {
            get {
                var jumpCommands = SyntaxManager.CommandRegex.Where(element => 
                    (element.Key[0]=='j' || element.Key[0] == 'c') && element.Key[element.Key.Length - 1] == 'n');
                string textPattern = "";
                foreach (var command in jumpCommands)
                {
                    textPattern += command.Value + '|';
                }
                return textPattern.Substring(0, textPattern.Length - 1);
            }
        }

        public Instruction(string text, int lineNumber)
        {
            Text = text;
            LineNumber = lineNumber;
        }

       
        /// <summary>
        /// Reads the run of digits at the very start of Text, and the setter replaces that same
        /// run: text starting "12 " set to 4 starts "4 ". With no leading digits m.Value is empty
        /// and Int32.Parse throws a FormatException.
        /// </summary>
        public int InstructionNumber { get
            {
                Match m =  Regex.Match(Text, @"^\d{1,}");
                return Int32.Parse(m.Value);
            }
            set { Text = Regex.Replace(Text,@"^\d{1,}",value.ToString()); }
        }

        /// <summary>
        /// Only for lines matching a jump pattern. It takes the first number preceded by whitespace
        /// (and optionally a comma), then keeps only its digits. A leading instruction number at
        /// column 0 has no whitespace before it, so it is skipped. The result is -1 when the line
        /// is no jump or nothing parses.
        /// </summary>
        public int ReferenceLineNumber
        {
            get {
                if (Regex.IsMatch(Text, jumpPattern))
                {
                    string lineNumberString = Regex.Match(Text, @",?\s{1,}\d{1,}").Value;
                    lineNumberString = Regex.Match(lineNumberString, @"\d{1,}").Value;
                    int result = 0;
                    if (Int32.TryParse(lineNumberString, out result))
                    {
                        return result;
                    }
                }
                return -1; 
            }
        }
        /// <summary>
        /// Splits on commas, spaces and tabs, drops empty entries and takes the second token, the
        /// one after the instruction number. A line with fewer than two tokens throws.
        /// </summary>
        public string CommandName { get { var textSplit = Text.Split(new char[]{',', ' ', '\t'}, StringSplitOptions.RemoveEmptyEntries); return textSplit[1]; } }

        /// <summary>
        /// True only when both lines name the same registers (r plus one or two digits) in the same
        /// order. A different register count returns false at once.
        /// </summary>
        private bool CompareRegisters(Instruction other)
        {
            bool result = true;
            MatchCollection myMatches = Regex.Matches(Text, @"r\d{1,2}");
            MatchCollection otherMatches = Regex.Matches(other.Text, @"r\d{1,2}");
            if (myMatches.Count != otherMatches.Count)
            {
                return false;
            }
            for (int i = 0; i < myMatches.Count; i++)
            {
                if (result && myMatches[i].Value != otherMatches[i].Value)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the other object is an Instruction with the same command name and
        /// register list. It returns -1 otherwise, null included, so it acts as an equality test
        /// rather than an ordering.
        /// </summary>
        public int CompareTo(object obj)
        {
            Instruction other = obj as Instruction;
            if (other == null)
            {
                return -1;
            }
            if (CommandName == other.CommandName && CompareRegisters(other))
            {
                return 0;
            }
            return -1;
        }
    }
}
