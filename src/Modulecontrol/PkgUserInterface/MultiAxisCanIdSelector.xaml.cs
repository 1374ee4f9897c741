/*
 * Keeps a text box of comma-separated CAN IDs in step with eleven checkboxes, one for each ID from
 * 0x10 to 0x60 in steps of 8. ParseCanIdString and ToCanIdString convert between the text form and
 * an int array. Checking a box rewrites the text from the checked boxes. Editing the text checks
 * the box of the first parsed ID, and SetAxes sets both controls from outside. While one control
 * is being updated, the IgnoreEvents flag stays set so the change it makes to the other control
 * does not fire that control's handler back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaction logic for MultiAxisCanIdSelector.xaml
    /// </summary>
    public partial class MultiAxisCanIdSelector : UserControl
    {

        /// <summary>
        /// Set while a handler or SetAxes is writing to the controls; both event handlers return at
        /// once while it is set, which stops a text update and a checkbox update from re-triggering
        /// each other.
        /// </summary>
        private bool IgnoreEvents = false;

        public MultiAxisCanIdSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the distinct positive IDs in the text and drops entries that fail to parse;
        /// isHexadecimal stays true only if no decimal entry was accepted. Example: "0x10, 24,
        /// 0x10, abc" gives 16 and 24 with isHexadecimal false; empty text gives an empty array
        /// with isHexadecimal true.
        /// </summary>
        public static int[] ParseCanIdString(string canIdString, out bool isHexadecimal)
        {
            var idStrings = canIdString.Split(',').Select(s => s.Trim()).ToArray();
            // The set drops duplicates, so an ID given twice, or once in hex and once in decimal,
            // appears once.
            var idList = new HashSet<int>();

            // CAN IDs are normally expressed as hexadecimals in OWL.
            isHexadecimal = true;

            for (int idx = 0; idx < idStrings.Length; idx++)
            {
                if (idStrings[idx].StartsWith("0x"))
                {
                    if (int.TryParse(idStrings[idx].Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int canIDValue))
                    {
                        // Zero and negative results are dropped, including hex text with the top
                        // bit set such as 0xFFFFFFFF, which parses as -1.
                        if (canIDValue > 0)
                        {
                            idList.Add(canIDValue);
                        }
                    }
                }
                else
                {
                    // We must support many formats here, since this component is also used
                    // for user input.
                    // User input may be either base-16 or base-10, be padded or have trailing
                    // whitespaces.
                    // Sanitize the input.
                    const System.Globalization.NumberStyles style = System.Globalization.NumberStyles.AllowLeadingWhite
                                                                  | System.Globalization.NumberStyles.AllowTrailingWhite;

                    // Without the 0x prefix only decimal digits with surrounding whitespace are
                    // accepted, so "1A" or "+5" is skipped.
                    if (int.TryParse(idStrings[idx], style, System.Globalization.CultureInfo.InvariantCulture, out int canIDValue) == true)
                    {
                        if (canIDValue > 0)
                        {
                            idList.Add(canIDValue);
                            // One accepted decimal entry marks the whole string as decimal, and
                            // callers then write the text back in decimal.
                            isHexadecimal = false;
                        }
                    }
                }
            }

            return idList.ToArray();
        }

        /// <summary>
        /// Joins the IDs with commas and no spaces and skips negative values, while zero is
        /// written. Hex uses at least two uppercase digits, so {16, 5, 300} gives
        /// "0x10,0x05,0x12C", and with asHexadecimal false it gives "16,5,300".
        /// </summary>
        public static string ToCanIdString(int[] canIDs, bool asHexadecimal = true)
        {
            var canIdString = new StringBuilder();

            for (int idx = 0; idx < canIDs.Length; idx++)
            {
                if (canIDs[idx] >= 0)
                {
                    // A comma goes only before the second and later written IDs, so a skipped
                    // first value leaves no leading comma.
                    if (canIdString.Length > 0)
                    {
                        canIdString.Append(",");
                    }

                    if (asHexadecimal == true)
                    {
                        canIdString.Append("0x")
                                   .Append(canIDs[idx].ToString("X2"));
                    }
                    else
                    {
                        canIdString.Append(canIDs[idx].ToString());
                    }
                }
            }

            return canIdString.ToString();
        }

        /// <summary>
        /// Sets each box to whether its ID is in the array. IDs without a box are ignored, and an
        /// empty array clears every box. Dispatcher.Invoke runs this on the UI thread and waits
        /// until it finishes.
        /// </summary>
        private void SetCheckboxes(int[] canIDs)
        {
            this.Dispatcher.Invoke(() =>
            {
                cbModule10.IsChecked = canIDs.Contains(0x10);
                cbModule18.IsChecked = canIDs.Contains(0x18);
                cbModule20.IsChecked = canIDs.Contains(0x20);
                cbModule28.IsChecked = canIDs.Contains(0x28);
                cbModule30.IsChecked = canIDs.Contains(0x30);
                cbModule38.IsChecked = canIDs.Contains(0x38);
                cbModule40.IsChecked = canIDs.Contains(0x40);
                cbModule48.IsChecked = canIDs.Contains(0x48);
                cbModule50.IsChecked = canIDs.Contains(0x50);
                cbModule58.IsChecked = canIDs.Contains(0x58);
                cbModule60.IsChecked = canIDs.Contains(0x60);
            });
        }

        /// <summary>
        /// Returns the checked IDs in ascending order; IsChecked is nullable, so an indeterminate
        /// box counts as unchecked.
        /// </summary>
        private int[] GetSelectedCheckboxes()
        {
            List<int> idList = new List<int>();

            if (cbModule10.IsChecked == true)
            {
                idList.Add(0x10);
            }

            if (cbModule18.IsChecked == true)
            {
                idList.Add(0x18);
            }

            if (cbModule20.IsChecked == true)
            {
                idList.Add(0x20);
            }

            if (cbModule28.IsChecked == true)
            {
                idList.Add(0x28);
            }

            if (cbModule30.IsChecked == true)
            {
                idList.Add(0x30);
            }

            if (cbModule38.IsChecked == true)
            {
                idList.Add(0x38);
            }

            if (cbModule40.IsChecked == true)
            {
                idList.Add(0x40);
            }

            if (cbModule48.IsChecked == true)
            {
                idList.Add(0x48);
            }

            if (cbModule50.IsChecked == true)
            {
                idList.Add(0x50);
            }

            if (cbModule58.IsChecked == true)
            {
                idList.Add(0x58);
            }

            if (cbModule60.IsChecked == true)
            {
                idList.Add(0x60);
            }

            return idList.ToArray();
        }

        private void SetTextBox(string canIdString)
        {
            this.Dispatcher.Invoke(() =>
            {
                tbCanIds.Text = canIdString;
            });
        }

        private void AxisSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (IgnoreEvents == true)
            {
                return;
            }
            try
            {
                // Set before SetTextBox so that the TextChanged event it causes returns at once
                // instead of re-checking boxes.
                IgnoreEvents = true;

                // Only the notation flag is used here, so the rewritten text stays decimal if it
                // held any decimal entry and is hex otherwise.
                ParseCanIdString(tbCanIds.Text, out bool isHexadecimal);
                var idList = GetSelectedCheckboxes();
                // The text is replaced by the checked IDs alone, so typed IDs that have no
                // checkbox are lost.
                SetTextBox(MultiAxisCanIdSelector.ToCanIdString(idList, isHexadecimal));
            }
            finally
            {
                IgnoreEvents = false;
            }
        }

        private void tbCanIds_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IgnoreEvents == true)
            {
                return;
            }

            // Avoid slamming this function while still typing.
            if (tbCanIds.Text.Any(c => (char.IsDigit(c) == false && c != ',' && c != 'x')) == false)
            {
                // Reached when every character is a digit, a comma or a lowercase x, and also on
                // empty text. So "0x10,0x18" stops here, while "16, 24" or "0x1A" goes on to
                // update the boxes.
                return;
            }

            try
            {
                IgnoreEvents = true;

                // The user pasted or manually entered a list of values into tbCanIds,
                // check the text box so the correct values are checked.
                var idList = MultiAxisCanIdSelector.ParseCanIdString(tbCanIds.Text, out _);

                // Only the first element of the parsed array is kept, so at most one box ends up
                // checked; the text itself is left as typed.
                if (idList.Count() > 1)
                {
                    // Override this value to only display one item.
                    idList = new[] { idList[0] };
                }

                SetCheckboxes(idList);
            }
            finally
            {
                IgnoreEvents = false;
            }
        }

        // Function to update the displayed axes from another source or resetting the checkboxes.
        public void SetAxes(string canIdString)
        {
            try
            {
                // Stays set for the whole update, and both Invoke calls wait for the UI thread, so
                // the handlers those changes raise still see the flag set.
                IgnoreEvents = true;

                var canIDs = MultiAxisCanIdSelector.ParseCanIdString(canIdString, out bool isHexadecimal);
                // Normalizes the text: duplicates, zero and unparsable entries are dropped, and
                // isHexadecimal picks the notation. So "24, 0x18, x" becomes "24".
                SetTextBox(MultiAxisCanIdSelector.ToCanIdString(canIDs, isHexadecimal));
                SetCheckboxes(canIDs);
            }
            finally
            {
                IgnoreEvents = false;
            }
        }

        public string GetAxesString()
        {
            // Reads the text box, not the checkboxes, and always answers in hex, so "16, 24" comes
            // back as "0x10,0x18".
            var idList = MultiAxisCanIdSelector.ParseCanIdString(tbCanIds.Text, out _);
            return MultiAxisCanIdSelector.ToCanIdString(idList, asHexadecimal: true);
        }

        public int[] GetAxes()
        {
            // Also read from the text box, which after a checkbox change holds exactly the checked
            // IDs but after typing may hold IDs that have no checkbox.
            return MultiAxisCanIdSelector.ParseCanIdString(tbCanIds.Text, out _);
        }
    }
}
