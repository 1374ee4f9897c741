/*
 * Modal dialog that shows a message with a combo box of entries, and whose static ShowDialog
 * returns the zero-based index of the chosen entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ModuleControl.PkgHardware.CAN;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaktionslogik für ProductSelector.xaml
    /// </summary>
    public partial class ProductSelector : Window
    {
        /// <summary>
        /// Stays -1 when the window is closed without pressing Select.
        /// </summary>
        public int SelectedItem = -1;

        public ProductSelector(string message, string title, List<string> entries)
        {
            InitializeComponent();

            this.Title = title;
            tbMessage.Text = message;

            foreach (string item in entries)
            {
                cbSelectionBox.Items.Add(item);
            }
            cbSelectionBox.SelectedIndex = 0;
        }

		private void bSelect_Click(object sender, RoutedEventArgs e)
		{
            SelectedItem = cbSelectionBox.SelectedIndex;
            Close();
		}

        public static int ShowDialog(string message, string title, List<string> entries)
        {
            ProductSelector dialog = new ProductSelector(message, title, entries);
            // Blocks until the window closes, so SelectedItem is final when it is read.
            dialog.ShowDialog();
            return dialog.SelectedItem;
        }
    }
}
