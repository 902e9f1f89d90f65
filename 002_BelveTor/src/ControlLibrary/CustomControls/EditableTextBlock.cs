using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BelveTor.ControlLibrary.CustomControls
{
    /// <summary>
    /// Text that turns into a text box while IsInEditMode is true. Enter or leaving the box keeps
    /// the typed text in Text; Escape drops it. Either way edit mode ends.
    /// </summary>
    public class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
                                                            typeof(EditableTextBlock), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool),
                                                            typeof(EditableTextBlock), new FrameworkPropertyMetadata(false, OnIsInEditModeChanged));

        private readonly TextBlock _textBlock = new TextBlock();
        private readonly TextBox _textBox = new TextBox();

        public EditableTextBlock()
        {
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            _textBox.Visibility = Visibility.Collapsed;
            _textBox.KeyDown += TextBox_KeyDown;
            _textBox.LostFocus += TextBox_LostFocus;

            Grid grid = new Grid();
            grid.Children.Add(_textBlock);
            grid.Children.Add(_textBox);
            Content = grid;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock editableTextBlock = (EditableTextBlock)d;
            if ((bool)e.NewValue)
            {
                editableTextBlock._textBox.Text = editableTextBlock.Text;
                editableTextBlock._textBlock.Visibility = Visibility.Collapsed;
                editableTextBlock._textBox.Visibility = Visibility.Visible;
                // Focus waits for the box to be laid out, since a collapsed box cannot take it.
                editableTextBlock.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    editableTextBlock._textBox.Focus();
                    editableTextBlock._textBox.SelectAll();
                }));
            }
            else
            {
                editableTextBlock._textBox.Visibility = Visibility.Collapsed;
                editableTextBlock._textBlock.Visibility = Visibility.Visible;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Text = _textBox.Text;
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                IsInEditMode = false;
                e.Handled = true;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // After Enter or Escape edit mode has already ended and the text is not taken again.
            if (IsInEditMode)
            {
                Text = _textBox.Text;
                IsInEditMode = false;
            }
        }
    }
}
