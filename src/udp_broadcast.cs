/*
 * Finds devices on the local network by broadcasting a four-byte discovery packet over UDP and
 * collecting the replies. Send_Recieve opens the socket, sends PING to the configured broadcast
 * address and port, then passes the same client to ReceiveAll. ReceiveAll parses each reply into a
 * sensor_info, adds it to sensor_list and appends a text summary to message. The socket is closed
 * afterwards, so the receive methods only work while Send_Recieve holds client open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Windows;
using System.Windows.Forms;

namespace SetupAndCalibration
{
    class udp_broadcast
    {
        private StandardMessages stdMessage = new StandardMessages();

        //send every sensor command data address to port 65535 broadcast
        public byte[] PING = new byte[] { TAG_CMD, 0x04, CMD_DISCOVER_TARGET, 0xFB }; //0x02 is PING command

        //port number
        public int port = 23;
                              //variable to write into the textbox.
        public string message = "";

        //For current configuration tree.
        public List<TreeNode> nodelist = new List<TreeNode>();
       //store information of Sensor(MK-2,MK-3,MK-4).
       public List<sensor_info> sensor_list = new List<sensor_info>();

        string nl = Environment.NewLine;

        //send all sensor
        public const byte TAG_CMD = 0xFF;
        public const byte TAG_STATUS = 0xFE;

        /// <summary>
        /// Sits at index 2 of PING, between TAG_CMD and the length byte 0x04.
        /// </summary>
        public const byte CMD_DISCOVER_TARGET = 0x02;
        /// <summary>
        /// Created and closed within each Send_Recieve call, so it is shared only for the length of
        /// that call.
        /// </summary>
        UdpClient client;

        //byte array to string
        string GetString(byte[] bytes)
        {
            // Treats each pair of bytes as one UTF-16 char in platform byte order, so 4 bytes give
            // 2 chars.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
           return new string(chars); 
        }

        //byte array convert to 16진수 
        public static string ByteArrayToHex(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);

            bool IsFirst = true;

            foreach(byte b in ba)
            {
                // A colon goes before every byte except the first, so {0x00,0x1A,0xFF} becomes
                // "00:1a:ff".
                if (IsFirst)
                {
                    hex.AppendFormat("{0:x2}", b);
                    IsFirst = false;
                }
                else
                {
                    hex.AppendFormat(":{0:x2}", b);
                }
            }
                
            return hex.ToString();
        }

        //byte array to IP hex.
        public static string ByteArrayToIP(byte[] ba)
        {
            // Produces uppercase hex pairs, not decimal octets: {192,168,0,10} gives
            // "C0.A8.00.0A".
            return BitConverter.ToString(ba).Replace("-", ".");
        }

        //Send and Recieve
        public void Send_Recieve()
        {
            client = new UdpClient();
            // Both timeouts are in milliseconds, so a wait for a reply gives up after one second.
            client.Client.SendTimeout = 1000;
            client.Client.ReceiveTimeout = 1000;

            IPEndPoint sendPoint = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.BroadcastAddress), port);

            try
            {
                client.Send(PING, PING.Length, sendPoint);

                ReceiveAll();
            }
            finally
            {
                // Runs even when an exception leaves ReceiveAll, so the socket is released on
                // every path past the send.
                client.Close();
            }
        }

        //Recieve one sensor information
        private void ReceiveOne()
        {
            client.Client.ReceiveTimeout = 1000;

            IPEndPoint receivePoint = new IPEndPoint(IPAddress.Any, 0);

            try
            {
                sensor_list.Clear();
                // Blocks for up to ReceiveTimeout, and a timeout throws a SocketException that the
                // empty catch swallows, leaving sensor_list empty.
                byte[] recieveBuffer = client.Receive(ref receivePoint);
                sensor_info info = new sensor_info();
                info.ip = receivePoint.Address.ToString();
                // The reply layout is read by fixed offsets: type at byte 4, id at byte 5,
                // client_ip at bytes 5–8, MAC at 9–14, firmware at 15–18 and title at 19–82. A
                // reply shorter than 83 bytes makes a read throw, and the entry is dropped.
                info.type = Encoding.ASCII.GetString(recieveBuffer, 4, 1);
                info.id = Encoding.ASCII.GetString(recieveBuffer, 5, 1);
                info.client_ip = ByteArrayToIP(recieveBuffer.SubArray(5, 4));
                info.mac = ByteArrayToHex(recieveBuffer.SubArray(9, 6));
                info.fw_version = Encoding.ASCII.GetString(recieveBuffer, 15, 4);
                info.app_title = Encoding.ASCII.GetString(recieveBuffer, 19, 64);

                sensor_list.Add(info);
                message += "IP :" + info.ip + nl+
                    "MAC : " + info.mac + nl +
                    "Application Title : " + nl + info.app_title;
            }
            catch (Exception)
            { 
                 
            }
        }

        //Recieve all sensor information
        public void ReceiveAll()
        {
            client.Client.ReceiveTimeout = 1000;

            IPEndPoint receivePoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                // sensor_list restarts empty on each call, but message keeps growing across calls.
                sensor_list.Clear();
                // The loop ends only through an exception, normally when no reply arrives within
                // one second. Replies already added stay in sensor_list, while a malformed reply
                // also stops the loop early.
                while (true)
                {
                    byte[] recieveBuffer = client.Receive(ref receivePoint);
                    sensor_info info = new sensor_info();
                    info.ip = receivePoint.Address.ToString();
                    info.type = Encoding.ASCII.GetString(recieveBuffer, 4, 1);
                    info.id = Encoding.ASCII.GetString(recieveBuffer, 5, 1);
                    info.client_ip = ByteArrayToIP(recieveBuffer.SubArray(5, 4));
                    info.mac = ByteArrayToHex(recieveBuffer.SubArray(9, 6));
                    info.fw_version = Encoding.ASCII.GetString(recieveBuffer, 15, 4);
                    info.app_title = Encoding.ASCII.GetString(recieveBuffer, 19, 64);

                    sensor_list.Add(info);
                    message += "IP :" + info.ip + nl +
                        "MAC : " + info.mac + nl +
                        "Application Title : " + nl + info.app_title;
                }
            }
            catch (Exception)
            {
                 
            }
        }

        
    }
}
