/*
 * Resolves numeric processor device IDs to dsPIC part names using a fixed table; the static lookup
 * builds a new table on every call.
 */
using System;
using System.Collections.Generic;

namespace ModuleControl.PkgHardware.FWUpdate
{
    public class DeviceIDDictionary
    {
        Dictionary<uint, string> deviceIDDictionary = new Dictionary<uint, string>();

        public DeviceIDDictionary()
        {
            deviceIDDictionary.Add(6987, "dsPIC33EP128GM706");
            deviceIDDictionary.Add(7051, "dsPIC33EP256GM706");
            deviceIDDictionary.Add(7751, "dsPIC33EP128MC506");
            deviceIDDictionary.Add(8039, "dsPIC33EP256MC506");
        }

        internal static string getDeviceName(uint DeviceID)
        {
            string name;
            if(new DeviceIDDictionary().deviceIDDictionary.TryGetValue(DeviceID, out name))
            {
                return name;
            }
            else
            {   
                // An unknown ID throws instead of returning null, so callers must catch the
                // exception. X2 pads the value to at least two hex digits, so 5 is printed as
                // "0x05".
                throw new NotSupportedException("DeviceID 0x" + DeviceID.ToString("X2") + " is not supported!");
            }
        }
    }
}
