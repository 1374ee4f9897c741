/*
 * Dialog around an AxisSelector control for picking the CAN IDs of several axes, keeping both the
 * string form and the parsed integer array. Values given to SetAxes remain the result until Select
 * copies the control's current values and sets DialogResult to true. Cancel closes the window
 * without changing either field.
 */
using System.Windows;
using System.Windows.Controls;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaktionslogik für MultiAxisCanIdSelectorWindow.xaml
    /// </summary>
    public partial class MultiAxisCanIdSelectorWindow : Window
    {
        private string CanIdString = "";
        private int[] CanIDs = new int[] { };

        public MultiAxisCanIdSelectorWindow()
        {
            InitializeComponent();
        }

        public MultiAxisCanIdSelectorWindow(string canIdString)
        {
            InitializeComponent();
            SetAxes(canIdString);
        }

        public void SetAxes(string canIdString)
        {
            CanIdString = canIdString;

            // CanIDs is read back from the control rather than parsed here, so both fields follow
            // the control's interpretation of the string.
            AxisSelector.SetAxes(canIdString);

            // save set canIDs
            CanIDs = AxisSelector.GetAxes();
        }

        public string GetAxesString()
        {
            return CanIdString;
        }

        public int[] GetAxes()
        {
            return CanIDs;
        }

        private void bCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            CanIdString = AxisSelector.GetAxesString();
            CanIDs = AxisSelector.GetAxes();

            this.DialogResult = true;
            Close();
        }
    }
}
