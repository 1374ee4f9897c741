/*
 * Time-stamped value passed to and returned from the filters; both properties are mutable, and
 * AddSample accumulates into Value.
 */
namespace ModuleControl.PkgDataTypes.Filter
{
    class Sample
    {
        public Sample(double time, double value)
        {
            this.Time = time;
            this.Value = value;
        }

        public double Time { get; set; }
        public double Value { get; set; }
    }
}
