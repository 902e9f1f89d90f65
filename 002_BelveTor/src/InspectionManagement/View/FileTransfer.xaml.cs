/*
 * Code-behind whose constructor only loads the FileTransfer view's XAML markup.
 */
using System.Windows.Controls;

namespace BelveTor.InspectionManagement.View
{
    public partial class FileTransfer
    {
        public FileTransfer()
        {
            InitializeComponent();
        }
    }
}
