using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ModuleControl
{
    public class HexFile
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public (uint, uint, uint) TargetFWVersion { get; set; }
        public bool IsDebug { get; private set; }

        // The patterns of the 6 RecordTypes according to the IHEX specification
        public enum RecordTypes
        {
            Data = 0,
            EndOfFile = 1,
            ExtendedSegmentAdress = 2,
            StartSegmentAdress = 3,
            ExtendedLinearAdress = 4,
            StartLinearAdress = 5
        }

        public bool IsValid { get; private set; }

        public List<dsPIC33EMemoryPage> MemPages { get; private set; } = new List<dsPIC33EMemoryPage>();
        public int MaxMemPages { get; } = 200;
        private readonly int PageSize = 1024;  // size in 2byte addresses
        private int HexFileLines = 0;                 // no of lines in the hexfile
        private int maxDataLength = 0;                // longest data segment
        private string HexFileName = "";              // Filename of imported Hexfile, used here
        private string AdressHigh = "0000";           // Adress from "ExtendedLinearAdress" command
        private readonly int[] typeCnt = new int[6];

        public int HighestPageToWrite { get; } = 84; // FLASH10 not used: 84 instead of 126

        // Read a Hexfile-String and convert it into usable data that can be loaded to flash
        public void Read(string hex_content)
        {
            HexFileLines = 0;
            IsValid = false;
            MemPages.Clear(); // clear memory pages

            // Parse each line of the hex file content
            foreach (string line in hex_content.Split(new[] { ':', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string nonWhiteSpaceLine = new string(line.Where(c => !Char.IsWhiteSpace(c)).ToArray());
                if (nonWhiteSpaceLine.Length>0)
                {
                    HexFileLines++;
                    ParseLine(":" + nonWhiteSpaceLine);
                }
            }
        }

        public void ReadFile(string filename)
        {
            if (filename.EndsWith(".production.hex"))
            {
                IsDebug = true;
                TargetFWVersion = (0, 0, 0);
                log.Info("Firmware filename ends with (\".production.hex\"). Skipping version check for this firmware.");
            }
            else
            {
                IsDebug = false;
                TargetFWVersion = LoadFWVersionFromFileName(filename);
            }

            var tmp = filename.Split(new[] { '\\' });
            HexFileName = tmp[tmp.Length - 1];  // the last one is the filename
            log.InfoFormat("Opening HEX file: {0}", HexFileName);
            string fullhexfile = "";
            // Opens the file as textfile and keeps the content in the "fullhexfile" string variable
            StreamReader sr = new StreamReader(filename, true);
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                fullhexfile = fullhexfile + line + "\n"; //Workaround for missing 'newlines' after each record in the file
            }
            try
            {
                Read(fullhexfile);
            }
            catch (Exception ex)
            {
                log.Error("Hex file loading not successful: Error maybe on line "+HexFileLines);
                log.Debug("Exception: "+ ex);
                MemPages.Clear(); // an incomplete image must not pass Check
            }
            finally
            {
                sr.Close();
            }
        }

        // Do some checks on the hexfile and logs the Parsing Results
        public bool Check()
        {
            log.Debug(String.Format("Checking Hex file with {0} lines, max {1} data bytes", HexFileLines, maxDataLength));
            if (MemPages.Count == 0) return false;
            log.DebugFormat("00 Data:                  {0}", typeCnt[0]);
            log.DebugFormat("01 EndOfFile:             {0}", typeCnt[1]);
            log.DebugFormat("02 ExtendedSegmentAdress: {0}", typeCnt[2]);
            log.DebugFormat("03 StartSegementAdress:   {0}", typeCnt[3]);
            log.DebugFormat("04 ExtendedLinearAdress:  {0}", typeCnt[4]);
            log.DebugFormat("05 StartLinearAdress:     {0}", typeCnt[5]);
            log.Debug("");
            log.Debug("pages used:");
            for (int i = 0; i < MemPages.Count(); i++)
                if (MemPages[i].flagUsed)
                {
                    string errormessage = "";
                    if (i > HighestPageToWrite) 
                    {
                        errormessage = " WARNING - page too high, will not be written!";
                    }
                    log.DebugFormat("{0} MemPage at 0x{1}: {2} commands {3}", i, (MemPages[i].baseAddress / 2).ToString("X"), MemPages[i].cntCmds, errormessage);
                }
            IsValid = true;
            return true;
        }


        private static (uint Major, uint Minor, uint Build) LoadFWVersionFromFileName(string filename)
        {
            int versionPos;
            versionPos = filename.IndexOf("_V");
            if (versionPos==-1)
                versionPos = filename.IndexOf("_v");
            try
            {
                string versionStr = filename.Substring(versionPos+2);
                if (versionStr.EndsWith(".hex"))
                {
                    return UpdateFile.ParseVersionString(versionStr.Split('.')[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Cant determine FW version from filename:" + ex.Message);
            }
            return (0, 0, 0);
        }


        // Converts a HexFile Line from string to a proper Command that can be loaded to Flash memory.
        private void ParseLine(string line)
        {
            int DataLength = Convert.ToInt32(line.Substring(1, 2), 16);
            if (DataLength > maxDataLength)
            {
                maxDataLength = DataLength;
            }
            string LowAddress = line.Substring(3, 4);
            int CommandType = Convert.ToInt32(line.Substring(7, 2), 16);
            switch (CommandType)
            {
                case 0: // DATA
                    typeCnt[0]++;
                    uint LineAdress = Convert.ToUInt32(AdressHigh + LowAddress, 16);
                    for (int i = 0; i < DataLength; i = i + 1)
                    {
                        uint Adr = LineAdress + (uint)i;
                        uint pageIndex = Adr / (uint)(2 * PageSize);
                        if (pageIndex >= (uint)MaxMemPages)
                        {
                            log.WarnFormat("Data at address 0x{0} lies beyond memory page {1} and is ignored.", Adr.ToString("X"), MaxMemPages - 1);
                            break;
                        }
                        int page = (int)pageIndex;
                        int DataByte = 9 + 2 * i;
                        AllocateMemPage(page);
                        MemPages[page].AddCommand(Adr, line.Substring(DataByte, 2));
                    }
                    break;
                case 1: // END OF FILE - should appear at the end of each HEX file
                    typeCnt[1]++;
                    break;
                case 4: // Extended LINEAR Adressing
                    AdressHigh = line.Substring(9, 4);
                    typeCnt[4]++;
                    break;
                default:
                    break;
                case 2: // Extended Segment Addressing: old protocol for HEX files, (address bits 31-16), not used here.
                    typeCnt[2]++;
                    break;
                case 5: // Start LINEAR Adress; Not used for hex file, only for elf loading, not used here.
                    typeCnt[5]++;
                    break;
                case 3: // Start SEGMENT Adress (CS/IP); old protocol, not used here.
                    typeCnt[3]++;
                    break;
            };
        }

        // Assumes Ascending addresses/pages ! 
        private void AllocateMemPage(int Nr)
        {
            while (MemPages.Count() <= Nr)
            {
                MemPages.Add(new dsPIC33EMemoryPage((uint)(2048 * MemPages.Count())));
            }
        }
    }
}
