/*
 * Window of the production test: built with the protocol, it creates the BELBEFENProductionTest
 * that listens on the bus and shows what that test reports (bootloader and firmware versions,
 * boot time, and OK lamps for the bootloader, supply voltage, board temperature and rotor
 * alignment). The test calls these methods through the window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Hardware;

namespace ModuleControl.PkgBELBEFENProduction.UI
{
    public partial class TestMotorController : Window
    {
        private readonly BELBEFENProductionTest test;

        public TestMotorController(HardwareProtocolCANV2 itf)
        {
            InitializeComponent();
            test = new BELBEFENProductionTest(this, itf);
        }

        public void ResetUI()
        {
            tbBootloader.Text = tbTarget.Text = tbBootTime.Text = "";
            foreach (Ellipse lamp in new[] { lampBootloader, lampVoltage, lampBoardTemp, lampAligned })
            {
                lamp.Fill = Brushes.Gray;
            }
        }

        public void SetBootloaderInfo(string version)
        {
            tbBootloader.Text = version;
        }

        public void SetTargetInfo(string version)
        {
            tbTarget.Text = version;
        }

        public void SetBootTime(TimeSpan bootTime)
        {
            tbBootTime.Text = bootTime.TotalSeconds.ToString("F1") + " s";
        }

        public void BootloaderOk(bool ok)
        {
            SetLamp(lampBootloader, ok);
        }

        public void SetEnviromentParameterOk(bool voltageOk, bool boardTempOk)
        {
            SetLamp(lampVoltage, voltageOk);
            SetLamp(lampBoardTemp, boardTempOk);
        }

        public void SetAligned(bool aligned)
        {
            SetLamp(lampAligned, aligned);
        }

        private static void SetLamp(Ellipse lamp, bool ok)
        {
            lamp.Fill = ok ? Brushes.LimeGreen : Brushes.Red;
        }
    }
}
