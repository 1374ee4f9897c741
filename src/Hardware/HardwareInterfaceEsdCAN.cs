/*
 * Owns one esd NTCAN port. Connect stops any earlier reader thread, opens net 0, admits data
 * frames for identifiers 0 to 2047, sets the bit rate and starts a background reader. The reader
 * drains the port every millisecond. It copies each data frame into the shared msgBuffer slot for
 * its identifier and hands the frame to ReceiveCallback. Disconnect stops the reader before it
 * closes and disposes the port.
 */
using Esd.IO.Ntcan;
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Hardware
{
  internal class HardwareInterfaceEsdCAN : HardwareInterface
  {
    private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    
    private CanPort m_CanPort = null;
    private Thread m_ReadLoopThread = null;
    private bool m_bRunning;

    private CanBitRateTable m_Baudrate = CanBitRateTable.Bd500kBaud;  // baudnumber 2 => 500kBaud

    
    /// <summary>
    /// Prefills all 2048 slots, one for each 11-bit identifier, with an 8-byte payload array, so
    /// the reader can copy into them without allocating or checking for null.
    /// </summary>
    public HardwareInterfaceEsdCAN ()
    {
      IsConnected = false;

      for ( int i = 0; i < msgBuffer.Length; i++ )
      {
        msgBuffer[i] = new CanMessage();
        msgBuffer[i].data = new byte[8];
      }
    }

    public override void SetBaudRate ( string br )
    {
      // Matching ignores case, so "500KBaud" and "500kbaud" both select 500 kbit/s; any other
      // string is logged and the previous rate stays in force.
      string baudrate = br.ToLower ();

      if (baudrate == "1mbaud")
        m_Baudrate = CanBitRateTable.Bd1MBaud;
      else if (baudrate == "500kbaud")
        m_Baudrate = CanBitRateTable.Bd500kBaud;
      else if (baudrate == "250kbaud")
        m_Baudrate = CanBitRateTable.Bd250kBaud;
      else if (baudrate == "125kbaud")
        m_Baudrate = CanBitRateTable.Bd125kBaud;
      else if (baudrate == "100kbaud")  
        m_Baudrate = CanBitRateTable.Bd100kBaud;
      else
        log.ErrorFormat ( "Baud error: {0}", br );

      if (m_CanPort != null)
        m_CanPort.BitRate = new CanBitRate( m_Baudrate );
    }


    public override string GetState ()
    {
      return "ok";      
    }


    public override void Reset ()
    {
      log.ErrorFormat ( "Esd CAN reset not implemented." );
    }


    public override void Connect ()
    {
      // Cancel existing thread
      if ( m_ReadLoopThread != null )
      {
        // The flag must be cleared before Join, or the reader loop would never leave and Join
        // would block forever.
        m_bRunning = false;
        m_ReadLoopThread.Join ();
        m_ReadLoopThread = null;
      }

      // A port left open by an earlier Connect is closed and disposed first.
      if ( m_CanPort != null )
        Disconnect ();

      CanPortMode portmode = default ( CanPortMode );
      m_CanPort = new CanPort ( 0, portmode );
      try
      {
        m_CanPort.Open ();
      } 
      catch ( IOException )
      {
        // Disconnect disposes the unopened port and clears IsConnected, so WriteCAN and Flush then
        // do nothing.
        log.ErrorFormat ( "!! CAN port with net number {0} not available !!", m_CanPort.NetNo );
        Disconnect ();
        return;
      }
      
      // Admits data frames for every standard identifier, 0 through 2047, which is the same range
      // as msgBuffer.
      for ( int i = 0; i < 2048; i++ )
        m_CanPort.AddToMessageFilter ( CanMessageType.DataMessage, i );

      m_CanPort.BitRate = new CanBitRate ( m_Baudrate );

     
      IsConnected = true;

      // Start new thread
      
      m_bRunning = true;

      m_ReadLoopThread = new Thread ( new ParameterizedThreadStart ( ReadLoopEntryPoint ) ) { IsBackground = true };

      m_ReadLoopThread.Start ( this );

      log.Info ( "CAN connected" );
    }

    
    public override void Disconnect ()
    {
      m_bRunning = false;
      // Join is skipped when Disconnect runs on the reader thread itself, because a thread cannot
      // wait for its own end.
      if ( m_ReadLoopThread != null && Thread.CurrentThread != m_ReadLoopThread )
      {
        m_ReadLoopThread.Join ();
        m_ReadLoopThread = null;
      }

      if ( m_CanPort != null )
      {
        if ( m_CanPort.IsOpen )
          m_CanPort.Close ();

        m_CanPort.Dispose ();
        m_CanPort = null;
        IsConnected = false;

        log.Info ( "CAN disconnected" );
      }
    }


    public override void Flush ()
    {                            
      if ( !IsConnected )
        return;
         
      if ( m_CanPort != null && m_CanPort.IsOpen )
        m_CanPort.PurgeReceiveBuffer ();
    }
    

    public override void WriteCAN ( int id, byte[] data, int nrOfBytes, bool waitForAnswer ) 
    {       
      if ( !IsConnected )
        return;

      Esd.IO.Ntcan.CanMessage msg = new Esd.IO.Ntcan.CanMessage ();
      msg.Identifier = id; 
      // The cast to byte means nrOfBytes must be 0 to 8 and no larger than data.Length.
      msg.DataLength = ( byte ) nrOfBytes;
      
      for ( int i = 0; i < nrOfBytes; i++ )
        msg[i] = data[i];          

      m_CanPort.TransmitTimeout = 1000; // millisecond
      m_CanPort.Write ( ref msg );
    }


    #region readLoop

    private void ReadLoop ()
    {
      // One array is reused for every frame and passed to the listener, so its contents change
      // with the next frame, and bytes past DataLength keep older values.
      byte[] data = new byte[8];
      // This is checked only once, when the thread starts, so a ReceiveCallback assigned after
      // Connect is not called until the next Connect.
      bool userCallback = false;

      if ( ReceiveCallback != null )
        userCallback = true;

      while ( m_bRunning == true)
      {                     
        if ( IsConnected )
        {
          
          try
          {
            CanMessageTs msg = new CanMessageTs ();

            while ( m_CanPort.MessagesToRead > 0 )
            {                                   
              if ( m_CanPort.Read ( ref msg ) >= 0 )
              {                              
		            if ( msg.Type == CanMessageType.DataMessage )
		            {
                  int id = msg.Identifier;
                  msgBuffer[id].length = msg.DataLength;
                  for ( int i = 0; i < msg.DataLength; i++ )
                  {
                    data[ i ] = msg[ i ];
                    msgBuffer[id].data[ i ] = msg[ i ];
                  }
                  msgBuffer[id].time = DateTime.Now.Ticks;
                }
                else
                {
                  // A non-data frame ends this drain pass through the catch below, and the frames
                  // left in the port are read on the next pass after the 1 ms sleep.
                  throw new CanPortException ( "Status message recived (" + msg.ToString () + ")" );
                }

                if ( userCallback )
                  ReceiveCallback ( msg.Identifier, msg.DataLength, data, msg.Timestamp );              
              }
            }
          }
          catch ( Exception e )
          {
            log.Error ( "CAN read error: " + e.Message );
          }

          Thread.Sleep ( 1 );
        } 
        else 
        {
          Thread.Sleep ( 1 );
        } // active == true
         
      } // while state == true 
    }

    #endregion readLoop

    private static void ReadLoopEntryPoint ( object Context )
    {
      ((HardwareInterfaceEsdCAN) Context).ReadLoop ();
    }
  }
}
