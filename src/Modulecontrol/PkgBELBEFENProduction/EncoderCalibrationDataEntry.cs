/*
 * Defines one encoder calibration sample, pairing an encoder position with an internal position
 * and the sweep direction, and formats it as a semicolon-separated CSV row.
 */
using System.Globalization;

namespace ModuleControl.PkgBELBEFENProduction
{
    enum EncoderCalibrationDirection
    {
        Forward,
        Backward
    }

    class EncoderCalibrationDataEntry
    {
        public int EncPos { get; set; }
        public int InternalPos { get; set; }
        public int Diff { get; set; }
        public EncoderCalibrationDirection Direction { get; set; }

        public EncoderCalibrationDataEntry(int Encoderposition, int Internaltposition, EncoderCalibrationDirection direction)
        {
            this.EncPos = Encoderposition;
            this.InternalPos = Internaltposition;
            this.Direction = direction;
            // Diff is computed once here; later changes to EncPos or InternalPos through the
            // setters do not update it.
            this.Diff = InternalPos - EncPos;
        }

        public override string ToString()
        {
            // Invariant culture keeps number formatting independent of the machine culture; EncPos
            // 100, InternalPos 95, Forward gives "100;95;-5;Forward".
            return EncPos.ToString(CultureInfo.InvariantCulture) + ";" 
                + InternalPos.ToString(CultureInfo.InvariantCulture) + ";" 
                + Diff.ToString(CultureInfo.InvariantCulture) + ";" 
                + Direction.ToString();
        }

        public string getHeader()
        {
            // Column order must match ToString.
            return "EncoderPos;InternalPos;Diff;Direction";
        }
    }
}
