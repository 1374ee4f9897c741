/*
 * Loads firmware images from either a single .hex file or an XML .fw bundle and keeps them in a
 * dictionary keyed by product and processor. ReadFile picks the reader by extension, and both
 * readers call Reinit first, so entries from an earlier load are cleared before new ones are
 * added. A plain .hex load is stored under ("Generic", "HEX"), which Contains and GetHexFile treat
 * as a fallback for any request. The query methods then list target versions or return the stored
 * HexFile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using log4net;

namespace ModuleControl
{
    public class UpdateFile
    {
        public string Name { get; private set; }
        public bool isLoaded { get; private set; }
        public DateTime BuildDate { get; private set; }
        /// <summary>
        /// Dictionary.Add throws on a duplicate (Product, Processor) pair, so a .fw file with two
        /// matching Firmware elements fails the whole read through ReadFile's catch.
        /// </summary>
        private Dictionary<(string Product, string Processor), HexFile> hexes =
            new Dictionary<(string Product, string Processor), HexFile>();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public UpdateFile()
        {
        }

        public bool ReadFile(string filename)
        {
            bool ret = false;
            try
            {
                // EndsWith here is case-sensitive, so any other extension, including ".HEX",
                // leaves ret false without clearing the previous contents.
                if (filename.EndsWith(".fw"))
                {
                    ret = ReadFW(filename);
                }
                else if (filename.EndsWith(".hex"))
                {
                    ret = ReadHEX(filename);
                }
            }
            catch (Exception e)
            {
                // Parse errors from either reader end here, including XML, date, version and
                // duplicate-key errors, so the method returns false and Name keeps its previous
                // value.
                log.Error($"Error loading Firmware form file \"{filename}\": {e.Message}");
                ret = false;
            }
            if (ret == true)
            {
                // Only backslashes separate segments, so "C:\fw\dev.fw" gives "dev.fw", while a
                // path using forward slashes is kept whole.
                string[] temp = filename.Split('\\');
                Name = temp[temp.Length - 1];
            }

            return ret;
        }

        private bool ReadHEX(string filename)
        {
			Reinit();
			if (!filename.EndsWith(".hex"))
			{
				return false;
			}

			HexFile d = new HexFile();
			d.ReadFile(filename);
			if (d.Check())
			{
				isLoaded = true;
				// A lone hex image gets no TargetFWVersion here and is filed under the generic key
				// that matches every product and processor.
				hexes.Add(("Generic", "HEX"), d);
				return true;
			}
			else
			{
				isLoaded = false;
				return false;
			}
		}

        private bool ReadFW(string filename)
        {
            Reinit();
            {
                string[] temp = filename.Split('\\');
                string name = temp[temp.Length - 1];
                log.InfoFormat("Opening FW file: {0}", name);
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlNode updateFileNode = doc.DocumentElement.SelectSingleNode("/UpdateFile");
            log.InfoFormat(updateFileNode.Attributes["Date"]?.InnerText ?? "");
            // A missing Date attribute passes null to DateTime.Parse, which throws, so the read
            // fails before any Firmware element is processed.
            BuildDate = DateTime.Parse(updateFileNode.Attributes["Date"]?.InnerText);
            XmlNode updateNode = doc.DocumentElement.SelectSingleNode("/UpdateFile/Updates");
            if (updateNode == null)
            {
                return false;
            }

            foreach (XmlNode node in updateNode)
            {
                if (node.Name == "Firmware")
                {
                    string type = node.Attributes["Type"]?.InnerText;
                    string product = "";
                    try
                    {
                        // Product is first read as a hexadecimal code, for example "1A" becomes
                        // 26, and mapped to a name; if that throws, the raw attribute text is used
                        // as the product instead.
                        product = ProductCodeDictionary.getProductName(Convert
                            .ToUInt32(node.Attributes["Product"]?.InnerText, 16));
                    }
                    catch
                    {
                        try
                        {
                            product = node.Attributes["Product"]?.InnerText;
                        }
                        catch
                        {
                            product = "Generic";
                        }
                    }

                    string processor = node.Attributes["Processor"]?.InnerText;
                    // Only the HEX type is accepted; any other type throws and aborts the rest of
                    // the file.
                    if (type == "HEX")
                    {
                        HexFile tmpHex = new HexFile();
                        tmpHex.Read(node.InnerText);
                        tmpHex.TargetFWVersion = ParseVersionString(node.Attributes["Version"]?.InnerText);
                        // An image that fails Check is logged and skipped, while the other images
                        // in the file still load.
                        if (tmpHex.Check())
                        {
                            hexes.Add((product, processor), tmpHex);
                        }
                        else
                        {
                            log.Error($"Hexfile \"{node.Attributes.ToString()}\"in FW File does not pass check!");
                        }
                    }
                    else
                    {
                        throw new NotImplementedException("type " + type + " is not supported!");
                    }
                }
            }

            FinishLog();

            // isLoaded becomes true only when at least one image was kept.
            if (hexes.Count > 0)
            {
                isLoaded = true;
                return true;
            }

            return false;
        }

        private void FinishLog()
        {
            log.InfoFormat("Found {0} Hexfile(s) in FW File. Following Porcessors in File:", hexes.Count);
            foreach ((string, string) el in hexes.Keys)
            {
                log.Info($"Processor \"{el.Item2}\" for Product \"{el.Item1}\"");
            }
        }

        public List<(string Product, string Processor, (uint Major, uint Minor, uint Build))>
            GetAvailableHexVersions()
        {
            List<(string, string, (uint major, uint minor, uint build))> ret =
                new List<(string, string, (uint major, uint minor, uint build))>();

            foreach ((string, string) key in hexes.Keys)
            {
                ret.Add((key.Item1, key.Item2, hexes[key].TargetFWVersion));
            }

            return ret;
        }

        public bool Contains(string Product, string Processor)
        {
            // When a generic image is present, every product and processor pair counts as
            // contained.
            if (hexes.ContainsKey(("Generic", "HEX")))
            {
                return true;
            }

            return hexes.ContainsKey((Product, Processor));
        }

        public HexFile GetHexFile(string Product, string Processor)
        {
            // An exact product and processor match wins over the generic image, and a request
            // matching neither throws.
            if (hexes.ContainsKey((Product, Processor)))
            {
                return hexes[(Product, Processor)];
            }

            if (hexes.ContainsKey(("Generic", "HEX")))
            {
                return hexes[("Generic", "HEX")];
            }

            throw new Exception("UpdateFile does not contain this Firmware!");
        }

        private void Reinit()
        {
            hexes.Clear();
            isLoaded = false;
        }

        internal static (uint major, uint minor, uint build) ParseVersionString(string version_string)
        {
            // Either separator may be used, so "2_10.3" gives (2, 10, 3) and "1.4" gives (1, 4,
            // 0). More than three parts throws explicitly, fewer than two fails at tmp[1], and
            // each part must fit in a ushort (0 to 65535).
            string[] tmp = version_string.Split(new[] { '.', '_' }, StringSplitOptions.RemoveEmptyEntries);
            if (tmp.Count() > 3)
                throw new Exception("Firmware version invalid format!");

            var major = ushort.Parse(tmp[0]);
            uint minor = ushort.Parse(tmp[1]);
            uint build = 0;
            if (tmp.Count() == 3)
                build = ushort.Parse(tmp[2]);

            return (major, minor, build);
        }

        internal List<(string Product, (uint, uint, uint))> GetAvailableHexVersionsForDevice(string deviceId)
        {
            List<(string Product, (uint, uint, uint))> ret = new List<(string Product, (uint, uint, uint))>();

            foreach ((string, string) key in hexes.Keys)
            {
                // deviceId is compared only with the processor half of each key, so one device can
                // return entries for several products.
                if (deviceId == key.Item2)
                {
                    ret.Add((key.Item1, hexes[key].TargetFWVersion));
                }
            }

            return ret;
        }
    }
}
