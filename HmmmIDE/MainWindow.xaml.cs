/*
 * Main editor window: it loads command tables and highlighting, attaches a RegisterTracker and
 * offers completion of command names and registers. Typing a space opens a list of commands, or of
 * registers r0 to r15 once the line holds a command. Text changes add an asterisk to the title.
 * New, open, close and window closing first offer to save. Code runs either through an external
 * console program fed a temporary file, or in the in-IDE debugger with the editor made read-only.
 */
using MahApps.Metro.Controls;
using HmmmIDE.Syntax;
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection.Emit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using MahApps.Metro.Controls.Dialogs;
using System.Xml;
using System.Text.RegularExpressions;
using HmmmIDE.Intellisense;
using System.Diagnostics;
using HmmmIDE.Debug;

namespace HmmmIDE
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Non-null only while a completion list is open; TextArea_TextEntering relies on this to
        /// know whether to commit.
        /// </summary>
        private CompletionWindow _completionWindow;
        private Assembly _myAssembly;
        private static Regex _inputNumber;
        /// <summary>
        /// Changed only through IsChanged, so the title stays in step with it.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// Completion entry whose Description shows the command description and usage on two lines.
        /// Choosing it replaces the typed segment with Text.
        /// </summary>
        public class InstructionCompletionData : ICompletionData
        {
            public InstructionCompletionData(string text, string description, string usage)
            {

                this.Text = text;
                this.strDescription = description;
                this.Usage = usage;

            }
            public ImageSource Image
            {
                get { return null; }
            }

            public string Text { get; private set; }
            public string strDescription { get; private set; }
            public string Usage { get; private set; }

            public object Content
            {
                get { return this.Text; }
            }

            public object Description
            {
                get
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(string.Format("Description: {0}", strDescription));
                    sb.AppendLine(string.Format("Usage: {0}", Usage));
                    return sb.ToString();
                }
            }

            public void Complete(TextArea textArea, ISegment completionSegment,
                EventArgs insertionRequestEventArgs)
            {
                textArea.Document.Replace(completionSegment, Text);
            }

            public double Priority
            {
                get { return 0; }
            }
        }

        public static readonly RoutedUICommand About =
            new RoutedUICommand("About Box", "About", typeof(MainWindow));
        public static readonly RoutedUICommand RunPython =
            new RoutedUICommand("Run Code via Python", "RunPython", typeof(MainWindow));
        public static readonly RoutedUICommand RunIDE =
            new RoutedUICommand("Run Code", "RunIDE", typeof(MainWindow));

        /// <summary>
        /// An empty name keeps the stored WinTitle, so callers can toggle just the asterisk. A
        /// non-empty name also becomes the new WinTitle.
        /// </summary>
        private void UpdateTitle(string name, bool change)
        {
            if (name.Length == 0)
            {
                this.Title = WinTitle + (change ? "*" : "") + " - HMMM IDE";
            }
            else
            {
                WinTitle = name;
                this.Title = name + (change ? "*" : "") + " - HMMM IDE";
            }

       }


        /// <summary>
        /// Only a real transition touches the title: false to true adds the asterisk and true to
        /// false removes it. Assigning the current value does nothing.
        /// </summary>
        private bool IsChanged
        {
            get { return _isChanged; }
            set 
            {
                if (!_isChanged)
                {
                    if (value)
                    {
                        UpdateTitle("", true);
                        _isChanged = value;

                    }
                }
                
                else if (_isChanged && !value)
                {
                    UpdateTitle("", false);
                    _isChanged = value;
                }
            }
        }
        private List<ICompletionData> _commandCompletionData;
        private List<ICompletionData> _registerCompletionData;

        /// <summary>
        /// Last file name shown in the title, reused when UpdateTitle gets an empty name.
        /// </summary>
        private string WinTitle = "untitled.hmmm";
        /// <summary>
        /// Empty means the text has never been saved, which makes Save ask for a path.
        /// </summary>
        private string _filePath = "";

        private RegisterTracker _registerTracker;


        public MainWindow()
        {
            InitializeComponent();

            this._myAssembly = Assembly.GetExecutingAssembly();
            // Must run before the command completion list is built below, which reads
            // CommandDescription and CommandUsage.
            SyntaxManager.Load();
            LoadHighLightRule();
            hmmmEditor.TextArea.TextEntering += TextArea_TextEntering;
            hmmmEditor.TextArea.TextEntered += TextArea_TextEntered;
            hmmmEditor.Document.TextChanged += IsCodeChanged;
            // Matches text like "n r1, ": a command ending in 'n', a register and a comma. At that
            // point a number is expected rather than a register.
            _inputNumber = new Regex(@"n\s{1,}r\d{1,}\s*,\s*");
            hmmmEditor.Focus();
            // Created after this window subscribed to TextEntered, so on each typed text the
            // tracker's handler runs after the completion handler.
            _registerTracker = new RegisterTracker(hmmmEditor);

            UpdateTitle("untitled.hmmm", false);
            //load regisers completion data
            _registerCompletionData = new List<ICompletionData>();
            // Sixteen register entries, r0 to r15, without description or usage.
            for (int i = 0; i < 16; i++)
            {
                _registerCompletionData.Add(new InstructionCompletionData(string.Format("r{0}", i),"", ""));
            }

            //load instructions completion data
            _commandCompletionData = new List<ICompletionData>();
            // One entry per command key; each key must also exist in CommandUsage or the lookup
            // throws.
            foreach (var command in SyntaxManager.CommandDescription)
            {
                _commandCompletionData.Add(
                    new InstructionCompletionData(command.Key, 
                        SyntaxManager.CommandDescription[command.Key],SyntaxManager.CommandUsage[command.Key]));
            }
        }

        private void IsCodeChanged(object sender, EventArgs e)
        {
            
            IsChanged = true;
        }

        private void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            // Completion only opens after a space that is not inside a comment.
            if (e.Text == " ")
            {
                DocumentLine line = hmmmEditor.Document.GetLineByOffset(hmmmEditor.CaretOffset);
                string text = hmmmEditor.Document.GetText(line);

                if (IsInComment())
                {
                    return;
                }
                //check if the command is input,  otherwise ask the 
                //register number is input
                bool isCommandInserted = false;
                // A command counts as present when its name appears anywhere in the line as a
                // substring, and every key is checked even after a hit.
                foreach (var commandString in SyntaxManager.CommandDescription.Keys)
                {
                    if (text.Contains(commandString))
                    {
                        isCommandInserted = true;
                    }
                }

                _completionWindow = new CompletionWindow(hmmmEditor.TextArea);
                _completionWindow.AllowsTransparency = true;
                
                IList<ICompletionData> data = _completionWindow.CompletionList.CompletionData;
                if (isCommandInserted)
                {
                    // After a command, a register and a comma, a number is expected, so no list is
                    // shown and the field is cleared again.
                    if (ShouldInputNumber(text))
                    {
                        _completionWindow = null;
                        return;
                    }
                    foreach (var registerString in _registerCompletionData)
                    {
                        data.Add(registerString);
                    }
                }
                else
                {
                    foreach (var instruction in _commandCompletionData)
                    {
                        data.Add(instruction);
                    }
                }
                _completionWindow.Show();
                // Clearing the field on close tells TextArea_TextEntering that no list is open.
                _completionWindow.Closed += delegate {
                    _completionWindow = null;
                };
            }
        }

        /// <summary>
        /// While a list is open, a typed space or comma first commits the selected entry, before
        /// the character itself is inserted.
        /// </summary>
        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && _completionWindow != null)
            {
                if (e.Text[0] == ' ' || e.Text[0] == ',')
                {
                    _completionWindow.CompletionList.RequestInsertion(e);
                }
            }

        }

        private bool ShouldInputNumber(string text)
        {
            return _inputNumber.IsMatch(text);
        }

        /// <summary>
        /// Walks backwards from the character just before the caret to the start of its line and
        /// returns true at the first '#'. It is called right after a character is typed, so the
        /// caret is at least 1. On the first line the bound is 1, so the read at --offset never
        /// goes below offset 0.
        /// </summary>
        private bool IsInComment()
        {
            int currentOffset = hmmmEditor.CaretOffset-1;
            TextLocation location = hmmmEditor.Document.GetLocation(currentOffset);
            int offset = hmmmEditor.Document.GetOffset(location);
            string currentChar = hmmmEditor.Document.GetText(offset,1);
            DocumentLine currentLine = hmmmEditor.Document.GetLineByOffset(hmmmEditor.CaretOffset);

            int lineStart = currentLine.Offset != 0 ? currentLine.Offset :1;
            while (offset >= lineStart) 
            {
                if (currentChar.Equals("#"))
                {
                    return true;
                }
                currentChar = hmmmEditor.Document.GetText(--offset, 1);
            }
            return false;
            
        }

        private void LoadHighLightRule()
        {

            // The highlighting definition is an embedded XML resource, and the name must match its
            // manifest path.
            using (Stream s = _myAssembly.GetManifestResourceStream("HmmmIDE.Syntax.SyntaxHighLight.xml"))
            {
                using (XmlTextReader reader = new XmlTextReader(s))
                {
                    this.hmmmEditor.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);

                }
            }
        }

        /// <summary>
        /// Shared by all window commands, so they are always enabled.
        /// </summary>
        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void NewCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!PromptChange())
            {
                return;
            }
            UpdateTitle("untitled.hmmm", false);
            // Setting Text raises TextChanged and marks the code changed, so the flag is reset
            // afterwards.
            hmmmEditor.Text = "";
            _filePath = string.Empty;
            IsChanged = false;
        }

        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!PromptChange())
            {
                return;
            }
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.Filter = "Hmmm File|*.hmmm|Text File|*.txt";
            if (openFileDlg.ShowDialog() == true)
            {
                using (StreamReader reader = new StreamReader(openFileDlg.FileName))
                {
                    // Loading the text marks the code changed through TextChanged, so IsChanged is
                    // cleared after the title update.
                    hmmmEditor.Text = reader.ReadToEnd();
                }
                UpdateTitle(System.IO.Path.GetFileName(openFileDlg.FileName), false);
                _filePath = openFileDlg.FileName;
                IsChanged = false;
            }
        }

        /// <summary>
        /// True when the caller may discard the current text: nothing is unsaved, the user chose
        /// No, or the user chose Yes and the save cleared IsChanged. Cancelling the prompt returns
        /// false. Cancelling the save dialog also returns false, because IsChanged stays set.
        /// </summary>
        private bool  PromptChange()
        {
            if (IsChanged)
            { 
                MessageBoxResult result = MessageBox.Show("Code has not been saved. Do you want to save your code?", "Warning", MessageBoxButton.YesNoCancel);
                if (result == MessageBoxResult.Yes) 
                {
                    // The handler ignores its arguments, so nulls are passed.
                    SaveCommand_Executed(null, null);
                    return !IsChanged;
                }
                else if (result == MessageBoxResult.No)
                {
                    return true;
                }
                return false;
                
            }
            return true;
        }
        private void SaveCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Without a current path this behaves like Save As. The changed flag is cleared only
            // after a file is written.
            if (string.IsNullOrEmpty(_filePath))
            {
                SaveFileDialog saveDlg = new SaveFileDialog();
                saveDlg.Filter = "Hmmm File|*.hmmm|Text File|*.txt";
                if (saveDlg.ShowDialog() == true)
                {
                    WriteCodeToFile(saveDlg.FileName);
                    IsChanged = false;
                }
            }
            else
            {
                WriteCodeToFile(_filePath);
                IsChanged = false;
            }
        }

        /// <summary>
        /// Overwrites the file (append is false) and makes it the current path and title.
        /// </summary>
        private void WriteCodeToFile(string path)
        {
            using (TextWriter writer = new StreamWriter(path, false))
            {
                writer.Write(hmmmEditor.Text);
            }
            UpdateTitle(System.IO.Path.GetFileName(path), false);
            _filePath = path;
        }

        private void SaveAsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog saveDlg = new SaveFileDialog();
            saveDlg.Filter = "Hmmm File|*.hmmm|Text File|*.txt";
            if (saveDlg.ShowDialog() == true)
            {
                WriteCodeToFile(saveDlg.FileName);
                IsChanged = false;
            }
        }

        private void CommandClose(object sender, ExecutedRoutedEventArgs e)
        {
            if (PromptChange())
            {
                Close();
            }
        }

        private void RunCodeViaPython(object sender, ExecutedRoutedEventArgs e)
        {
            // Expects HmmmConsole.exe beside the running assembly and stops with a message when it
            // is absent.
            string codeLocation = System.IO.Path.GetDirectoryName(_myAssembly.Location);
            string filePath = System.IO.Path.Combine(codeLocation, "HmmmConsole.exe");
            if (!File.Exists(filePath))
            {
                // The dialog is not awaited, so the method returns while it is still shown.
                DialogManager.ShowMessageAsync(this, "Warning", "HmmmConsole.exe not found. Running aborted.");
               
                return;
            }

            // The editor text is written to a fresh temporary file, whose quoted path is the
            // process's only argument. The process is started without waiting for it.
            String tmp = System.IO.Path.GetTempFileName();

            ProcessStartInfo processInfo = new ProcessStartInfo();
            processInfo.FileName = filePath;
            processInfo.Arguments = "\"" + tmp + "\"";

            using (TextWriter writer = new StreamWriter(tmp))
            {
                writer.Write(hmmmEditor.Document.Text);
            }
            Process.Start(processInfo);

        }

        private void RunCodeViaIDE(object sender, ExecutedRoutedEventArgs e)
        {
            // Renumbering may rewrite lines and raise TextChanged, so the changed flag is saved
            // and restored around it.
            bool isChanged = IsChanged;
            _registerTracker.UpdateRegisterNumber();
            IsChanged = isChanged;
            // The debugger gets the freshly numbered instructions, and the editor is made
            // read-only before its window is shown.
            Debug.Debugger debugger = new Debug.Debugger(_registerTracker.InstructionList.ToArray(),this.hmmmEditor);
            hmmmEditor.IsReadOnly = true;
            debugger.Show();
        }

        private void AboutDialog(object sender, ExecutedRoutedEventArgs e)
        {
         
            // Shows the running assembly's version in an unawaited dialog.
            string message = string.Format("HMMM IDE: \nVersion: {0}\nWriter: Lorin Vasque", _myAssembly.GetName().Version.ToString());
            DialogManager.ShowMessageAsync(this, "About", message);
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
           
            // A Cancel in the save prompt, or a cancelled save dialog, keeps the window open.
            if (!PromptChange())
            {
                e.Cancel = true;
            }
        }

    }
}
