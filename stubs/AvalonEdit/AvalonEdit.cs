// Stand-in for the AvalonEdit library, which NuGet does not serve on this machine.
// It holds only what the HMMM IDE uses: an editor built on a plain TextBox whose document
// keeps its text and its lines, a completion list, and a highlighting loader that reads the
// definition's name (nothing is coloured). On Windows the IDE builds against the real package.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            TextArea = new TextArea();
            Content = TextArea;
        }

        public TextArea TextArea { get; private set; }
        public TextDocument Document { get { return TextArea.Document; } }
        public string Text { get { return Document.Text; } set { Document.Text = value; } }
        public int CaretOffset { get { return TextArea.CaretIndex; } set { TextArea.CaretIndex = value; } }
        public bool IsReadOnly { get { return TextArea.IsReadOnly; } set { TextArea.IsReadOnly = value; } }
        /// <summary>
        /// Only stored here; unlike AvalonEdit, where setting it to true adds a line-number margin,
        /// no margin is ever shown.
        /// </summary>
        public bool ShowLineNumbers { get; set; }
        public IHighlightingDefinition SyntaxHighlighting { get; set; }

        public void Select(int start, int length)
        {
            TextArea.Select(start, length);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int Length { get; set; }
        public int EndOffset { get { return StartOffset + Length; } }
        int ISegment.Offset { get { return StartOffset; } }
    }

    public sealed class DocumentLine : ISegment
    {
        internal DocumentLine(int lineNumber, int offset, int length)
        {
            LineNumber = lineNumber;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return Offset + Length; } }
    }

    public struct TextLocation
    {
        public TextLocation(int line, int column)
            : this()
        {
            Line = line;
            Column = column;
        }

        public int Line { get; private set; }
        public int Column { get; private set; }
    }

    public sealed class TextDocument : INotifyPropertyChanged
    {
        private string _text = "";
        private readonly List<DocumentLine> _lines = new List<DocumentLine> { new DocumentLine(1, 0, 0) };

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler TextChanged;

        public string Text
        {
            get { return _text; }
            set { Replace(0, _text.Length, value); }
        }

        public IList<DocumentLine> Lines { get { return _lines.AsReadOnly(); } }
        public int LineCount { get { return _lines.Count; } }

        public DocumentLine GetLineByNumber(int number)
        {
            return _lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            // AvalonEdit throws for an offset below zero or past the end of the text, but this
            // stub does not: a negative offset gives null, and an offset past the end gives the
            // last line.
            return _lines.FindLast(line => line.Offset <= offset);
        }

        public TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }

        public int GetOffset(TextLocation location)
        {
            return GetLineByNumber(location.Line).Offset + location.Column - 1;
        }

        public string GetText(int offset, int length)
        {
            return _text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text)
        {
            int oldLineCount = _lines.Count;
            _text = _text.Remove(offset, length).Insert(offset, text ?? "");
            // Every edit builds new DocumentLine objects, so a line fetched before an edit keeps
            // its old offset and number here, whereas AvalonEdit updates its existing line
            // objects.
            _lines.Clear();
            int start = 0;
            int end;
            // Only '\n' ends a line here; AvalonEdit also treats a lone '\r' as a line break.
            while ((end = _text.IndexOf('\n', start)) >= 0)
            {
                int lineLength = end > start && _text[end - 1] == '\r' ? end - 1 - start : end - start;
                _lines.Add(new DocumentLine(_lines.Count + 1, start, lineLength));
                start = end + 1;
            }
            _lines.Add(new DocumentLine(_lines.Count + 1, start, _text.Length - start));
            if (TextChanged != null)
            {
                TextChanged(this, EventArgs.Empty);
            }
            OnPropertyChanged("Text");
            if (oldLineCount != _lines.Count)
            {
                OnPropertyChanged("LineCount");
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            Document = new TextDocument();
            Document.TextChanged += (sender, e) =>
            {
                if (Text != Document.Text)
                {
                    int caret = CaretIndex;
                    Text = Document.Text;
                    CaretIndex = Math.Min(caret, Text.Length);
                }
            };
            AddHandler(TextInputEvent, new TextCompositionEventHandler((sender, e) =>
            {
                if (TextEntered != null)
                {
                    TextEntered(this, e);
                }
            }), true);
        }

        public TextDocument Document { get; private set; }
        public event TextCompositionEventHandler TextEntering;
        public event TextCompositionEventHandler TextEntered;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (TextEntering != null)
            {
                TextEntering(this, e);
            }
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (Document.Text != Text)
            {
                Document.Text = Text;
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData
    {
        ImageSource Image { get; }
        string Text { get; }
        object Content { get; }
        object Description { get; }
        double Priority { get; }
        void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs);
    }

    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            CompletionData = new ObservableCollection<ICompletionData>();
            ItemsSource = CompletionData;
            // Only Content is displayed; the Image and Priority of each entry are ignored, unlike
            // AvalonEdit.
            DisplayMemberPath = "Content";
            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(ToolTipProperty, new Binding("Description")));
            ItemContainerStyle = itemStyle;
        }

        public IList<ICompletionData> CompletionData { get; private set; }
        public event EventHandler InsertionRequested;

        public void RequestInsertion(EventArgs e)
        {
            if (InsertionRequested != null)
            {
                InsertionRequested(this, e);
            }
        }
    }

    public class CompletionWindow : Window
    {
        public CompletionWindow(TextArea textArea)
        {
            int startOffset = textArea.CaretIndex;
            Owner = GetWindow(textArea);
            WindowStyle = WindowStyle.None;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowActivated = false;
            CompletionList = new CompletionList();
            Content = CompletionList;
            // Double-clicking is the only way to insert here. AvalonEdit also inserts on Enter or
            // Tab, filters the list as the user types, and closes when the caret leaves the
            // segment; this stub does none of that.
            CompletionList.MouseDoubleClick += (sender, e) => CompletionList.RequestInsertion(e);
            CompletionList.InsertionRequested += (sender, e) =>
            {
                var data = CompletionList.SelectedItem as ICompletionData;
                if (data != null)
                {
                    data.Complete(textArea, new TextSegment { StartOffset = startOffset, Length = textArea.CaretIndex - startOffset }, e);
                }
                Close();
            };
        }

        public CompletionList CompletionList { get; private set; }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private static readonly HighlightingManager _instance = new HighlightingManager();

        public static HighlightingManager Instance { get { return _instance; } }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private sealed class XmlHighlightingDefinition : IHighlightingDefinition
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// The resolver is ignored, and no highlighting rules are read; a root element without a
        /// name attribute gives a definition whose Name is null.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            reader.MoveToContent();
            return new XmlHighlightingDefinition { Name = reader.GetAttribute("name") };
        }
    }
}
