namespace SetupAndCalibration
{
    //information of one Sensor(MK-2,MK-3,MK-4) as its discovery reply gives it.
    class sensor_info
    {
        public string ip;
        public string type;
        public string id;
        public string client_ip;
        public string mac;
        public string fw_version;
        public string app_title;
    }
}
