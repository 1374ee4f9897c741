/*
 * Wraps a listener so that it only receives frames whose identifier equals the one given at
 * construction; all other frames are dropped.
 */
using Hardware;

namespace ModuleControl.PkgHardware
{

  public class CANCallbackIDChecked
  {
    private HardwareInterface.ReceiveCallbackHandler UserCallback = null;
    private int expectedCANID;

    public CANCallbackIDChecked ( int expID, HardwareInterface.ReceiveCallbackHandler callback )
    {
      expectedCANID = expID;
      UserCallback = callback;
    }

   /// <summary>
   /// Ignores its arguments and returns a new delegate bound to this object's identifier check.
   /// </summary>
   public HardwareInterface.ReceiveCallbackHandler GetCallback ( int canMsgId, int length, byte[] data, long time )
   {
      return new HardwareInterface.ReceiveCallbackHandler ( CallbackFunction );
   }

    private void CallbackFunction ( int canMsgId, int length, byte[] data, long time )
    {
      if ( expectedCANID == canMsgId )
      {    
        UserCallback ( canMsgId, length, data, time );
      }    
    }
  }
}
