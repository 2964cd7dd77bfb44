/*
 * A TextBox used as the simulator console. It subscribes to DebugService's static events, so Close
 * must be called to detach it. Output is appended through the dispatcher, and each input request
 * makes the box editable. Text after _lastPromptIndex is the user's input. Enter parses it and,
 * when valid, hands it to DebugService and releases the blocked simulator thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HmmmIDE.Debug;

namespace HmmmIDE.Debug
{
    public class Terminal : TextBox
    {
        /// <summary>
        /// Offset in Text where editable input begins; everything before it is earlier output and
        /// input.
        /// </summary>
        private volatile int _lastPromptIndex = 0;
        private bool _isSystemBeepEnabled=true;
        
        public Terminal()
        {
            IsReadOnly = true;
            DebugService.InputRequested += OnInputRequested;
            DebugService.OutputRequested += OnOutputRequested;
        }

        /// <summary>
        /// While read-only, every key is swallowed with a beep. Otherwise, edits before the prompt
        /// are blocked, Back and Left are blocked at the prompt boundary, and Enter submits the
        /// input.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsReadOnly)
            {
                if(_isSystemBeepEnabled)
                    System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
                return;
            }
            if (CaretIndex < _lastPromptIndex)
            {
                if(_isSystemBeepEnabled)
                    System.Media.SystemSounds.Beep.Play();
                // Moves the caret to the end and lets the key through, except Back and Delete, so
                // typing lands in the input area.
                CaretIndex = Text.Length;
                e.Handled = false;
                if(e.Key==Key.Back||e.Key==Key.Delete)
                    e.Handled = true;
            }
            else if (CaretIndex == _lastPromptIndex && e.Key == Key.Back)
            {
                if(_isSystemBeepEnabled)
                    System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
            }
            else if (CaretIndex == _lastPromptIndex && e.Key == Key.Left)
            {
                if(_isSystemBeepEnabled)
                    System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
            }
            if (!e.Handled&&e.Key == Key.Return)
            {
                HandleEnterKey();  
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        public void Close()
        {
            DebugService.InputRequested-=OnInputRequested;
            DebugService.OutputRequested-=OnOutputRequested;
        }
        private void Write(string text)
        {
            // Ensures each write ends with a newline, so "Output: 5" becomes "Output: 5\n".
            string insertedText = text+(text.EndsWith("\n") ? "" : "\n");
            // Writes arrive from the simulator thread through events, so UI changes are queued on
            // the dispatcher. Queued actions of equal priority run in order.
            Dispatcher.BeginInvoke(new Action(()
                                              =>
                                                  {
                                                      Text += insertedText;
                                                      CaretIndex = Text.Length;
                                                      // Moves the prompt index past the new text so output
                                                      // can never be edited.
                                                      _lastPromptIndex += insertedText.Length;
                                                      Focus();
                                                  }
                                   ));
        }

        public void OnInputRequested(object sender, EventArgs e)
        {
            Write("Please Enter The Number");
            ChangeReadOnly(false);
        }

        private void ChangeReadOnly(bool isreadonly)
        {
            Dispatcher.BeginInvoke(new Action(
                                       () =>
                                       IsReadOnly =
                                       isreadonly));
        }

        protected virtual void HandleEnterKey()
        {
            // With the prompt index at the end of "Please Enter The Number\n", typing 42 gives the
            // input "42".
            string input = Text.Substring(_lastPromptIndex);
            Text += "\n";
            ChangeReadOnly(true);
            // The +1 covers the newline added above.
            _lastPromptIndex += input.Length+1;
            short parsedNumber = 0;
            if (Int16.TryParse(input, out parsedNumber))
            {
                DebugService.IOValue = input;
                DebugService._WaitForEnter.Set();
                return;
            }
            // On invalid text the simulator thread stays blocked on _WaitForEnter and the prompt
            // is shown again.
            Write("\nWrong Input, Please Try Again");
            OnInputRequested(typeof(Terminal), EventArgs.Empty);
        }

        public void OnOutputRequested(object sender, DebugService.TerminalEventArgs e)
        {
            Write("Output: "+e.Value);
        }
    }
}
