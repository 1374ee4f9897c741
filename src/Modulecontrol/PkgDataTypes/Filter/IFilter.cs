/*
 * A filter that takes one sample at a time and returns the filtered sample; Reset forgets the
 * history.
 */
namespace ModuleControl.PkgDataTypes.Filter
{
    interface IFilter
    {
        Sample AddSample(Sample sample);
        void Reset();
    }
}
