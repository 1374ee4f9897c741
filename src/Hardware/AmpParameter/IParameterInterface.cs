/*
 * Reads and writes the firmware parameter sets of the modules, from and to the joints over CAN or
 * a parameter file. ParameterInterface.GetParameterInterface hands out the implementation.
 */
using System.Collections.Generic;

namespace Hardware.AmpParameter
{
    interface IParameterInterface
    {
        bool ReadFromJoint(int canId, ref AmpParameterSet requestedParameters);
        bool WriteToJoints(Dictionary<int, AmpParameterSet> par, bool changedOnly = false);
        int WriteToFile(ref string filename, Dictionary<int, AmpParameterSet> par, bool failed);
        int ReadFromFile(string filename, out Dictionary<int, AmpParameterSet> par);
    }
}
