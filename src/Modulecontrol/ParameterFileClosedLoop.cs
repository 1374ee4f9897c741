/*
 * Loads and saves amplifier firmware parameters as XML. ReadParameterFile walks the file with a
 * forward-only XmlTextReader. It groups FWParameter and FWParameterV2 elements under the most
 * recent Joint element, keyed by that element's ID attribute. It then looks up a product name from
 * the last group and asks the user to pick a group when there are several. WriteParameterFile
 * makes up a file name when none is given, writes a fixed header and wraps each set in a Joint0
 * element, leaving the entries to WriteParameterSet. All three methods catch and log their
 * exceptions instead of throwing them; a file that cannot be read gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using Hardware.AmpParameter;
using log4net;
using Hardware;

namespace ModuleControl
{
    class ParameterFileClosedLoop
    {
        /// <summary>
        /// Logger for this class.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Read a parameter file. First a list of parameters with attributes is read from file, then 
        /// the attributes are set according to the known hardware register descriptions.
        /// If the parameter file contains more than one set of firmware parameters, let the 
        /// user choose the one to use.
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>List of firmware parameters.</returns>
        static public List<FwParameterV2> ReadParameterFile(String filename)
        {
            /// Map of all parameters in file
            ///  - Key is CAN ID (parameter "ID" in <Joint...>)
            ///  - Value is a list with the firmware parameters for that axis
            Dictionary<string, List<FwParameterV2>> dict = new Dictionary<string, List<FwParameterV2>>();

            /// String to store what we read from the file, to be put into dict
            string strCanId = "no CAN ID";
            // paramList always points at the list of the latest Joint, so with one axis in the
            // file it already holds the result and no dialog is needed; it stays empty if no Joint
            // appears.
            List<FwParameterV2> paramList = new List<FwParameterV2>();
            XmlTextReader r = new XmlTextReader(filename);
            // With no resolver the reader does not fetch external DTDs or entities that the file
            // refers to.
            r.XmlResolver = null;
            try
            {
                // MoveToContent positions the reader on the root element, so the first Read moves
                // inside it and the root itself never reaches the switch.
                r.MoveToContent();
                while (r.Read())
                {
                    switch (r.NodeType)
                    {
                        case XmlNodeType.Element:
                            // StartsWith accepts Joint0, Joint1 and so on; a parameter element
                            // seen before any Joint finds no key in dict, and the resulting
                            // KeyNotFoundException goes to the catch below.
                            if (r.Name.StartsWith("Joint"))
                            {
                                /// <Joint... ID="0x00"> - remember the CAN ID
                                strCanId = r.GetAttribute("ID");
                                // A Joint without ID is keyed as "no CAN ID", and a repeated key
                                // replaces the earlier list rather than merging;
                                // WriteParameterFile writes no ID attribute, so all sets of such a
                                // file share this key and only the last one remains.
                                if (strCanId == null)
                                {
                                    strCanId = "no CAN ID";
                                }
                                /// Prepare for this axis
                                dict[strCanId] = paramList = new List<FwParameterV2>();
                            }
                            else if (r.Name == "FWParameterV2" || r.Name == "FWParameter")
                            {
                                /// <FWParameterV2 ...> - read all attributes
                                dict[strCanId].Add(new FwParameterV2(r));
                            }
                            break;
                    }
                }
                r.Close();

                /// Read module ProductCode from the last set of firmware parameters read
                uint productCode = 0;
                // Reads from the last group read, not from the one the user may pick later; if no
                // entry has Index 0 and SubIndex 2, productCode stays 0 for the name lookup, and
                // with no Joint at all this lookup throws into the catch.
                foreach(FwParameterV2 param in dict[strCanId])
                {
                    if (param.Index == 0 && param.SubIndex == 2)
                    {
                        productCode = (uint)param.Value;
                        break;
                    }
                }
                string productName = ProductCodeDictionary.getProductName(productCode);

                /// If more than one set of firmware parameters was found, ask the user to choose
                log.InfoFormat("Parameter file for {0} {1} module(s) read", dict.Count, productName);
                // Example: Joints with IDs 0x01 and 0x02 give two keys, the dialog offers both,
                // and the list under the chosen key replaces paramList.
                if (dict.Count > 1)
                {
                    List<string> strCanIdList = new List<string>();
                    foreach (KeyValuePair<string, List<FwParameterV2>> param in dict)
                    {
                        strCanIdList.Add(param.Key.ToString());
                    }

                    /// Dialog allows user to choose von of the present CAN IDs
                    string selectedCanId = PkgUserInterface.SelectionDialog.ShowDialog(
                        "Multiple axes found in parameter file, please choose the axis configuration by its CAN ID.",
                        "Loading Firmware Parameters",
                        strCanIdList);
                    if (selectedCanId != null)
                    {
                        paramList = dict[selectedCanId];
                    }
                    else
                    {
                        /// Default to empty list, the original paramList may contain data from the last <Joint...>.
                        paramList = new List<FwParameterV2>();
                    }
                    log.InfoFormat("User chose parameter set for axis with CAN ID {0} ({1} entries)", selectedCanId, paramList.Count);

                }
            }
            catch (Exception e)
            {
                // After an error nothing read so far is returned: the list is empty.
                r.Close();
                dict.Clear();
                paramList = new List<FwParameterV2>();
                log.ErrorFormat("Failed to read parameter file: {0}", e.Message);
            }
            return paramList;
        }


        /// <summary>
        /// Write a parameter file.
        /// </summary>
        /// <param name="nrToWrite">How many joints to write in the file</param>
        /// <param name="filename">Filename</param>
        /// <param name="paramList">List of firmware parameters</param>
        /// <returns>Number of sets written</returns>
        static public int WriteParameterFile(int nrToWrite, ref String filename, List<FwParameterV2> paramList)
        {
            int retVal;
            try
            {
                // filename is passed by ref so the caller gets back the generated name.
                if (filename.Length == 0)
                {
                    /// Filename empty, use backup folder with date/time
                    DateTime dt = DateTime.Now;
                    // Parts are not zero-padded, so 9:05:03 gives 9-5-3; the path is relative to
                    // the working directory, and a missing Backup folder makes the StreamWriter
                    // throw, which the catch turns into a return of 0.
                    string datestr = dt.Date.Year.ToString() + "-" + dt.Date.Month.ToString() + "-" + dt.Date.Day.ToString();
                    string timestr = dt.Hour.ToString() + "-" + dt.Minute.ToString() + "-" + dt.Second.ToString();
                    filename = @"Backup\AmpParamBackup_" + datestr + "_" + timestr + ".dat";
                }
                log.InfoFormat("Writing parameter file with {0} sets: {1}", nrToWrite, filename);


                StreamWriter stream = new StreamWriter(filename);
                int numOfSets = nrToWrite;
                int count = 0;
                string ModuleType = "ClosedLoopV02";
                stream.WriteLine("<!-- Parameter set for Example Automation motion control     /-->");
                stream.WriteLine("<!-- Target Robot: generic arm                                /-->");
                stream.WriteLine("<!-- support@vendor.example                                   /-->");
                stream.WriteLine("<AmpParameter>");
                stream.WriteLine("    <Configuration ModuleType=\"" + ModuleType + "\" NrOfJoints=\"" + numOfSets.ToString() + "\"/>");
                stream.WriteLine("");
                // Every block holds the same paramList under the same Joint0 tag, and i only
                // labels error messages; because WriteParameterSet catches its own errors, count
                // still rises when a set fails.
                for(int i = 0; i < numOfSets; ++i)
                {
                    stream.WriteLine("");
                    stream.WriteLine("<Joint0>");
                    WriteParameterSet(i, paramList, stream);
                    stream.WriteLine("</Joint0>");
                    count++;
                }
                stream.WriteLine("</AmpParameter>");
                stream.Flush();
                stream.Close();
                // On success this equals nrToWrite; a zero or negative nrToWrite writes an empty
                // AmpParameter block and returns 0.
                retVal = count;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Could not write parameter file {0}: {1}", filename, e.Message);
                retVal = 0;
            }
            return retVal;
        }


        /// <summary>
        /// Write a set of firmware parameters to the file
        /// </summary>
        /// <param name="nrOfSet">Which joint (for debug)</param>
        /// <param name="paramList">The parameter list</param>
        /// <param name="stream">The file object to write to</param>
        public static void WriteParameterSet(int nrOfSet, List<FwParameterV2> paramList, StreamWriter stream)
        {
            try
            {
                // Each entry goes on its own tab-indented line in the form ToStringXML produces;
                // an error stops the rest of this set but not the caller.
                int num = paramList.Count;
                for (int i = 0; i < num; ++i)
                {
                    stream.WriteLine("\t" + paramList[i].ToStringXML());
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Could not write parameter set {0}: {1}", nrOfSet, e.Message);
            }
        }
    }
}
