/*
 * Writes firmware into a module over CAN through its bootloader. It holds the protocol and the
 * loaded update file (.hex or .fw); selectHexFromString picks the firmware for a processor and a
 * product, and WriteToController restarts the module into its bootloader, checks its device,
 * erases it, writes every used memory page up to HighestPageToWrite and lets it go on to the new
 * firmware, logging each step. It is meant to run on a worker thread: every step waits on the bus.
 */
using System;
using Hardware;

namespace ModuleControl.PkgHardware.CAN
{
    public class FWUpdate
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HardwareProtocolCANV2 protocol;

        public UpdateFile UpdateFile { get; } = new UpdateFile();

        public FWUpdate(HardwareProtocolCANV2 protocol)
        {
            this.protocol = protocol;
        }

        /// <summary>
        /// The loaded firmware for this processor and product (a plain .hex file serves every one),
        /// or null when none matches.
        /// </summary>
        public HexFile selectHexFromString(string processor, string product)
        {
            if (!UpdateFile.isLoaded || !UpdateFile.Contains(product, processor))
            {
                return null;
            }
            return UpdateFile.GetHexFile(product, processor);
        }

        /// <summary>
        /// Writes hex into the module at canId; true when every step succeeded.
        /// </summary>
        public bool WriteToController(int canId, HexFile hex)
        {
            try
            {
                log.Info($"Device on CAN id 0x{canId:X2}: Starting firmware update");
                protocol.RestartDevice(canId);

                bool inBootloader;
                string device = protocol.GetDeviceID(canId, out inBootloader);
                if (!inBootloader)
                {
                    throw new Exception($"device {device} did not start its bootloader");
                }

                if (!protocol.EraseDevice(canId))
                {
                    throw new Exception("the device did not answer the erase request");
                }

                int pages = 0;
                for (int i = 0; i < hex.MemPages.Count && i <= hex.HighestPageToWrite; i++)
                {
                    if (hex.MemPages[i].flagUsed)
                    {
                        protocol.WriteMempage(canId, hex.MemPages[i]);
                        pages++;
                    }
                }
                log.Info($"Device on CAN id 0x{canId:X2}: {pages} memory pages written");

                protocol.ProceedToTarget(canId);
                log.Info($"Device on CAN id 0x{canId:X2}: Firmware update finished");
                return true;
            }
            catch (Exception e)
            {
                log.Error($"Device on CAN id 0x{canId:X2}: Firmware update failed: {e.Message}");
                return false;
            }
        }
    }
}
