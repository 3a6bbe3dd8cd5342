/*
 * Builds a 28-byte UDP packet that asks a device, identified by part of the MAC address selected
 * in Form1, to take new network settings, and broadcasts it once. Send_IPReset reads the MAC
 * string, strips the colons, turns hex characters into nibbles and packs them into the leading
 * bytes. It then writes a DHCP mode byte and the IP address, gateway and subnet mask taken from
 * Form1's static fields. The packet goes to the configured broadcast address on port 1342. The
 * packet and MAC buffers are instance fields reused between calls.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Net;


namespace SetupAndCalibration
{
    class udp_broadcast_IPReset
    {
        int j;

        /// <summary>
        /// Packet layout: the leading bytes carry the MAC nibbles, byte 11 the DHCP mode, bytes
        /// 16-19 the IP address, 20-23 the gateway and 24-27 the subnet mask.
        /// </summary>
        private byte[] sendBytes = new byte[28];

        private byte[] cbytearray = new byte[64];
        private byte[] macArray = new byte[17];

        //array to convert ASCII Characters to Hex-Values 
        byte[,] asciiTable = new byte[16, 2]
        {
            {48, 0},
            {49, 1},
            {50, 2},
            {51, 3},
            {52, 4},
            {53, 5},
            {54, 6},
            {55, 7},
            {56, 8},
            {57, 9},
            {97, 10},
            {98, 11},
            {99, 12},
            {100, 13},
            {101, 14},
            {102, 15}
        };

        ASCIIEncoding ascii = new ASCIIEncoding();

        static String mac;

        UdpClient client;


        public void Send_IPReset()
        {
            mac = Form1.selectedMAC;
            // The string must be at least 17 bytes long, or the indexing below throws, nothing is
            // sent and the error goes to the caller.
            cbytearray = Encoding.Default.GetBytes(mac);

            UdpClient sender = new UdpClient();
            try
            {
                //sets new MAC-String to able for sithex digits. 
                for (int i = 5; i < 17; i++)
                {
                    if (cbytearray[i] != 0x3a)
                    {
                        // j counts the characters kept so far; it starts at zero and is reset
                        // after the copy so the next call starts over.
                        macArray[j++] = cbytearray[i];
                    }
                }

                j = 0;

                //convert MAC-String para byte-array 
                for (int k = 0; k < 5; k++)
                {
                    for (int l = 0; l < 2; l++)
                    {
                        for (int h = 0; h < 16; h++)
                        {
                            // Each character code is replaced in place by its nibble value;
                            // characters not found in the table are left as they are.
                            if (macArray[2 * k + l] == asciiTable[h, 0])
                            {
                                macArray[2 * k + l] = asciiTable[h, 1];
                            }
                        }
                    }
                    // Two nibbles form one byte, high nibble first: nibbles 1 and 2 give (1 << 4)
                    // | 2 = 0x12.
                    sendBytes[k] = (byte)((macArray[2 * k] << 4) | macArray[2 * k + 1]);
                }

                for (uint m = 4; m < 28; m++)
                {
                    sendBytes[m] = 0x0;
                }

                if (Form1.DHCPon)
                {
                    sendBytes[8] = 0x0;
                    sendBytes[9] =  0x0;
                    sendBytes[10] = 0x0;
                    sendBytes[11] = 0x1; //DHCP_NET_CONF_MODE = 0x1 (Enable DHCP)
                    
                }
                // If both flags are set, this later block wins and DHCP is disabled.
                if (Form1.DHCPoff)
                {
                    sendBytes[8] = 0x0;
                    sendBytes[9] = 0x0;
                    sendBytes[10] = 0x0;
                    sendBytes[11] = 0x0; //DHCP_NET_CONF_MODE = 0x0 (Disable DHCP)
                }
                if (!Form1.DHCPoff && !Form1.DHCPon)
                {
                    sendBytes[8] = 0x0;
                    sendBytes[9] = 0x0;
                    sendBytes[10] = 0x0;
                    sendBytes[11] = 0x64; //DHCP_NET_CONF_MODE = 0x64 (Read DHCP Information From EEPROM)
                }
               

                //Set new IP-Address to resetpacket
                sendBytes[16] = (byte)Form1.IPv4[0];
                sendBytes[17] = (byte)Form1.IPv4[1];
                sendBytes[18] = (byte)Form1.IPv4[2];
                sendBytes[19] = (byte)Form1.IPv4[3];

                //Set new Gateway to resetpacket
                sendBytes[20] = (byte)Form1.Gateway[0];
                sendBytes[21] = (byte)Form1.Gateway[1];
                sendBytes[22] = (byte)Form1.Gateway[2];
                sendBytes[23] = (byte)Form1.Gateway[3];

                //Set new Subnetmask to resetpacket
                sendBytes[24] = (byte)Form1.SubnetMask[0];
                sendBytes[25] = (byte)Form1.SubnetMask[1];
                sendBytes[26] = (byte)Form1.SubnetMask[2];
                sendBytes[27] = (byte)Form1.SubnetMask[3];


                // IPAddress.Parse throws FormatException if the setting is not a valid address,
                // and the catch below logs and rethrows it.
                IPEndPoint remoteHardwareIP = new IPEndPoint(IPAddress.Parse(Properties.Settings.Default.BroadcastAddress), 1342);

                sender.Send(sendBytes, sendBytes.Length, remoteHardwareIP);

            }
            catch (Exception e)
            {
                // The error is written to the console and rethrown so the caller still sees the
                // failure, while finally closes the socket in every case.
                Console.WriteLine(e.ToString());
                throw;
            }
            finally
            {
                sender.Close();
            }

        }
    }
}
