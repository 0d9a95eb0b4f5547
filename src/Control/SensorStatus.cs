/*
 * Carries battery and RSSI readings as two public float fields that the constructor fills.
 */
namespace Control
{
    public class SensorStatus
    {
        public float batteryStatus;
        public float rssiStatus;
        public SensorStatus(float batteryStatus, float rssiStatus)
        {
            this.batteryStatus = batteryStatus;
            this.rssiStatus = rssiStatus;
        }
    }
}
