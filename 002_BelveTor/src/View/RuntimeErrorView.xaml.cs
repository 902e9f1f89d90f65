/*
 * Window whose code only builds its XAML-defined content in the constructor; no logic or state
 * lives in this code.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTor.Common;
using BelveTor.Model;
using BelveTor.Services;
using BelveTor.Common.WeakEvents;

namespace BelveTor.View
{
    /// <summary>
    /// Interaction logic for RuntimeErrorView.xaml
    /// </summary>
    public partial class RuntimeErrorView : Window
    {
        public RuntimeErrorView()
        {
            InitializeComponent();
        }
    }
}
