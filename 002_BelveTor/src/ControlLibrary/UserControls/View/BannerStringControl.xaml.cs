using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using BelveTor.UserControls.ViewModel;
using BelveTor.ViewModel.Parameters;
using Brushes = System.Windows.Media.Brushes;

namespace BelveTor.ControlLibrary.UserControls.View
{
    /// <summary>
    /// Interaction logic for BannerStringControl.xaml
    /// </summary>
    public partial class BannerStringControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Event PropertyChangedEventHandler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Document
        /// </summary>
        public FlowDocument Document
        {
            // Setting this runs Document_OnDocumentChanged, which places the new document, or an
            // empty one for null, into BannerRTB.
            get { return (FlowDocument)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }
        /// <summary>
        /// Document 
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(FlowDocument), typeof(BannerStringControl), new PropertyMetadata(Document_OnDocumentChanged));

        /// <summary>
        /// Gets or sets the mask.
        /// </summary>
        public ByteArrayValueViewModel CompareMask
        {
            // The getter reads CompareMask from the DataContext cast to
            // BannerStringControlViewModel, not from CompareMaskProperty, while the setter writes
            // CompareMaskProperty.
            get { return ((BannerStringControlViewModel)DataContext).CompareMask; }
            set { SetValue(BannerStringControl.CompareMaskProperty, value); }
        }
        /// <summary>
        /// CompareMask  
        /// </summary>
        public static readonly DependencyProperty CompareMaskProperty =
            DependencyProperty.Register("CompareMask", typeof(ByteArrayValueViewModel), typeof(BannerStringControl));
        /// <summary>
        /// PendingCompareMask
        /// </summary>        
        public static readonly DependencyProperty PendingCompareMaskProperty = DependencyProperty.Register("PendingCompareMask", typeof(List<byte>), typeof(BannerStringControl));

        /// <summary>
        /// Gets or sets the compare byte array.
        /// </summary>
        public ByteArrayValueViewModel CompareByteArray
        {
            get { return (ByteArrayValueViewModel)GetValue(BannerStringControl.CompareByteArrayProperty); }
            set { SetValue(BannerStringControl.CompareByteArrayProperty, value); }
        }
        /// <summary>
        /// CompareByteArray 
        /// </summary>
        public static readonly DependencyProperty CompareByteArrayProperty =
            DependencyProperty.Register("CompareByteArray", typeof(ByteArrayValueViewModel), typeof(BannerStringControl));

        /// <summary>
        /// Gets or sets the CompareString.
        /// </summary>
        public StringValueViewModel CompareString
        {
            get { return (StringValueViewModel)GetValue(BannerStringControl.CompareStringProperty); }
            set { SetValue(BannerStringControl.CompareStringProperty, value); }
        }
        /// <summary>
        /// Compare String
        /// </summary>
        public static readonly DependencyProperty CompareStringProperty =
            DependencyProperty.Register("CompareString", typeof(StringValueViewModel), typeof(BannerStringControl));

        private double _maxTextLength;
        private int _position;
        private int _length;
        /// <summary>
        /// Latest bytes from ToStream of the document text, refreshed on document change, every
        /// edit, apply, lost focus and Return; Length is derived from it.
        /// </summary>
        private byte[] _streamText;

