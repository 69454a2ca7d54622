/*
 * Wraps one SemMessage as event arguments, exposing its Data unchanged as the belt sensor value
 * and keeping the message in MessageInfo.
 */
namespace GalraRix
{
    public sealed class BeltSensorEventArgs : SemMessageEventArgs
    {
        public BeltSensorEventArgs(SemMessage msg)
        {
            BeltSensor = msg.Data;
            MessageInfo = new SemMessage[] { msg };
        }

        public ushort BeltSensor { get; set; }

        public override string ToString()
        {
            return "Belt is Detected: " + BeltSensor;
        }
    }
}
