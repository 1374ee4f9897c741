/*
 * A WPF toolbar that forwards its button clicks to the SingleModule in MainForm and keeps a CAN ID
 * combo box in step with IniFileSingleton.Instance.CanID. Every click handler does nothing while
 * MainForm is null. The status LED is a WinForms LBLed placed inside a WindowsFormsHost.
 * SetStatus, ShowConnectButtons and GetIpAddress are the calls a host form uses to update and read
 * the control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using log4net;
using Hardware;
using Hardware.AmpParameter;

using LBSoft.IndustrialCtrls.Leds;

namespace ModuleControl.PkgUserInterface
{
    /// <summary>
    /// Interaction logic for ConnectionAndStatusControl.xaml
    /// </summary>
    public partial class ConnectionAndStatusControl : UserControl
    {
        /// <summary>
        /// Reference to the main form - if this is null, the control will act stand-alone.
        /// </summary>
        public SingleModule MainForm = null;

        /// <summary>
        /// LED showing module status
        /// </summary>
        private LBLed StatusLed;

        /// <summary>
        /// Flag is set while CANID is being updated, to prevent SelectionChanged event from firing.
        /// </summary>
        private bool UpdatingCanId = false;

        public ConnectionAndStatusControl()
        {
            InitializeComponent();

            // We need a LED control that is a WinForms control and put it in a WindowsFormsHost
            StatusLed = new LBLed();
            StatusLed.State = LBLed.LedState.Off;
            this.StatusLedHost.Child = StatusLed;

            // Subscribing here makes CanID changes made anywhere show up in cbCanId.
            IniFileSingleton.Instance.CanIdChanged += Instance_CanIdChanged;
        }

        private void Instance_CanIdChanged(int canId)
        {
            // The value is formatted as 0x plus two uppercase hex digits, so an ID of 10 becomes
            // 0x0A.
            this.cbCanId.SelectedValue = "0x" + canId.ToString("X2");
        }

        private void bConnectCAN_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.ConnectCAN();
            }
        }

        private void bConnectCRI_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.ConnectEthernet();
            }
        }

        private void bDisconnect_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.Disconnect();
            }
        }

        private void cbCanId_Selected(object sender, RoutedEventArgs e)
        {
            if (!UpdatingCanId)
            {
                // The flag stays raised across the CanID assignment, so a selection event set off
                // by that assignment's CanIdChanged round trip is ignored instead of writing CanID
                // again.
                UpdatingCanId = true;
                int canId;
                // Substring(2) drops the "0x" before the hex digits are parsed; if TryParse fails,
                // CanID stays as it was.
                if (Int32.TryParse(this.cbCanId.SelectedValue.ToString().Substring(2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out canId))
                {
                    IniFileSingleton.Instance.CanID = canId;
                }
                UpdatingCanId = false;
            }
        }

        private void bResetErrors_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.ResetErrors();
            }
        }

        private void bEnableMotors_Click(object sender, RoutedEventArgs e)
        {
            if (MainForm != null)
            {
                MainForm.EnableMotors();
            }
        }

        /// <summary>
        /// Getter for property IP Address, because the (otherwise public) Text property of the TextBox is not
        /// accessible in the winform.
        /// </summary>
        public string GetIpAddress()
        {
            return this.tbIpAddress.Text;
        }

        public void ShowConnectButtons(bool show)
        {
            // The connect buttons and Disconnect always have opposite visibility, and Collapsed
            // also frees their layout space.
            this.bConnectCAN.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
            this.bConnectCRI.Visibility = (show ? Visibility.Visible : Visibility.Collapsed);
            this.bDisconnect.Visibility = (show ? Visibility.Collapsed : Visibility.Visible);
        }

        public void SetStatus(string status)
        {
            this.tbStatus.Text = status;
        }
    }
}
