/*
 * Smooths samples with a finite impulse response filter. Each new sample is inserted at the front
 * of a history whose capacity equals the number of coefficients. The output is the sum of each
 * stored sample multiplied by the coefficient at the same position, stamped with the time of the
 * new sample. Coefficients must sum to 1, so a constant input passes through unchanged once the
 * history is full. Reset empties the history.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModuleControl.PkgDataTypes.Filter
{
    class FIRFilter : IFilter
    {
        /// <summary>
        /// The newest sample is at index 0, and Memory[i] is weighted by Coefficients[i].
        /// </summary>
        private List<Sample> Memory { get; set; }

        private List<double> Coefficients { get; set; }

        public FIRFilter(List<double> FilterCoefficients)
        {
            double Sum = 0;
            foreach (double Coefficient in FilterCoefficients)
            {
                Sum += Coefficient;
            }
            // Sum of filter coefficients must be 1
            if (Math.Abs(Sum - 1) > 1e-9) { throw new Exception("The sum of the coefficients must be equal to 1."); }

            // The caller's list is kept by reference, so later changes to it alter the filter.
            this.Coefficients = FilterCoefficients;
            // Must follow the assignment above, because the history capacity is taken from
            // Coefficients.Count.
            Reset();
        }

        public Sample AddSample(Sample sample)
        {
            // if memory is full -> free up one space
            if (Memory.Count == Memory.Capacity) { Memory.Remove(Memory.Last()); }

            // insert new sample in front of the memory
            Memory.Insert(0, sample);

            // multiply-accumulate
            Sample FilteredSample = new Sample(sample.Time, 0);    // filtered sample is returned after Multiply-accumulate
            // Until the history is full, only the first Count coefficients are applied, so the
            // early output is scaled down: with coefficients {0.5, 0.5} and two samples of 4, the
            // first output is 2 and the second is 4.
            for (int i = 0; i < Memory.Count; i++)
            {
                FilteredSample.Value += Memory[i].Value * Coefficients[i];
            }

            return FilteredSample;
        }

        public void Reset()
        {
            // delete all samples in the memory and initialize with default capacity
            Memory = new List<Sample>(Coefficients.Count);
        }
    }
}
