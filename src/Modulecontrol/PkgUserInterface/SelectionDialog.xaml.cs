/*
 * Modal dialog that lists decimal ID strings as two-digit hexadecimal text and returns the chosen
 * entry converted back to a decimal string.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ModuleControl.PkgHardware.CAN;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaktionslogik für SelectionDialog.xaml
    /// </summary>
    public partial class SelectionDialog : Window
    {
        /// <summary>
        /// Stays null when the window is closed without pressing Select.
        /// </summary>
        public string SelectedItem;

        public SelectionDialog(string message, string title, List<string> entries)
        {
            InitializeComponent();

            this.Title = title;
            tbMessage.Text = message;

            foreach (string item in entries)
            {
                int i = 0;
                // Entries that do not parse as integers become 0 and are shown as "0x00"; for
                // example, "16" is shown as "0x10".
                int.TryParse(item, out i);
                cbSelectionBox.Items.Add("0x" + i.ToString("X2"));
            }
            cbSelectionBox.SelectedIndex = 0;
        }

		private void bSelect_Click(object sender, RoutedEventArgs e)
		{
            // A base-16 conversion accepts the "0x" prefix, so "0x10" gives 16 and SelectedItem
            // becomes "16".
            int value = Convert.ToInt32(cbSelectionBox.SelectedItem.ToString(), 16);
            SelectedItem = value.ToString();
            Close();
		}

        public static string ShowDialog(string message, string title, List<string> entries)
        {
            SelectionDialog dialog = new SelectionDialog(message, title, entries);
            dialog.ShowDialog();
            return dialog.SelectedItem;
        }
    }
}
