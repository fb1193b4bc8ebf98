/*
 * Plain record of one device's fields shown by the device form, defaulting to empty strings and
 * zeros.
 */
namespace RemoteTool
{
    public class DeviceInfo
    {
        public string imeiormac = "";
        public string devicenum = "";
        public string devicename = "";
        public int onlineflag = 0;
        public int transtate = 0;
        public int rssi = 0;
    }
}
