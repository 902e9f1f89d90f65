/*
 * An Image whose IconColor dependency property, defaulting to a green brush, is copied into the
 * IconGeometryDrawing declared in its XAML whenever the property changes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelveTor.ControlLibrary.UserControls.View
{
    public partial class ExclaimationIcon : Image
    {
        public ExclaimationIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only a change of value runs OnIconColorPropertyChanged, and the green default alone does
        /// not, so the drawing keeps its XAML brush until IconColor is set.
        /// </summary>
        public static readonly DependencyProperty IconColorProperty = DependencyProperty.Register(
            "IconColor", typeof (Brush), typeof (ExclaimationIcon),
            new PropertyMetadata(Brushes.Green, OnIconColorPropertyChanged));

        public Brush IconColor
        {
            get { return (Brush) GetValue(IconColorProperty); }
            set { SetValue(IconColorProperty, value); }
        }

        private static void OnIconColorPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as ExclaimationIcon).IconColor = (Brush) e.NewValue;
            (source as ExclaimationIcon).IconGeometryDrawing.Brush = (Brush) e.NewValue;
        }
    }
}
