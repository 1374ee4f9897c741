/*
 * Defines the robot-side protocol layer as a base class. Its virtual methods for connecting,
 * commanding joints, reading measurements, calibration and error handling do nothing, or return
 * empty strings, zeros, false or zero-filled arrays, until a subclass overrides them. Subclasses
 * share the public configuration fields such as nrOfJoints, gearRatio and gearZero, and wait is
 * the one concrete helper.
 */
using System;

using System.Diagnostics;


namespace Hardware
{
    public abstract class HardwareProtocol
    {
        public double svFactor = 0.025;
        public double svOffset = 8f;
        public bool flagReferenced = true;

        protected string RobotName;
        protected string RobotType;

        public int nrOfJoints;
        public double supplyVoltage;
        public float[] gearRatio;
        public int[] gearZero;

        public HardwareProtocol()
        {
        }

        public virtual void Init(string name, string type, string filename)
        {

        }

        /// <summary>
        /// A subclass can invoke this callback during encoder calibration, passing the direction
        /// flag and the encoder and open-loop positions.
        /// </summary>
        public delegate void CallbackEncCalib(bool flagForward, int posEncoder, int posOpenLoop);
        public CallbackEncCalib myEncCalibCallback;

        public virtual void Connect()
        {
        }

        public virtual void Disconnect()
        {

        }

        public virtual void SetForce(double[] force)
        {

        }

        public virtual String GetErrorShort() { return ""; }
        public virtual String GetError()
        {
            return "";
        }

        public virtual int GetErrorValue() { return 0; }


        public virtual void GetError(ref string ec, ref string ecs)
        {
        }       
        public virtual void GetError(ref string[] jointErrors)
        {
           
        }

        public virtual void ResetError()
        {

        }

        public virtual void EnableMotor(bool enable)
        {

        }


        public virtual void SetJoints(double[] axesFromRobotState)
        {

        }

        public virtual void SetVelocity(double[] jointVelocities)
        {

        }

        public virtual void SetTorque(double[] jointTorques)
        {

        }

        public virtual void SetPWM(double[] jointPWM)
        {
        
        }


        public virtual void SetToZeroPos(int joint)
        {

        }

        public virtual void StartReferencing(int joint)
        {

        }

        public virtual void AlignRotor(int joint)
        {

        }

        public virtual void CalibrateStator(int joint)
        {

        }

        public virtual void CalibrateEncoder(int joint)
        {

        }

        public virtual void StartStandAloneMotion(double pos1, double pos2, double speed, double acc, double delay)
        {

        }

        public virtual void StopStandAloneMotion()
        {

        }

        public virtual void RequestMemoryUpdate(int joint)
        {

        }

        public virtual void RestartMotorController(int joint)
        {

        }

        public virtual void SetCalibrationFlag(int joint)
        {

        }

        /// <summary>
        /// The base versions hand back new six-element arrays of zeros, so callers get a non-null
        /// array even without an override.
        /// </summary>
        public virtual void GetMomentum(out double[] momentumValues)
        {
            momentumValues = new double[6];
        }

        public virtual void GetVelocity(out double[] velocityValues)
        {
            velocityValues = new double[6];
        }

        public virtual void GetCurrent(out double[] currentValues)
        {
            currentValues = new double[6];
        }

        public virtual void GetSpecialValues(out int[] specialValue1, out int[] specialValue2)
        {
            specialValue1 = new int[6];
            specialValue2 = new int[6];
        }

        /// <summary>
        /// The ref arrays let the caller supply storage; the base leaves them unchanged.
        /// </summary>
        public virtual void GetJoints(ref double[] jointValues)
        {

        }

        public virtual void GetForces(ref double[] forces, ref double[] offsets)
        {

        }

        public virtual double GetFrequency()
        {
            return 0;
        }

        public virtual void GetTempPCB(ref double[] temp)
        {
        
        }

        public virtual void GetTempMotor(ref double[] temp)
        {

        }

        /// <summary>
        /// Reports false unless a subclass overrides it.
        /// </summary>
        public virtual bool GetConnectionStatus()
        {
            return false;
        }

        public virtual void SetIO(int joint, int which, bool state)
        {

        }

        /// <summary>
        /// Changes the ID of the joint controller to "id"
        /// </summary>
        /// <param name="joint"></param>
        /// <param name="id"></param>
        public virtual void ChangeCANID(int joint, byte id)
        {

        }

        public virtual void GetDigitalIO(int module, ref int DInBase)
        {

        }

        /// <summary>
        /// Busy-waits on a Stopwatch for ms milliseconds instead of sleeping, so the thread keeps a
        /// CPU core occupied for the whole wait. A value of 0 or less returns after a single check.
        /// </summary>
        public void wait(int ms)
        {

            TimeSpan ts;
            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();
            do
            {
                ts = sw.Elapsed;
            } while (ts.TotalMilliseconds < ms);
            sw.Stop();
        }


        /// <summary>
        /// Like the other virtual members, these CAN pass-throughs do nothing in the base, and
        /// GetLastCANMessage leaves its ref arguments unchanged.
        /// </summary>
        public virtual void SendCANMessage(int canId, byte[] data, int length)
        {

        }
        
        public virtual void SendCANMessageByIndex(int joint, byte[] dataMSG, int lengthMSG)
        {
        }

        public virtual void GetLastCANMessage(int id, ref byte[] data, ref int nrOfBytes, ref long time)
        {
            
        }

       
     
    }
}
