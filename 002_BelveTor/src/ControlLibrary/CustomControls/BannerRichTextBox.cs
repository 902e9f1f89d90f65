/*
 * Lookless control that declares document, selection and highlight dependency properties and
 * leaves all rendering to a default style keyed on its own type. Each of the four properties is
 * registered with the same static change callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;


namespace BelveTor.ControlLibrary.CustomControls
{
    public class BannerRichTextBox : Control
    {
           
        /// <summary>
        /// The metadata sets no default value, so Document is null until it is set or bound.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            "Document", typeof( FlowDocument ), typeof( BannerRichTextBox ), new PropertyMetadata( OnDocumentChanged ) );

        /// <summary>
        /// Boolean properties registered without a default value start as false.
        /// </summary>
        public static readonly DependencyProperty IsInactiveSelectionHighlightEnabledProperty =
            DependencyProperty.Register(
                "IsInactiveSelectionHighlightEnabled", typeof( bool ), typeof( BannerRichTextBox ),
                new PropertyMetadata( OnDocumentChanged ) );

        public static readonly DependencyProperty IsSelectionActiveProperty = DependencyProperty.Register(
            "IsSelectionActive", typeof( bool ), typeof( BannerRichTextBox ), new PropertyMetadata( OnDocumentChanged ) );

        public static readonly DependencyProperty SelectionBrushProperty = DependencyProperty.Register(
            "SelectionBrush", typeof( Brush ), typeof( BannerRichTextBox ), new PropertyMetadata( OnDocumentChanged ) );

         
        /// <summary>
        /// Overriding the default style key makes WPF look up a style whose key is this type.
        /// Without such a style in the theme the control has no template and shows nothing.
        /// </summary>
        static BannerRichTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof( BannerRichTextBox ), new FrameworkPropertyMetadata( typeof( BannerRichTextBox ) ) );
        }

        
        /// <summary>
        /// These CLR wrappers only forward to GetValue and SetValue; XAML and bindings set the
        /// dependency property directly and bypass them.
        /// </summary>
        public FlowDocument Document
        {
            get { return (FlowDocument)GetValue( DocumentProperty ); }
            set { SetValue( DocumentProperty, value ); }
        }

        public bool IsInactiveSelectionHighlightEnabled
        {
            get { return (bool)GetValue( IsInactiveSelectionHighlightEnabledProperty ); }
            set { SetValue( IsInactiveSelectionHighlightEnabledProperty, value ); }
        }

        public bool IsSelectionActive
        {
            get { return (bool)GetValue( IsSelectionActiveProperty ); }
            set { SetValue( IsSelectionActiveProperty, value ); }
        }

        public Brush SelectionBrush
        {
            get { return (Brush)GetValue( SelectionBrushProperty ); }
            set { SetValue( SelectionBrushProperty, value ); }
        }

        static void OnDocumentChanged( DependencyObject item, DependencyPropertyChangedEventArgs e )
        {
        }
    }
}
