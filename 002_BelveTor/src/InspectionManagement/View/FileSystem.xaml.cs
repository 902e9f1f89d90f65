/*
 * Code-behind for the FileSystem view, whose constructor only loads its XAML markup via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using BelveTor.InspectionManagement.ViewModel;

namespace BelveTor.InspectionManagement.View
{
    public partial class FileSystem
    {
        public FileSystem()
        {
            InitializeComponent();
        }
    }
}
