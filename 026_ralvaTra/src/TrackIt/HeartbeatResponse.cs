/*
 * Holds a raw heartbeat buffer by reference, without parsing or copying it.
 */
namespace TrackIt
{
   public class HeartbeatResponse
   {
       private byte[] _data;

       public HeartbeatResponse(byte[] buffer)
       {
           
           _data = buffer;
       }

       public byte[] Data { get { return _data; } }
   }
}
