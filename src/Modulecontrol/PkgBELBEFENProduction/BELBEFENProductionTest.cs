/*
 * Watches CAN traffic from a board under production test and reports the results to a test UI. The
 * constructor subscribes three independent receive handlers to the shared hardware interface. Each
 * handler filters on its own message ID and a length of 8, decodes the payload, and pushes its
 * results to the UI through Dispatcher.Invoke. A bootloader start message restarts a stopwatch and
 * a later application start message stops it, so the measured boot time spans those two messages.
 * The handlers share the stopwatch and the static UI reference.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;

using Extensions = ModuleControl.PkgStdLib.Extensions;
using Hardware;

namespace ModuleControl.PkgBELBEFENProduction
{
    class BELBEFENProductionTest
    {
        private HardwareInterface CANInterface;
        private const int BoardID = 0x10;
        private int actCurrent;

        private readonly Stopwatch StartUpTimer = new Stopwatch();

        /// <summary>
        /// Static, so the handlers of every instance report to the UI passed to the most recently
        /// constructed instance.
        /// </summary>
        private static PkgBELBEFENProduction.UI.TestMotorController ui;
        public BELBEFENProductionTest(UI.TestMotorController TestUi, HardwareProtocolCANV2 itf)
        {
            ui = TestUi;

            // Handlers attach to the static interface of HardwareProtocolCANV2 and are never
            // detached here, so each new instance adds another set of handlers.
            CANInterface = HardwareProtocolCANV2.hwInterface;
            AttachStartUpMessageHandler();
            AttachEnviromentDataCollector();
            AttachCANV2AnswerCollector();
        }

        private void AttachStartUpMessageHandler()
        {
            HardwareInterface.ReceiveCallbackHandler MonitorHandler = (canMsgId, can_msg_length, can_data, time) =>
            {
                if (canMsgId != 0x12)
                    return;

                if (can_msg_length != 0x8)
                    return;

                byte[] startPattern = { 0x01, 0x02, 0x03, 0x04 };

                // Bytes 0 to 3 must match the start pattern. Byte 4 is not read, byte 5 is the
                // product code, and bytes 6 and 7 are the version.
                if (!Extensions.SubArray(can_data, 0, 4).SequenceEqual(startPattern))
                    return;

                string productName = ProductCodeDictionary.getProductName(can_data[5]);
                // Each version byte is padded to width 2 with spaces, so bytes 1 and 5 give "v 1.
                // 5".
                string Version = String.Format("v{0,2}.{1,2}", can_data[6], can_data[7]);

                // A name starting with "BL" marks the bootloader start: the stopwatch restarts
                // from zero and the UI is reset before the bootloader version is shown.
                if (productName.StartsWith("BL"))
                {
                    StartUpTimer.Restart();
                    ui.Dispatcher.Invoke(() => { ui.ResetUI(); });
                    ui.Dispatcher.Invoke(() => { ui.SetBootloaderInfo(Version); });
                }
                // A "CL" name ends the timing. Without an earlier "BL" message the stopwatch still
                // holds zero or its previous elapsed time.
                if (productName.StartsWith("CL"))
                {
                    StartUpTimer.Stop();
                    ui.Dispatcher.Invoke(() => { ui.SetBootTime(StartUpTimer.Elapsed); });
                    // Elapsed seconds are truncated, so 7.9 s counts as 7 and passes the 5 to 7
                    // window, while 4.99 s counts as 4 and fails. A failure only leaves
                    // BootloaderOk uncalled.
                    if (IsWithin((int)StartUpTimer.Elapsed.TotalSeconds, BELBEFENProductionTestParameter.minStartTime, BELBEFENProductionTestParameter.maxStartTime))
                    {
                        ui.Dispatcher.Invoke(() => { ui.BootloaderOk(true); });
                    }
                    ui.Dispatcher.Invoke(() => { ui.SetTargetInfo(Version); });
                }
            };

            CANInterface.ReceiveCallback += MonitorHandler;
        }

        private void AttachEnviromentDataCollector()
        {
            HardwareInterface.ReceiveCallbackHandler MonitorHandler = (canMsgId, can_msg_length, can_data, time) =>
            {
                if (canMsgId != 0x13)
                    return;

                if (can_msg_length != 0x8)
                    return;

                //if module inserted wrong
                if (can_data[0] != 0x12)
                    return;

                // Both values are big-endian unsigned 16-bit numbers: bytes 0x5D and 0xC0 give
                // 93*256+192 = 24000, inside the supply window.
                int supplyVoltage = (can_data[2] << 8) + can_data[3];
                bool VoltageOk = false;

                int boardTemperature = (can_data[6] << 8) + can_data[7];
                bool BoardTempOk = false;

                if (IsWithin(supplyVoltage, BELBEFENProductionTestParameter.minSupplyVoltage, BELBEFENProductionTestParameter.maxSupplyVoltage))
                {
                    VoltageOk = true;
                }

                if (IsWithin(boardTemperature, BELBEFENProductionTestParameter.minBoardTemp, BELBEFENProductionTestParameter.maxBoardTemp))
                {
                    BoardTempOk = true;
                }

                // Both flags are sent on every accepted message, so an out-of-range reading
                // reports false rather than being skipped.
                ui.Dispatcher.Invoke(() => { ui.SetEnviromentParameterOk(VoltageOk, BoardTempOk); });
            };

            CANInterface.ReceiveCallback += MonitorHandler;
        }

        private void AttachCANV2AnswerCollector()
        {
            HardwareInterface.ReceiveCallbackHandler MonitorHandler = (canMsgId, can_msg_length, can_data, time) =>
            {
                if (canMsgId != 0x11)
                    return;

                if (can_msg_length != 0x8)
                    return;

                byte moduleId = can_data[0];
                byte deviceId = can_data[1];
                byte valueId = can_data[2];
                byte value_id_msb = can_data[3];
                byte value_id_lsb = can_data[4];
                // Bytes 5 and 6 form a big-endian current value kept in the field; the other
                // decoded bytes live only in locals.
                actCurrent = (can_data[5] << 8) + can_data[6];
                byte StatusFlags = can_data[7];

                BitArray statusFlags = new BitArray(new byte[] { StatusFlags });
                // BitArray indexes a byte from its least significant bit, so index 6 is mask 0x40:
                // status 0x40 gives true, 0x80 gives false.
                bool Alligned = statusFlags[6];

                ui.Dispatcher.Invoke(() => { ui.SetAligned(Alligned); });
            };

            CANInterface.ReceiveCallback += MonitorHandler;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static bool IsWithin(int value, int minimum, int maximum)
        {
            return value >= minimum && value <= maximum;
        }
    }
}
