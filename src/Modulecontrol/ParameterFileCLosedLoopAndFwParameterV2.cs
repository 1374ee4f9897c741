/*
 * Reads and writes XML parameter files whose entries are fwParameterV2 records, each addressed by
 * an index and subindex. ReadParameterFile walks the file once, opening a new list at each element
 * whose name starts with Joint and adding each FWParameter or FWParameterV2 element to the current
 * list, then lets the user pick one list when several were found. WriteParameterFile writes a
 * header and then repeats one parameter list inside a Joint0 block per requested count, handing
 * each block to WriteParameterSet, which writes one ToStringXML line per parameter. Failures
 * inside their try blocks are logged and come back as a count of zero instead of an exception.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using ModuleControl.PkgUserInterface;
using ModuleControl;
using System.Xml;
using System;
using System.Reflection;
using log4net;

namespace ModuleControl
{
    public class fwParameterV2
    {
        public uint Index { get; set; }
        public uint SubIndex { get; set; }
        public string Name { get; set; }
        public Int64 Value { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// False for records built from values, true for records parsed from a file, and copied
        /// unchanged by the copy constructor.
        /// </summary>
        public bool flagChanged { get; set; }

        public fwParameterV2()
        {
        }
        public fwParameterV2(uint Index, uint SubIndex, string Name, Int64 value, string Unit = "")
        {
            this.Index = Index;
            this.SubIndex = SubIndex;
            this.Name = Name;
            this.Value = value;
            this.Unit = Unit;
            this.flagChanged = false;
        }
        public fwParameterV2(fwParameterV2 fwp)
        {
            this.Index = fwp.Index;
            this.Name = fwp.Name;
            this.SubIndex = fwp.SubIndex;
            this.Value = fwp.Value;
            this.Unit = fwp.Unit;
            this.flagChanged = fwp.flagChanged;
        }

        /// <summary>
        /// Reads the attributes of the element the reader is positioned on. A missing Index,
        /// SubIndex or Value makes the parse throw, and any parse failure is rethrown as one
        /// exception wrapping the cause; a missing Name or Unit just leaves that property null.
        /// </summary>
        public fwParameterV2(XmlTextReader reader)
        {
            try
            {
                Index = uint.Parse(reader.GetAttribute("Index"));
                SubIndex = uint.Parse(reader.GetAttribute("SubIndex"));
                Name = reader.GetAttribute("Name");
                Value = Int64.Parse(reader.GetAttribute("Value"));
                Unit = reader.GetAttribute("Unit");
                flagChanged = true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not parse configuration line, missing or invalid parameter", ex);
            }
        }
        /// <summary>
        /// Produces a one-line summary such as "3.1 Speed = 200 rpm False " with a trailing space.
        /// </summary>
        public override string ToString()
        {
            return ""
                  + Index.ToString() + "."
                  + SubIndex.ToString() + " "
                  + Name + " = "
                  + Value.ToString() + " "
                  + Unit + " "
                  + flagChanged.ToString() + " ";
        }
        /// <summary>
        /// Builds a self-closing FWParameterV2 element with Index, SubIndex, Name, Value and Unit
        /// attributes, the same attribute names the parsing constructor reads.
        /// </summary>
        public string ToStringXML()
        {
            int i = 0;
            string written = "<FWParameterV2\t";
            written = written + "Index=\"" + Index.ToString() + "\"\t";
            written = written + "SubIndex=\"" + SubIndex.ToString() + "\"\t";
            written = written + "Name=\"" + Name + "\" ";
            // Pads with spaces so Value starts at column 85, Value ends by 103 and Unit ends by
            // 120. A tab counts as one character, so a 40-character prefix gets 45 spaces, while a
            // prefix already past the column gets none and the columns drift.
            i = written.Length; for (; i < 85; i++) written += " ";
            written = written + "Value=\"" + Value.ToString() + "\"";
            i = written.Length; for (; i < 103; i++) written += " ";
            written = written + "Unit=\"" + Unit + "\"";
            i = written.Length; for (; i < 120; i++) written += " ";
            written += "/>";
            return written;
        }
    }
    class ParameterFileCLosedLoop
    {
        /// <summary>
        /// One static logger named after this class, shared by all instances.
        /// </summary>
        static public readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //---------------------------------------------------------------------
        public int ReadParameterFile(string filename, out List<fwParameterV2> paramList)
        {
            // Maps each joint ID to its parameter list. Assigning through the indexer means a
            // repeated ID, or several joints without an ID, replaces the earlier list.
            Dictionary<string, List<fwParameterV2>> namedParamSets = new Dictionary<string, List<fwParameterV2>>();
            string name = "no CAN ID";

            paramList = new List<fwParameterV2>();

            XmlTextReader reader = new XmlTextReader(filename);
            // With no resolver, the reader does not fetch external DTDs or entities referenced by
            // the file.
            reader.XmlResolver = null;

            // Moves the reader to the root element.
            reader.MoveToContent();

            try
            {
                // The reader already sits on the root element, so the first Read moves past it and
                // only the root's contents are examined.
                while (reader.Read())
                {
                    if(reader.NodeType == XmlNodeType.Element)
                    {
                        if(reader.Name.StartsWith("Joint"))
                        {
                            name = reader.GetAttribute("ID");
                            if (name == null) name = "no CAN ID";
                            // paramList always refers to the most recently opened set, so with one
                            // set it is already the result and with a cancelled dialog it stays
                            // the last set read.
                            namedParamSets[name] = (paramList = new List<fwParameterV2>());
                        }
                        else if (reader.Name == "FWParameterV2" || reader.Name == "FWParameter")
                        {
                            // A parameter element that comes before any Joint element looks up a
                            // key that is not yet in the dictionary. That throws and lands in the
                            // catch, so the whole read returns 0.
                            namedParamSets[name].Add(new fwParameterV2(reader));
                        }
                    }
                }
                reader.Close();
                log.InfoFormat("Parameter file for {0} Rail Stepper module(s) read",namedParamSets.Count);

                //User Dialog to pick the correct Parameterlist
                //Copy selected one to param List for reference
                if (namedParamSets.Count > 1)
                {
                    List<string> names = new List<string>();
                    foreach (var pair in namedParamSets)
                    {
                        names.Add(pair.Key.ToString());
                    }
                    var selected = SelectionDialog.ShowDialog(
                        "Multiple axes found in parameter file, please choose the axis configuration by its CAN ID.",
                        // string description
                        "Loading Firmware Parameters",
                        // string caption
                        names
                        );
                    // Null means the dialog returned no choice; the current paramList is then
                    // kept.
                    if (selected != null)
                    {
                        paramList = namedParamSets[selected];
                    }
                    else if(paramList == null)
                    {
                        paramList = new List<fwParameterV2>(); // make sure this is not null when returning
                    }
                    log.InfoFormat("User chose parameter set for axis with CAN ID {0} ({1} entries)", selected, paramList.Count);
                }
                

                
            }
            catch (Exception ex)
            {
                // Clearing makes the return value 0 on failure, but paramList may still hold the
                // partly read set.
                namedParamSets.Clear();
                log.ErrorFormat("Failed to read parameter file: {0}",ex.Message);
            }
            

            // Number of distinct joint IDs read, not the number of parameters.
            return namedParamSets.Count;
        }

        //---------------------------------------------------------------------
        public int WriteParameterFile(int nrToWrite, ref string filename, List<fwParameterV2> paramList)
        {
            string strDirectoryName;

            StreamWriter Stream;

            int NoOfCommandToWrite;
            int nrOfCommandWritten;
            
            string moduleType;

            int countWritten;

            try
            {
                //Generate backup path and filename if no filename was provided
                if (filename.Length == 0)
                {
                    DateTime myDateTime = DateTime.Now;

                    string sortString = myDateTime.Date.Year.ToString() + "-" + myDateTime.Date.Month.ToString() + "-" + myDateTime.Date.Day.ToString();
                    string sortString2 = myDateTime.Hour.ToString() + "-" + myDateTime.Minute.ToString() + "-" + myDateTime.Second.ToString();
                    // Date and time parts are not zero-padded, so 9:05:07 becomes 9-5-7. The path
                    // is relative to the working directory, and if the Backup folder is missing,
                    // opening the writer throws and the method returns 0.
                    strDirectoryName = "Backup\\AmpParamBackup_" + sortString + "_" + sortString2 + ".dat";
                    filename = strDirectoryName;
                }

                log.InfoFormat("Writing parameter file with {0} sets: {1}", nrToWrite,filename);
                Stream = new StreamWriter(filename);

                NoOfCommandToWrite = nrToWrite;
                nrOfCommandWritten = 0;

                
                moduleType = "ClosedLoopV02";
                
                Stream.WriteLine("<!-- Parameter set for Northwind Automation robotics control  /-->");
                Stream.WriteLine("<!-- Target Robot: Fabrikam armkit                            /-->");
                Stream.WriteLine("<!-- support@northwind-automation.example                     /-->");
                Stream.WriteLine("<AmpParameter>");
                // NrOfJoints records the requested count. ReadParameterFile ignores this
                // Configuration element.
                Stream.WriteLine("    <Configuration ModuleType=\"" + moduleType + "\" NrOfJoints=\"" + NoOfCommandToWrite.ToString() + "\"/>");
                Stream.WriteLine("");

                // Every block gets the same paramList and the same Joint0 name with no ID
                // attribute. Reading the file back therefore keys every block as "no CAN ID" and
                // yields a single set.
                for (int cmd = 0; cmd < NoOfCommandToWrite; cmd++)
                {
                    Stream.WriteLine("");
                    Stream.WriteLine("<Joint0>");

                    // WriteParameterSet logs and swallows its own errors, so a failed block still
                    // counts as written below.
                    WriteParameterSet(cmd, paramList, Stream);

                    Stream.WriteLine("</Joint0>");
                    nrOfCommandWritten++;
                }

                Stream.WriteLine("</AmpParameter>");

                Stream.Flush();
                Stream.Close();

                countWritten = nrOfCommandWritten;
            }
            catch(Exception ex) {
                log.ErrorFormat("Could not write parameter file {0}: {1}", filename, ex.Message);
                countWritten = 0;
            }
            
            return countWritten;
        }

        //---------------------------------------------------------------------
        public void WriteParameterSet(int nrOfSet, List<fwParameterV2> paramList, StreamWriter stream)
        {
            try 
            {
                int count = paramList.Count;
                for (int i = 0; i < count; i++)
                {
                    stream.WriteLine("\t" + paramList[i].ToStringXML());
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Could not write parameter set {0}: {1}", nrOfSet,ex.Message);
            }
        }
    } // end class ParameterFileCLosedLoop
} // end namespace ModuleControl
