/*
 * Keeps the leading instruction numbers of the editor's code lines consecutive, and shifts jump
 * targets when instructions are inserted or removed. On every entered text or line-count change it
 * rescans the document into a fresh InstructionList and renumbers each instruction from zero by
 * rewriting its line. It then checks every jump's target against a snapshot taken before the
 * rescan. Where a different instruction now sits at the target, the jump's numbers are shifted by
 * the change in instruction count. _oldInstructionCount carries the count from one update to the
 * next.
 */
using HmmmIDE.Syntax;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;

namespace HmmmIDE.Intellisense
{
    public class RegisterTracker
    {
        private TextEditor _hmmmEditor;
        private static string _jumpPattern { get { return Instruction.jumpPattern; } }
        /// <summary>
        /// Rebuilt on each update; MainWindow also passes it to the debugger.
        /// </summary>
        internal List<Instruction> InstructionList;
        private Instruction[] _oldInstructionList;
        /// <summary>
        /// Count after the previous update; Increment shifts targets by the difference between the
        /// current count and this one.
        /// </summary>
        private int _oldInstructionCount;

        public RegisterTracker(TextEditor editor)
        {
            _hmmmEditor = editor;
            _hmmmEditor.TextArea.TextEntered += TextArea_TextEntered;
            _hmmmEditor.Document.PropertyChanged += LineNumberChanged;
            InstructionList = new List<Instruction>();
        }

        private void LineNumberChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LineCount")
            {
                UpdateRegisterNumber();
            }
        }
        private void TextArea_TextEntered(object sender, EventArgs e)
        { 
            UpdateRegisterNumber();
        }

        internal void UpdateRegisterNumber()
        {
            // Snapshot of the previous instructions, indexed by old instruction number, used below
            // to test whether a jump's target moved.
            _oldInstructionList = InstructionList.ToArray();
            InstructionList = new List<Instruction>();
            DocumentLine cursorLine = _hmmmEditor.Document.GetLineByOffset(_hmmmEditor.CaretOffset);
            foreach(var line in _hmmmEditor.Document.Lines)
            {
                String lineText = _hmmmEditor.Document.GetText(line);
                bool isCommand = false;
                // A line counts as an instruction when any command regex matches it.
                foreach(var commandPattern in SyntaxManager.CommandRegex)
                {
                    if (Regex.IsMatch(lineText, commandPattern.Value))
                    {
                        isCommand = true;
                        break;
                    }
                }
                if (isCommand)
                {
                    InstructionList.Add(new Instruction(lineText, line.LineNumber));
                }
                
            }
            // Numbers the instructions 0, 1, 2… in document order and writes each renumbered text
            // back into its line.
            for (int i = 0; i < InstructionList.Count; i++)
            {
                InstructionList[i].InstructionNumber = i;
                DocumentLine line = _hmmmEditor.Document.GetLineByNumber(InstructionList[i].LineNumber);
                _hmmmEditor.Document.Replace(line, InstructionList[i].Text);
            }
            foreach (var instruction in InstructionList)
            {
                // Only jumps whose target was a valid old index are examined.
                if (instruction.ReferenceLineNumber != -1 && instruction.ReferenceLineNumber < _oldInstructionList.Length)
                {
                    var refLineNumber = instruction.ReferenceLineNumber;
                    // The target now lies past the end because instructions were removed, so it is
                    // shifted by the count difference. Example: the old count was 5 and the new is
                    // 4, so target 4 becomes 3. The jump is adjusted if the instruction there
                    // matches the one the target named before.
                    if (InstructionList.Count <= refLineNumber)
                    {
                        int countDiff = InstructionList.Count - _oldInstructionList.Length;
                        refLineNumber += countDiff;
                        if (refLineNumber >= 0 && InstructionList[refLineNumber].CompareTo(_oldInstructionList[instruction.ReferenceLineNumber]) == 0)
                        {
                            ChangeReferenceNumber(instruction.LineNumber);

                        }
                    }
                    else if (InstructionList[instruction.ReferenceLineNumber].CompareTo(_oldInstructionList[instruction.ReferenceLineNumber]) != 0)
                    {
                        ChangeReferenceNumber(instruction.LineNumber);
                    }
                }
            }
            // Kept for the next update's count difference.
            _oldInstructionCount = InstructionList.Count;
            _oldInstructionList = null;
        }
        /// <summary>
        /// Rewrites the jump on the given 1-based editor line, which is why it indexes Lines with
        /// lineNumber-1. Only the text before the first '#' is changed, and the comment part is
        /// appended back unchanged.
        /// </summary>
        private void ChangeReferenceNumber(int lineNumber)
        {
            var regex = new Regex(_jumpPattern);
            var lineToChange = _hmmmEditor.Document.Lines[lineNumber-1];
            var lineText = _hmmmEditor.Document.GetText(lineToChange);
            if (lineText != "" && regex.IsMatch(lineText))
            {
                string[] splitedText = lineText.Split(new char[] { '#' });
                string withoutComment = splitedText[0];
                string comment = "";
                // When code precedes '#', the comment is what remains after removing that code.
                // When the line starts with '#', the code part is empty and the whole line is kept
                // as the comment.
                if (splitedText.Length > 0 && withoutComment != "")
                {
                    comment = lineText.Replace(withoutComment, "");
                }
                else if (splitedText.Length > 0)
                {
                    comment = lineText;
                }
                // Every whitespace-preceded number in the code part is adjusted, using the same
                // pattern as ReferenceLineNumber.
                string newText = Regex.Replace(withoutComment, @",?\s{1,}\d{1,}", ChangeValue);
                _hmmmEditor.Document.Replace(lineToChange, newText + comment);
            }
        }
        private string ChangeValue(Match match)
        {
            return Regex.Replace(match.Value, @"\d{1,}", Increment);
        }

        /// <summary>
        /// Adds the change in instruction count since the last update. Example: target 7 with the
        /// count grown from 5 to 6 gives 8. _oldInstructionCount still holds the old count at this
        /// point, because it is only updated after the loop.
        /// </summary>
        private string Increment(Match match)
        {
            return (Convert.ToInt32(match.Value) + InstructionList.Count-_oldInstructionCount).ToString();
        }

    }
}
