/*
 * Abstract base for CAN hardware back ends. Subclasses override the virtual connection and send
 * methods, which do nothing by default. They feed received frames into the shared msgBuffer,
 * indexed by CAN id, and into ReceiveCallback. Callers read the newest frame per id with
 * GetLastMessage and learn of connection changes through ConnectionStatusChanged, which the
 * IsConnected setter raises.
 */
using System;
using Hardware;

namespace Hardware
{
    public abstract class HardwareInterface
    {
        public struct CanMessage
        {
            public int id;
            public int length;
            public byte[] data;
            public long time;
            public byte test;
        };

        // Call Back functions etc.
        private bool mConnected = false;
        public bool IsConnected
        {
            get { return mConnected; }
            // Raises ConnectionStatusChanged only when the value really changes, so setting the
            // same value twice fires nothing. The event runs on whichever thread sets the
            // property.
            protected set
            {
                if (mConnected != value)
                {
                    mConnected = value;

                    if (ConnectionStatusChanged != null)
                        ConnectionStatusChanged();
                }
            }
        }

        //Call Back functions etc.
        public delegate void ConnectionStatusCallback();
        public event ConnectionStatusCallback ConnectionStatusChanged;


        public delegate void ReceiveCallbackHandler(int id, int length, byte[] data, long time);
        public ReceiveCallbackHandler ReceiveCallback;



        protected void CallReceiveCallback(int id, int length, byte[] data, long time)
        {
            if (ReceiveCallback != null)
                ReceiveCallback(id, length, data, time);
        }
   

        // Array of messages received by CAN interface
        public CanMessage[] msgBuffer = new CanMessage[2048];

        public HardwareInterface()
        {

        }

        public virtual void Init(string fn)
        {

        }

        public virtual string GetState()
        {
            return "n/a";
        }

        public virtual void Reset()
        {

        }

        public virtual void SetBaudRate(string br)
        {

        }

        public virtual void Connect()
        {

        }

        public virtual void Disconnect()
        {

        }

        public virtual void Flush()
        {

        }

        public virtual void WriteCAN(int id, byte[] data,  int nrOfBytes, bool waitForAnswer)
        {

        }

        /// <summary>
        /// Copies the newest frame stored for id and zero-fills the rest up to 8 bytes, so data
        /// needs at least 8 elements and id must lie within the 2048 slots. Example: a stored
        /// 3-byte frame gives nrOfBytes 3, data[0..2] copied and data[3..7] set to 0.
        /// </summary>
        public void GetLastMessage(int id, ref byte[] data, ref int nrOfBytes, ref long time){
            time = msgBuffer[id].time;
            nrOfBytes = msgBuffer[id].length;
            for (int i = 0; i < nrOfBytes; i++)
                data[i] = msgBuffer[id].data[i];

            for (int i = nrOfBytes; i < 8; i++)
                data[i] = 0;
        }

    }
}
