using System.Windows.Data;

namespace BelveTor.SensorNeighborhood.View
{
    /// <summary>
    /// Class which defines sensor editor view.
    /// </summary>
    public partial class SensorEditDialogView
    {

        /// <summary>
        /// Constructor function to initializes a SensorEditDialogView instance.
        /// </summary>
        public SensorEditDialogView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Function to clear the binding.
        /// </summary>
        public void Dispose()
        {
          // Clearing the Command binding detaches the save button from its source, so closing the
          // dialog leaves no binding keeping the command's source in use.
          BindingOperations.ClearBinding(SaveButton, System.Windows.Controls.Primitives.ButtonBase.CommandProperty);
        }

    }
}
