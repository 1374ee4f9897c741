/*
 * Records encoder calibration samples streamed over CAN and writes them to a CSV file. A single
 * receive handler, attached in the constructor, listens on two IDs derived from canID. Position
 * messages append a sample tagged with the current direction. Status messages switch the direction
 * to Backward or, at the end, record the start point and trigger the export. Entries accumulate
 * until reset, so each export holds every sample since the last reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ModuleControl.PkgDataTypes.Filter;
using System.Linq;
using ModuleControl.PkgStdLib;
using System.Reflection;
using log4net;
using Hardware;

namespace ModuleControl.PkgBELBEFENProduction
{
    class EncoderCalibrator
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private HardwareInterface CANInterface;
        /// <summary>
        /// Base ID: status answers arrive on canID + 2 (0x12) and position samples on canID + 4
        /// (0x14).
        /// </summary>
        private int canID = 0x10;

        List<EncoderCalibrationDataEntry> calibrationDataEntries;

        int startPoint;
        int endPoint;

        EncoderCalibrationDirection momentaryDirection;

        //FIRFilter declaration
        PkgDataTypes.Filter.FIRFilter filter;
        List<double> filtercoeff;

        public EncoderCalibrator()
        {
            CANInterface = HardwareProtocolCANV2.hwInterface;
            startPoint = 0;
            endPoint = 0;
            momentaryDirection = EncoderCalibrationDirection.Forward;
            calibrationDataEntries = new List<EncoderCalibrationDataEntry>();

            filtercoeff = new List<double> { 0.7, 0.3 };
            filter = new PkgDataTypes.Filter.FIRFilter(filtercoeff);

            AttachDataCollectionCallback();
        }

        /// <summary>
        /// Clears state for a new sweep; the CAN handler stays attached.
        /// </summary>
        public void reset()
        {
            startPoint = 0;
            endPoint = 0;
            momentaryDirection = EncoderCalibrationDirection.Forward;
            calibrationDataEntries.Clear();
        }

        private void AttachDataCollectionCallback()
        {

            HardwareInterface.ReceiveCallbackHandler MonitorHandler = (canMsgId, can_msg_length, can_data, time) =>
            {
                if (CANInterface == null)
                    return;

                // Only a zero length is rejected; otherwise the payload is read up to byte 7.
                if (can_msg_length == 0)
                    return;

                if(canMsgId == (canID + 2))
                {
                    if(can_data[0] == 0x06 && can_data[3] == 0x88 ) //aktion und value ID
                    {
                        if(can_data[7] == 0)
                        {
                            // Value 0 in byte 7 marks the turning point, so later samples are
                            // tagged Backward.
                            momentaryDirection = EncoderCalibrationDirection.Backward;
                            // Bytes 5 and 6 arrive big-endian; reversing them before BitConverter
                            // yields the value on a little-endian host, e.g. 0x01, 0x2C gives 300.
                            endPoint = BitConverter.ToInt16(can_data.Skip(5).Take(2).Reverse().ToArray(), 0);
                        }
                        else if(can_data[7] == 1) 
                        {
                            // Value 1 marks the end of the sweep, so the export here includes all
                            // samples collected so far.
                            startPoint = BitConverter.ToInt16(can_data.Skip(5).Take(2).Reverse().ToArray(), 0);
                            ExportToCSV();
                        }                    
                    }
                }

                if(canMsgId == (canID + 4))
                {
                    // Two big-endian signed 32-bit positions in bytes 0 to 3 and 4 to 7, reversed
                    // the same way as the 16-bit values.
                    int encoderPosition = BitConverter.ToInt32(can_data.Skip(0).Take(4).Reverse().ToArray(), 0);
                    int internalPosition = BitConverter.ToInt32(can_data.Skip(4).Take(4).Reverse().ToArray(), 0);

                    calibrationDataEntries.Add(new EncoderCalibrationDataEntry(encoderPosition, internalPosition, momentaryDirection));
                }
            };

            CANInterface.ReceiveCallback += MonitorHandler;
        }

        public void ExportToCSV()
        {
            string myFilePath = @"C:\git\Matlab_Encoderkalibrierung\EncoderMessung.csv" ;

            try
            {
                // FileMode.Create replaces any existing file.
                using (var csvFile = new StreamWriter(new FileStream(myFilePath, FileMode.Create)))
                {
                 
                    // With no entries, indexing [0] throws after the file has already been
                    // created, leaving it empty; the catch below logs the error.
                    csvFile.WriteLine("entry; " + calibrationDataEntries[0].getHeader());

                    int entryCounter = 0;
                    foreach(EncoderCalibrationDataEntry entry in calibrationDataEntries)
                    {
                        // Rows are numbered from 0, matching the extra entry column added to the
                        // header.
                        string line = String.Format("{0}; ", entryCounter) + entry.ToString() ;
                        csvFile.WriteLine(line);
                        entryCounter++;
                    }
                }
            }
            catch (Exception exception)
            {
                log.Error( exception);
            }
        }
    }
}
