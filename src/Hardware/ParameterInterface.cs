using Hardware;
using System.Windows.Forms;
using Hardware.AmpParameter;
using log4net; 

namespace Hardware
{
    abstract class ParameterInterface
    {
        #region factory function (since c# does not do static inheritance)
        /// <summary>
        /// Factory Pattern: Creates the parameter interface for the given protocol
        /// </summary>
        /// <param name="protocol">communication protocol of the hardware</param>
        /// <param name="version">parameter version</param>
        /// <returns></returns>
        public static IParameterInterface GetParameterInterface(HardwareProtocol protocol, int version)
        {
            return new ParameterVer2ObjectLibrary(protocol);
        }
        #endregion
    }
}
