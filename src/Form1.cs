using System;
using System.Drawing;
using System.Windows.Forms;

namespace SetupAndCalibration
{
    public class Form1 : Form
    {
        //new network settings for the chosen sensor, read by udp_broadcast_IPReset.
        public static string selectedMAC = "";
        public static bool DHCPon;
        public static bool DHCPoff;
        public static int[] IPv4 = new int[4];
        public static int[] Gateway = new int[4];
        public static int[] SubnetMask = new int[4];

        internal Button searchButton = new Button();
        internal TreeView sensorTree = new TreeView();
        internal TextBox messageBox = new TextBox();
        internal RadioButton dhcpOnButton = new RadioButton();
        internal RadioButton dhcpOffButton = new RadioButton();
        internal RadioButton eepromButton = new RadioButton();
        internal TextBox ipBox = new TextBox();
        internal TextBox gatewayBox = new TextBox();
        internal TextBox subnetMaskBox = new TextBox();
        internal Button resetButton = new Button();

        public Form1()
        {
            Text = "Setup and Calibration";
            ClientSize = new Size(640, 420);

            searchButton.Text = "Search";
            searchButton.SetBounds(10, 10, 100, 25);
            searchButton.Click += searchButton_Click;
            sensorTree.SetBounds(10, 45, 300, 365);
            sensorTree.AfterSelect += sensorTree_AfterSelect;
            messageBox.Multiline = true;
            messageBox.ReadOnly = true;
            messageBox.ScrollBars = ScrollBars.Vertical;
            messageBox.SetBounds(320, 45, 310, 190);

            dhcpOnButton.Text = "DHCP on";
            dhcpOnButton.SetBounds(320, 245, 90, 25);
            dhcpOffButton.Text = "DHCP off";
            dhcpOffButton.SetBounds(410, 245, 90, 25);
            eepromButton.Text = "From EEPROM";
            eepromButton.SetBounds(500, 245, 130, 25);
            eepromButton.Checked = true;

            Controls.AddRange(new Control[] { searchButton, sensorTree, messageBox, dhcpOnButton, dhcpOffButton, eepromButton });
            AddAddressBox("IP address", ipBox, 280);
            AddAddressBox("Gateway", gatewayBox, 310);
            AddAddressBox("Subnet mask", subnetMaskBox, 340);

            resetButton.Text = "Reset IP";
            resetButton.SetBounds(430, 375, 100, 25);
            resetButton.Click += resetButton_Click;
            Controls.Add(resetButton);
        }

        void AddAddressBox(string name, TextBox box, int top)
        {
            Label label = new Label();
            label.Text = name;
            label.SetBounds(320, top + 3, 100, 20);
            box.Text = "0.0.0.0";
            box.SetBounds(430, top, 200, 25);
            Controls.Add(label);
            Controls.Add(box);
        }

        //search the sensors and show them as the current configuration tree.
        private void searchButton_Click(object sender, EventArgs e)
        {
            udp_broadcast broadcast = new udp_broadcast();
            try
            {
                broadcast.Send_Recieve();
            }
            catch (Exception error)
            {
                //no network, for one: the PING was not sent.
                messageBox.Text = "Search failed: " + error.Message;
                return;
            }
            messageBox.Text = broadcast.message;

            foreach (sensor_info info in broadcast.sensor_list)
            {
                broadcast.nodelist.Add(new TreeNode(info.mac, new TreeNode[]
                {
                    new TreeNode("IP : " + info.ip),
                    new TreeNode("Type : " + info.type),
                    new TreeNode("Address : " + info.client_ip),
                    new TreeNode("Firmware : " + info.fw_version),
                    new TreeNode("Application Title : " + info.app_title)
                }));
            }
            sensorTree.Nodes.Clear();
            sensorTree.Nodes.AddRange(broadcast.nodelist.ToArray());
            sensorTree.ExpandAll();
        }

        //any node of a sensor chooses that sensor; its top node holds the MAC.
        private void sensorTree_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode node = e.Node;
            while (node.Parent != null)
            {
                node = node.Parent;
            }
            selectedMAC = node.Text;
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            DHCPon = dhcpOnButton.Checked;
            DHCPoff = dhcpOffButton.Checked;
            try
            {
                IPv4 = ToNumbers(ipBox.Text);
                Gateway = ToNumbers(gatewayBox.Text);
                SubnetMask = ToNumbers(subnetMaskBox.Text);
                new udp_broadcast_IPReset().Send_IPReset();
            }
            catch (Exception error)
            {
                //a mistyped address or no sensor chosen: nothing is sent, and the user is told.
                messageBox.AppendText(Environment.NewLine + "Reset not sent: " + error.Message);
            }
        }

        //"192.168.0.10" gives {192, 168, 0, 10}.
        static int[] ToNumbers(string address)
        {
            return Array.ConvertAll(address.Split('.'), int.Parse);
        }
    }
}
