/*
 * Turns a read-only TextBox into the program's console. It appends DebugService output, and on an
 * input request it prints a prompt and unlocks typing after LastPromptIndex. Enter takes the text
 * after that index. If the text parses as a short, it is stored in DebugService.IOValue and
 * _WaitForEnter is set, releasing the simulator thread blocked in DebugService.Read. Close
 * detaches from the static events, which hold a reference to each subscriber until it is removed.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Media;

namespace HmmmIDE.Debugger
{
    public class Terminal : TextBox
    {
        public Terminal()
            : base()
        {
            IsReadOnly = true;
            DebugService.InputRequested += OnInputRequested;
            DebugService.OutputRequested += OnOutputRequested;
        }

        /// <summary>
        /// Start of the user's editable input; everything before it is earlier output or prompts.
        /// </summary>
        private volatile int LastPromptIndex;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (IsReadOnly)
            {
                if (IsSystemBeepEnabled) SystemSounds.Beep.Play();
                e.Handled = true;
                return;
            }
            // Typing before the prompt moves the caret to the end so the key lands in the input
            // area, but Back and Delete are swallowed.
            if (CaretIndex < LastPromptIndex)
            {
                if (IsSystemBeepEnabled) SystemSounds.Beep.Play();
                CaretIndex = Text.Length;
                e.Handled = false;
                if (e.Key == Key.Back || e.Key == Key.Delete) e.Handled = true;
            }
            else if (CaretIndex == LastPromptIndex && e.Key == Key.Back)
            {
                if (IsSystemBeepEnabled) SystemSounds.Beep.Play();
                e.Handled = true;
            }
            else if (CaretIndex == LastPromptIndex && e.Key == Key.Left)
            {
                if (IsSystemBeepEnabled) SystemSounds.Beep.Play();
                e.Handled = true;
            }
            if (!e.Handled && e.Key == Key.Return)
            {
                HandleEnterKey();
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
        private bool IsSystemBeepEnabled = true;

        public void Close()
        {
            DebugService.InputRequested -= OnInputRequested;
            DebugService.OutputRequested -= OnOutputRequested;
        }
        private void Write(string text)
        {
            string insertedText = text + (text.EndsWith("\n") ? "" : "\n");
            // Queued with BeginInvoke because output and input requests arrive on the simulator
            // thread. The prompt index moves by the full inserted length, so "Output: 7" adds 10
            // characters with its newline.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.Text += insertedText;
                this.CaretIndex = this.Text.Length;
                this.LastPromptIndex += insertedText.Length;
                this.Focus();
            }));
        }

        public void OnInputRequested(object sender, EventArgs e)
        {
            Write("Please Enter The Number");
            ChangeReadOnly(false);
        }

        private void ChangeReadOnly(bool isreadonly)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.IsReadOnly = isreadonly;

            }));
        }
        protected virtual void HandleEnterKey()
        {

            string input = Text.Substring(LastPromptIndex);
            this.Text += "\n";
            // The read-only change is queued, and a retry's ChangeReadOnly(false) is queued after
            // it, so a bad entry leaves input unlocked.
            ChangeReadOnly(true);
            // Moves the prompt past the input and its newline. With the prompt at 25 and "42"
            // typed, it becomes 28, the new end of the text.
            LastPromptIndex += input.Length + 1;
            short number = 0;
            if (short.TryParse(input, out number))
            {
                DebugService.IOValue = input;
                DebugService._WaitForEnter.Set();
            }
            else
            {
                Write("\nWrong Input, Please Try Again");
                OnInputRequested(typeof(Terminal), EventArgs.Empty);
            }

        }

        public void OnOutputRequested(object sender, DebugService.TerminalEventArg e)
        {
            Write("Output: " + e.Value);
        }
    }
}
