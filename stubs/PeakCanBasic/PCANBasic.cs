/*
 * Stand-in for PEAK's PCAN-Basic API (namespace Peak.Can.Basic), holding only the members that
 * HardwareInterfacePeakCAN calls. The adapter is a device that is not rebuilt: this stand-in
 * answers as a machine with no PCAN adapter plugged in, so every call that needs the adapter
 * reports that the hardware is missing and nothing is ever read.
 */
using System.Text;

namespace Peak.Can.Basic
{
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0x00000,
        PCAN_ERROR_ILLHW = 0x01400,
    }

    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_1M,
        PCAN_BAUD_500K,
        PCAN_BAUD_250K,
        PCAN_BAUD_125K,
        PCAN_BAUD_100K,
    }

    public enum TPCANType : byte
    {
        PCAN_TYPE_ISA = 0x01,
    }

    public enum TPCANParameter : byte
    {
        PCAN_BUSOFF_AUTORESET = 0x07,
    }

    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
    }

    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public struct TPCANTimestamp
    {
        public uint millis;
    }

    public static class PCANBasic
    {
        public const byte PCAN_USBBUS1 = 0x51;
        public const uint PCAN_ERROR_OK = (uint)TPCANStatus.PCAN_ERROR_OK;
        public const int PCAN_PARAMETER_ON = 0x01;

        public static TPCANStatus Initialize(byte channel, TPCANBaudrate btr0btr1, TPCANType hwType, uint ioPort, ushort interrupt)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus Uninitialize(byte channel)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus Reset(byte channel)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus GetStatus(byte channel)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus Read(byte channel, out TPCANMsg message, out TPCANTimestamp timestamp)
        {
            message = new TPCANMsg { DATA = new byte[8] };
            timestamp = new TPCANTimestamp();
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus Write(byte channel, ref TPCANMsg message)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus SetValue(byte channel, TPCANParameter parameter, ref uint buffer, uint bufferLength)
        {
            return TPCANStatus.PCAN_ERROR_ILLHW;
        }

        public static TPCANStatus GetErrorText(TPCANStatus error, ushort language, StringBuilder buffer)
        {
            buffer.Clear();
            buffer.Append(error == TPCANStatus.PCAN_ERROR_OK ? "No Error" : "The PCAN hardware is not present (no adapter plugged in)");
            return TPCANStatus.PCAN_ERROR_OK;
        }
    }
}
