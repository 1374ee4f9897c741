/*
 * Resolves the product code that a module reports in its start-up frame (byte 5) or in a .fw file
 * to a product name. Bootloader names start with "BL", closed-loop firmware names with "CL". An
 * unknown code gives getDefaultReturn() instead of throwing.
 */
using System.Collections.Generic;

namespace ModuleControl
{
    public static class ProductCodeDictionary
    {
        private static readonly Dictionary<uint, string> productCodeDictionary = new Dictionary<uint, string>
        {
            { 0x01, "BL Bootloader" },
            { 0x02, "CL Closed Loop" },
        };

        public static string getProductName(uint code)
        {
            string name;
            if (productCodeDictionary.TryGetValue(code, out name))
            {
                return name;
            }
            return getDefaultReturn();
        }

        public static string getDefaultReturn()
        {
            return "unknown product";
        }
    }
}
