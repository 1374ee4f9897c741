/*
 * Raised when the bootloader reports that the firmware being written does not fit the module
 * (a page with errors or a write into a forbidden area).
 */
using System;

namespace Hardware
{
    public class FirmwareWrongException : Exception
    {
        public FirmwareWrongException(string message) : base(message) { }
    }
}
