using System;
using System.Text;

namespace ModuleControl
{
    /// <summary>
    /// Specific Entry containing a position of the encoder and the corresponding spur values.
    /// </summary>
    public class RebelCalibrationEntry
    {
        /// <param name="Position">Encoder position.</param>
        /// <param name="SpurA">Spur value of channel A.</param>
        /// <param name="SpurB">Spur value of channel B.</param>
        public RebelCalibrationEntry(uint Position, uint SpurA, uint SpurB)
        {
            _Position = Position;
            _SpurA = SpurA;
            _SpurB = SpurB;
        }

        
        uint _Position;
        /// <summary>
        /// Encoder position in degree.
        /// </summary>
        public uint Position
        {
            get { return _Position; }
            set { _Position = value; }
        }

        uint _SpurA;
        /// <summary>
        /// Spur value for channel A.
        /// </summary>
        public uint SpurA
        {
            get { return _SpurA; }
            set { _SpurA = value; }
        }

        uint _SpurB;
        /// <summary>     
        /// Spur value for channel B.
        /// </summary>
        public uint SpurB
        {
            get { return _SpurB; }
            set { _SpurB = value; }
        }

        /// <summary>
        /// Returns this entry as String with tabstopps for txt.
        /// </summary>
        /// <returns>Calimentry as formattet string.</returns>
        public string printTXT()
        {
            return "Pos: " + _Position.ToString("D3") +"° A: "+ _SpurA.ToString("X4") +" B: "+ _SpurB.ToString("X4") +"\r\n";
        }

        /// <summary>
        /// Returns this entry as String with tabstopps for csv.
        /// </summary>
        /// <returns>Calimentry as formattet string.</returns>
        public string printCSV()
        {
            return _Position.ToString("D3") + ";" + _SpurA.ToString("X4") + ";" + _SpurB.ToString("X4") + "\r\n";
        }

        /// <summary>
        /// Returns the Headline of the Data.
        /// </summary>
        /// <returns>Headline of the Data as String.</returns>
        public string printCSVHeader()
        {
            return "Position" + ";" + "SpurA" + ";" + "SpurB";
        }
    }
}
