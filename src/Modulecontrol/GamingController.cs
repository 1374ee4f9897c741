/*
 * Polls an XInput gamepad in the background. connect takes the first connected controller among
 * user slots One to Four and starts a thread that copies its state into actState every 10 ms,
 * where GetGamepadData reads it. The thread and setVibration both go through isConnected, which
 * drops the controller reference once the device is gone; the thread then clears ThreadEnabled and
 * ends. disconnect clears the flag and the reference, so the thread stops on its next pass.
 */
using log4net;
using SharpDX.XInput;
using System.Globalization;
using System.Threading;

namespace ModuleControl
{
    internal class GamingController
    {
        public bool connect()
        {
            // Slots are tried in order and the loop stops at the first connected one, so with pads
            // in slots Two and Three, Two is used.
            foreach (Controller controller_i in controllers)
            {

                if (controller_i.IsConnected)
                {
                    controller = controller_i;
                    startControllerReading();
                    break;
                }
            }

            if (controller != null)
            {
                return true;
            }
            else
                return false;
        }

        public bool isConnected()
        {
            if (controller == null)
            {
                return false;
            }
            else
                if (controller.IsConnected)
            {
                // Each successful check sets the flag again, so startControllerReading starts no
                // second thread while a live controller is held.
                ThreadEnabled = true;
                return true;
            }

            controller = null;
            return false;
        }

        public void disconnect()
        {
            ThreadEnabled = false;
            controller = null;

        }

        private void startControllerReading()
        {
            if (!ThreadEnabled)
            {
                ThreadEnabled = true;
                CultureInfo myCIintl = new System.Globalization.CultureInfo("de-DE");
                Thread thread = new Thread(this.ReadControllerThread) { Priority = ThreadPriority.Normal, Name = "ReadControllerThread", CurrentCulture = myCIintl };
                thread.Start();

            }
        }

        private void ReadControllerThread()
        {
            while (true)
            {
                if (isConnected())
                {
                    // If the reference was cleared between the check and the read, the previous
                    // state is kept.
                    actState = controller?.GetState() ?? actState;
                }
                else
                {
                    ThreadEnabled = false;
                    return;
                }

                Thread.Sleep(10);
            }

        }
        public Gamepad GetGamepadData()
        {
            return actState.Gamepad;
        }

        public void setVibration(Vibration v)
        {
            if (isConnected())
            {
                controller?.SetVibration(v);
            }
        }

        private Controller controller = null;
        private Controller[] controllers = new[] { new Controller(UserIndex.One), new Controller(UserIndex.Two), new Controller(UserIndex.Three), new Controller(UserIndex.Four) };

        private State actState;
        private bool ThreadEnabled = false;
    }
}