        /// <summary>
        /// Raises PropertyChanged only when the value really changes; the constructor starts it at
        /// 1.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                if (_position != value)
                {
                    _position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// Holds half the byte count of _streamText and raises PropertyChanged only on a change.
        /// </summary>
        public int Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    _length = value;
                    NotifyPropertyChanged("Length");
                }
            }
        }
        public BannerStringControl()
        {
            InitializeComponent();
            // _position starts at 0, so setting 1 here differs and raises PropertyChanged for
            // Position.
            Position = 1;
        }

        /// <summary>
        /// Takes the plain text of the whole document and removes only the last
        /// Environment.NewLine, so a trailing paragraph break is left out while earlier breaks
        /// stay; an empty document gives "".
        /// </summary>
        public string GetDocumentText()
        {
            var textRange = new TextRange(BannerRTB.Document.ContentStart, BannerRTB.Document.ContentEnd);
            if(textRange.Text.Length > 0)
            {
               return ReplaceLastOccurrence(textRange.Text, Environment.NewLine, "");
            }
            return "";
        }

        /// <summary>
        /// The TextChanged handler is unhooked while the document is swapped, recolored and
        /// resized, so those edits don't start a rebuild, and is hooked back at the end.
        /// </summary>
        private static void Document_OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (BannerStringControl) d;
            control.BannerRTB.TextChanged -= control.BannerRTB_TextChanged;
            control.BannerRTB.Document = e.NewValue == null ? new FlowDocument() : (FlowDocument) e.NewValue;
            // Without a BannerStringControlViewModel as DataContext, _streamText keeps its earlier
            // bytes and Length below is taken from them.
            if (control.DataContext is BannerStringControlViewModel)
            {
                var bannerStringControlViewModel = (BannerStringControlViewModel)control.DataContext;
                control._streamText = bannerStringControlViewModel.ToStream(control.GetDocumentText());
            }
            // Two bytes count as one unit here, so a 10-byte stream gives Length 5, and no stream
            // gives 0.
            control.Length = control._streamText == null ? 0 : control._streamText.Length / 2;
            SyncCompareMask(d);
            control.UpdateMask();
            // All text goes black first, so only escapes in the new text end up orange-red.
            ResetAllDocumentColor(control.BannerRTB);
            HighLightAllBinaryText(control.BannerRTB);
            control.ResizeDocument();
            control.BannerRTB.TextChanged += control.BannerRTB_TextChanged;
        }

        private static void SyncCompareMask(DependencyObject d)
        {
            var b = (BannerStringControl) d;
        }

        private void BannerRTB_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The caret index is the length of the text from the document start up to the caret, in
        /// the same plain-text terms as GetDocumentText.
        /// </summary>
        public static int GetCaretIndex(RichTextBox control)
        {
            return (new TextRange(control.Document.ContentStart, control.CaretPosition).Text).Length;
        }

        /// <summary>
        /// Replaces the last occurrence of a Find string with a Replace string.
        /// </summary>
        /// <param name="Source">The string to be searched.</param>
        /// <param name="Find">The string that must be replaced.</param>
        /// <param name="Replace">The replacement string.</param>
        /// <returns></returns>
        public static string ReplaceLastOccurrence(string Source, string Find, string Replace)
        {
            // Place is where Find last starts; removing Find.Length characters there and inserting
            // Replace at the same spot leaves earlier occurrences untouched.
            int Place = Source.LastIndexOf(Find);
            string result = Source.Remove(Place, Find.Length).Insert(Place, Replace);
            return result;
        }

        /// <summary>
        /// BannerRTB_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BannerRTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Edits made before any Document is assigned are left as typed.
            if (Document == null) return;
            // Clearing the blocks and adding a new run below change the document, which would
            // raise this handler again if it stayed hooked.
            BannerRTB.TextChanged -= BannerRTB_TextChanged;
            // The caret is read before the rebuild so it can be put back afterwards.
            int index = GetCaretIndex(BannerRTB);
            var newText = GetDocumentText();
            var oldLength = newText.Length;
            var bannerStringControlViewModel = (BannerStringControlViewModel)((RichTextBox)sender).DataContext;
            // Text goes to bytes and back, so s is the form FromStream gives, and the document is
            // replaced by one paragraph holding just s.
            _streamText = bannerStringControlViewModel.ToStream(newText);
            BannerRTB.Document.Blocks.Clear();
            var s = BannerStringControlViewModel.FromStream(_streamText);
            // When the round trip changes the length, the caret moves back by the difference: with
            // oldLength 12, s.Length 10 and index 8 it becomes 6. When s.Length equals index, the
            // caret stays at the end.
            if (s.Length != index)
            {
                index = index - (oldLength - s.Length);
            }
            var run = new Run(s);
            BannerRTB.Document.Blocks.Add(new Paragraph(run));
            // CaretPosition is first set to ContentStart, and the offset below is counted from the
            // start of the new run's text.
            BannerRTB.CaretPosition = BannerRTB.Document.ContentStart;
            // The offset counts from the start of the new run; Math.Max keeps a negative shift at
            // the run's start.
            BannerRTB.CaretPosition = run.ContentStart.GetPositionAtOffset(Math.Max(0, index), LogicalDirection.Forward);
            ResetAllDocumentColor(BannerRTB);
            HighLightAllBinaryText(BannerRTB);
            ResizeDocument();
            Length = _streamText.Length/2;
            BannerRTB.TextChanged += BannerRTB_TextChanged;
            // The view model receives the round-tripped string, not the text as typed.
            bannerStringControlViewModel.CompareString = s;
        }

        /// <summary>
        /// BannerRTB_SizeChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BannerRTB_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeDocument();
        }

        /// <summary>
        /// MaskButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaskButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyMask(true);
        }

        /// <summary>
        /// UnMaskButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnMaskButton_Click(object sender, RoutedEventArgs e)
        {
            ApplyMask(false);
        }

        /// <summary>
        /// ApplyButton_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model comes from the button's DataContext; the new bytes are copied into a
            // fresh list for CompareByteArray.
            var newText = GetDocumentText();
            var bannerStringControlViewModel = (BannerStringControlViewModel)((System.Windows.Controls.Button)sender).DataContext;
            _streamText = bannerStringControlViewModel.ToStream(newText);
            CompareByteArray.ParameterValue = new List<byte>(_streamText);
            SetCompareMask();
            ResizeDocument();
        }

        private void SetCompareMask()
        {
        }

        /// <summary>
        /// Zooms only when Control alone is held, and marks the event handled so the box doesn't
        /// also scroll.
        /// </summary>
        private void BannerRTB_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            e.Handled = true;

            // Wheel up grows the font by 1; wheel down shrinks it only while it is above 5, so
            // from 6 it reaches 5 and stops.
            if (e.Delta > 0)
            {
                BannerRTB.FontSize += 1;
                ResizeDocument();
            }
            else if (BannerRTB.FontSize > 5)
            {
                BannerRTB.FontSize -= 1;
                ResizeDocument();
            }
        }

        
        /// <summary>
        /// Marks (white on light gray) or unmarks (black on white) the one character after the
        /// caret, records '1' or '0' for it in CompareMask, and moves the caret one step on.
        /// </summary>
        private void ApplyMask(bool isApplied)
        {
            BannerRTB.TextChanged -= BannerRTB_TextChanged;
            var foreColor = isApplied ? Brushes.White : Brushes.Black;
            var backColor = isApplied ? Brushes.LightGray : Brushes.White;

            var currentSelectionStart = BannerRTB.Document.ContentStart;
            var currentSelectionEnd = BannerRTB.CaretPosition;
            TextPointer newStartPointer = null;
            TextSelection initialSelection = null;

            // Picks a position after the caret: inside text, the next context position ends the
            // current text run; at an element end, the next insertion position is used. Past the
            // last content none is found and the method returns early.
            switch (currentSelectionEnd.GetPointerContext(LogicalDirection.Forward))
            {
                case TextPointerContext.ElementStart:
                    newStartPointer = currentSelectionEnd.GetNextContextPosition(LogicalDirection.Forward);
                    break;
                case TextPointerContext.ElementEnd:
                    newStartPointer = currentSelectionEnd.GetNextInsertionPosition(LogicalDirection.Forward);
                    break;
                case TextPointerContext.EmbeddedElement:
                    newStartPointer = currentSelectionEnd.GetNextContextPosition(LogicalDirection.Forward);
                    break;
                case TextPointerContext.Text:
                    newStartPointer = currentSelectionEnd.GetNextContextPosition(LogicalDirection.Forward);
                    break;
                default:
                    break;
            }

            if (newStartPointer == null)
            {
                BannerRTB.Focus();
                // The handler was unhooked at the top, so this early exit must hook it back.
                BannerRTB.TextChanged += BannerRTB_TextChanged;
                return;
            }

            // Highlight the initial selection
            BannerRTB.Selection.Select(currentSelectionEnd, newStartPointer);
            initialSelection = BannerRTB.Selection;

            // Nothing is marked when there is nothing between the caret and the chosen position.
            if (!initialSelection.IsEmpty)
            {
                TextSelection tempSelection = BannerRTB.Selection;
                // Narrows the selection to a single symbol after the caret before coloring it.
                newStartPointer = tempSelection.Start.GetPositionAtOffset(1, LogicalDirection.Forward);

                if (newStartPointer != null)
                {
                    tempSelection.Select(currentSelectionEnd, newStartPointer);
                    initialSelection = BannerRTB.Selection;

                    if (!initialSelection.IsEmpty)
                    {
                        initialSelection.ApplyPropertyValue(TextElement.ForegroundProperty, foreColor);
                        initialSelection.ApplyPropertyValue(TextElement.BackgroundProperty, backColor);
                    }
                }
                var range1 = new TextRange(currentSelectionStart, currentSelectionEnd);
                // The mask index is the text length before the caret; with the caret after "abc",
                // masking writes byte 49 ('1') at index 3, and unmasking writes 48 ('0').
                CompareMask.ParameterValue[range1.Text.Length] = (isApplied ? (byte)49 : (byte)48);
                UpdateMask();
                CompareMask.Parameter.PushValueToServer();
            }

            // Reset caret position after highlighting.
            BannerRTB.CaretPosition = newStartPointer;
            BannerRTB.Focus();
            ResizeDocument();
            BannerRTB.TextChanged += BannerRTB_TextChanged;
        }

        private void UpdateMask()
        {
        }

        /// <summary>
        /// Only the foreground is reset; backgrounds such as mask shading are left as they are.
        /// </summary>
        public static void ResetAllDocumentColor(RichTextBox rtb)
        {
            var tr = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            tr.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.Black));
        }

        /// <summary>
        /// Repeatedly finds the next escape, colors it unless a backslash comes right before it,
        /// and resumes from the match end, so the scan always moves forward. Returns true only when
        /// at least one escape was colored.
        /// </summary>
        public static bool HighLightAllBinaryText(RichTextBox richTextBox)
        {
            var num = 0;
            var searchRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
            while (true) {
              var  foundRange = FindBinaryInRange(searchRange);
                if (foundRange == null) break;
                var isEscapeSlashFound = IsEscapeSlashFound(foundRange);
                if (!isEscapeSlashFound)
                {
                    foundRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(Colors.OrangeRed));
                    num++;
                }
                // The next search starts at the end of this match, so overlapping text is not
                // matched twice.
                searchRange = new TextRange(foundRange.End.GetPositionAtOffset(0), richTextBox.Document.ContentEnd);
            }
            if (num <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks at the single symbol before the match. For the text \\x41 the match begins at the
        /// second backslash, the symbol before it is '\', and true is returned. Empty or longer
        /// text gives false.
        /// </summary>
        public static bool IsEscapeSlashFound(TextRange foundRange)
        {
            TextRange match = new TextRange(foundRange.Start.GetPositionAtOffset(-1), foundRange.Start);
            if (match.Text.Length > 1 || match.Text.Length < 1)
            {
                return false;
            }
            else
            {
                if (match.Text[0] == '\\')
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a binary escape sequence (\xHH or \uHHHH) in a TextRange.
        /// </summary>
        /// <param name="searchRange"></param>
        /// <returns></returns>
        public static TextRange FindBinaryInRange(TextRange searchRange)
        {
            char start = '\\';

            int offset = searchRange.Text.IndexOf(start);
            const string pattern = @"\x";
            const string wideBytePattern = @"\u";

            if (offset < 0)
            {
                return null;
            }
            else
            {
                // The walk stops at the range end, or when a pointer can't move further (null).
                for (TextPointer current = searchRange.Start.GetPositionAtOffset(offset);
                     current != searchRange.End;
                     current = current.GetPositionAtOffset(1))
                {
                    if (current == null) break;
                    // Byte is escaped as = \x41 (ASCII: 'A')

                    TextPointer wideCharStart = current.GetPositionAtOffset(pattern.Length);
                    if (wideCharStart != null)
                    {
                        TextRange hexWideCharMatchStart = new TextRange(current, wideCharStart);

                        if (hexWideCharMatchStart.Text == pattern)
                        {
                            //current + (digits[0..1])
                            TextRange last2 = new TextRange(current.GetPositionAtOffset(pattern.Length),
                                                                current.GetPositionAtOffset(pattern.Length + 2));
                            // Both characters must pass IsOnlyHexInString: "\x41" gives a
                            // four-symbol range, and "\x4G" is skipped.
                            if (last2.Text.Length == 2 && BannerStringControlViewModel.IsOnlyHexInString(last2.Text))
                            {
                                return new TextRange(current, current.GetPositionAtOffset(pattern.Length + 2));
                            }
                        }
                        else if (hexWideCharMatchStart.Text == wideBytePattern)
                        {
                            TextPointer rangeStart = current.GetPositionAtOffset(2);
                            TextPointer rangeEnd = current.GetPositionAtOffset(wideBytePattern.Length + 4);

                            if (rangeStart == null || rangeEnd == null)
                            {
                                break;
                            }

                            // Wide Character in UTF16 is escaped as = \u0041 (ASCII: 'A')
                            TextRange lastThreeInWideCharMatch = new TextRange(rangeStart, rangeEnd);
                            if (lastThreeInWideCharMatch.Text.Length == 4 &&
                                BannerStringControlViewModel.IsOnlyHexInString(lastThreeInWideCharMatch.Text))
                            {
                                return new TextRange(current,
                                                     current.GetPositionAtOffset(pattern.Length + 4));
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Splits on '\n', trims each line, and measures it with BannerRTB's font family and font
        /// size cut to an int (12.7 becomes 12). It returns the largest width.
        /// </summary>
        private double GetCrlfIndex(string navigatorText)
        {
            double returnIndex = -1;
            foreach (var s in navigatorText.Split('\n'))
            {
                System.Drawing.Size size = System.Windows.Forms.TextRenderer.MeasureText(s.Trim(), new System.Drawing.Font(BannerRTB.FontFamily.ToString(),
                           (int)BannerRTB.FontSize));
                if (size.Width > returnIndex)
                    returnIndex = size.Width;
            }

            return returnIndex;
        }

        /// <summary>
        /// ResizeDocument
        /// </summary>
        private void ResizeDocument()
        {
        }

        /// <summary>
        /// Raises PropertyChanged only when someone has subscribed.
        /// </summary>
        protected virtual void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Leaving the box commits the current text as bytes to CompareByteArray without rebuilding
        /// the document.
        /// </summary>
        private void BannerRTB_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var newText = GetDocumentText();
            var bannerStringControlViewModel = (BannerStringControlViewModel)((RichTextBox)sender).DataContext;
            _streamText = bannerStringControlViewModel.ToStream(newText);
            CompareByteArray.ParameterValue = new List<byte>(_streamText);
        }

        private void BannerRTB_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return commits the bytes like losing focus does, and marking it handled keeps the
            // box from inserting a line break.
            if (e.Key == Key.Return)
            {
                var newText = GetDocumentText();
                var bannerStringControlViewModel = (BannerStringControlViewModel)((RichTextBox)sender).DataContext;
                _streamText = bannerStringControlViewModel.ToStream(newText);
                CompareByteArray.ParameterValue = new List<byte>(_streamText);
                e.Handled = true;
            }
        }
    }
}
