/*
 * Declares the error callback type that takes an error code string, a log4net logger for the
 * SingleModule class, and a parameterless delegate type for invoked work.
 */
using Hardware;
using Hardware.AmpParameter;
using log4net;
using LiveCharts;
using LiveCharts.Wpf;
using Multimedia;
using SharpDX.XInput;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;

namespace ModuleControl
{
    public partial class SingleModule : System.Windows.Forms.Form
    {
        public delegate void ModuleErrorHandler(string errorCode);        
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private delegate void Invoker();

    }
}
