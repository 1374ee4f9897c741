using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ModuleControl
{
    /// <summary>
    /// Holds the Data of a spur calibration. 
    /// </summary>
    public class RebelCalibrationData
    {
        private List<RebelCalibrationEntry> _Data = new List<RebelCalibrationEntry>();


        /// <summary>
        /// Adds a data entry for one encoder sector, containing the position and the two spur values.
        /// </summary>
        /// <param name="Position">Position of encoder sector.</param>
        /// <param name="SpurA">The spur value of channel A.</param>
        /// <param name="SpurB">The spur value of channel B.</param>
        public void addData(uint Position, uint SpurA, uint SpurB)
        {
            _Data.Add(new RebelCalibrationEntry(Position, SpurA, SpurB));
        }

        /// <summary>
        /// Deletes all entrys.
        /// </summary>
        public void clear()
        {
            _Data.Clear();
        }

        /// <summary>
        /// Checks if all data entries are present and if the spur values of channel A and B differ.
        /// </summary>
        /// <returns>True, if data is valid, False, if entries are missing or an entry has equal spur values.</returns>
        public bool checkData()
        {
            bool dataOK = true;

            if (_Data.Count < (360 / 10))
            {
                // es fehlen Werte
                return false;
            }


            foreach (RebelCalibrationEntry Daten in _Data)
            {
                //SpurA und SpurB dürfen nicht gleich sein!
                if (Daten.SpurA == Daten.SpurB)
                {
                    return false;
                }

            }

            return dataOK;
        }

        /// <summary>
        /// Returns all the date in a list.
        /// </summary>
        /// <returns>List with custom RebelCalibrationEntry objects.</returns>
        public List<RebelCalibrationEntry> GetList()
        {
            return _Data;
        }

        /// <summary>
        /// Prints the calibration data to a csv file.
        /// </summary>
        /// <param name="DataToPrint">List with the entries to print.</param>
        public static async Task printAsync(List<RebelCalibrationEntry> DataToPrint)
        {
            string PrintString = "" ;

            if (DataToPrint.Count != 0)
            {
                foreach (RebelCalibrationEntry line in DataToPrint)
                {
                    PrintString += line.printCSV();
                }
            
            }

            //Open the File
            using (StreamWriter writer = File.CreateText("RebelCalibration.csv"))
            {
                await writer.WriteAsync(PrintString);
            }

        }

        /// <summary>
        /// Prints the calibration data as string.
        /// </summary>
        /// <returns>Calibration data as one long string</returns>
        public string getDataString()
        {
            string PrintString = "";

            if (_Data.Count != 0)
            {
                foreach (RebelCalibrationEntry line in _Data)
                {
                    PrintString += line.printTXT();
                }

            }

            return PrintString;
        }
    }
}
