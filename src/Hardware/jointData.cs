/*
 * State of one joint as HardwareProtocolCANV2 keeps it: the CAN base ID, the last decoded status
 * frame (error code, position, current, inputs), the set points sent, the gear scaling read from
 * the robot ini file, the temperatures and the Rebel encoder values.
 */
namespace AmpIO
{
    public struct jointData
    {
        public int messageID;
        public int errorCode;
        public int motorEnabled;
        public int divValue;
        public int value1;
        public int value2;
        public string status;
        public byte DIn;
        public byte Mode;
        public byte Motor_Ext_Error;
        public byte ADC_Ext_Error;
        public byte REBELENC_Ext_Error;
        public byte CONTROLLER_Ext_Error;
        public double Position;
        public double Velocity;
        public double Current;
        public double SetPointPosition;
        public double SetPointVelocity;
        public double GearScale;
        public double GearZero;
        public double GearReduction;
        public double tempPCB;
        public double tempMotor;
        public double RebelEncoderPos;
        public double GearPlayCurrent;
        public bool zeroContact;
        public bool flagCalibRequest;
        public bool RebelHeartbeat;
        public bool RebelEncoderMSGReceived;
        public bool GearPlayDirection;
        public byte[] Rebeldata;
    }

    /// <summary>
    /// Mode of the last set point sent to a joint.
    /// </summary>
    public enum ControlMode
    {
        MOVE_POSITION,
        MOVE_VELOCITY
    }
}
