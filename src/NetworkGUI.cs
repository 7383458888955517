/*
 * Discovers devices over UDP and opens an FTPGUI window for the one picked. A Discover click sends
 * one request built by DiscoveryRequest and then reads replies for two seconds. Each reply is
 * received into the shared settings.RXBuffer, and AddDevice parses it at once, so parsing must
 * follow each Receive before the next one overwrites the buffer. Replies that pass the checks
 * become rows of the device list. The DIGI Bootloader button hands the selected row's IP column to
 * a new FTPGUI. Both handlers show any exception's message in the status label instead of letting
 * it escape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Main window: discovers the devices on the network and opens the DIGI bootloader for one of them.
/// </summary>
namespace ZendeZo
{
    public class NetworkGUI : Form
    {
        #region VARIABLES
        /// <summary>
        /// Supplies the request field values, the reply offsets and the one receive buffer that
        /// Receive fills and AddDevice reads.
        /// </summary>
        private ValidateSettings settings = new ValidateSettings();
        private Button dscvrBTN;
        private Button btldrBTN;
        private Label stsLBL;
        private ListView dvcLV;
        private ColumnHeader nameCH;
        private ColumnHeader ipCH;
        private ColumnHeader macCH;
        private ColumnHeader snCH;
        private ColumnHeader dhcpCH;
        #endregion

        #region CONSTRUCTOR
        public NetworkGUI()
        {
            InitializeComponent();
        }
        #endregion

        #region BUTTON EVENTS

        private void dscvrBTN_Click(object sender, EventArgs e)
        {
            try
            {
                // Clearing first makes a repeated discovery replace the list rather than add to
                // it.
                dvcLV.Items.Clear();
                stsLBL.Text = "Discovering devices...";
                // Lets the status text repaint before the blocking receive loop starts.
                Application.DoEvents();
                // The setting UDP_IPAddress, when set, replaces the multicast group.
                string address = Environment.GetEnvironmentVariable("UDP_IPAddress") ?? ValidateSettings.UDP_IPAddress;
                using (UdpClient udp = new UdpClient())
                {
                    byte[] request = DiscoveryRequest();
                    // A non-numeric port setting throws here, and the outer catch shows the
                    // message in the label.
                    udp.Send(request, request.Length, address, int.Parse(ValidateSettings.UDP_Port));
                    DateTime end = DateTime.Now.AddSeconds(2);
                    try
                    {
                        while (DateTime.Now < end)
                        {
                            // The timeout is the time left in the window, so the loop ends near
                            // end. Math.Max keeps it at least 1 ms, because a socket timeout of 0
                            // means wait forever. For example, 350.7 ms left gives 350, and 0.4 ms
                            // left casts to 0 and becomes 1.
                            udp.Client.ReceiveTimeout = Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds);
                            // On timeout this throws SocketException, which the catch below turns
                            // into the normal end of the loop.
                            udp.Client.Receive(settings.RXBuffer);
                            AddDevice();
                        }
                    }
                    catch (SocketException)
                    {
                        // No more replies in time, or the port was refused: the wait is over.
                    }
                }
                // The count comes after the loop, so it includes every reply that AddDevice
                // accepted.
                stsLBL.Text = dvcLV.Items.Count > 0 ? dvcLV.Items.Count + " device(s) found." : "No device found.";
            }
            catch (Exception ex)
            {
                stsLBL.Text = ex.Message;
            }
        }

        private void btldrBTN_Click(object sender, EventArgs e)
        {
            try
            {
                if (dvcLV.SelectedItems.Count == 0)
                {
                    stsLBL.Text = "Please select a device.";
                    return;
                }
                // The IP text is found through ipCH.Index, the second column. MultiSelect is off,
                // so SelectedItems[0] is the only selection.
                new FTPGUI(dvcLV.SelectedItems[0].SubItems[ipCH.Index].Text).Show();
            }
            catch (Exception ex)
            {
                stsLBL.Text = ex.Message;
            }
        }
        #endregion

        #region DISCOVERY

        /// <summary>
        /// Builds the request as the ASCII magic key followed by fixed-width big-endian fields in a
        /// fixed order. The 6-byte address is all 0xFF. It ends with a 4+2+2+8 byte group of GData
        /// values, whose last eight bytes are added as they are.
        /// </summary>
        private byte[] DiscoveryRequest()
        {
            List<byte> request = new List<byte>(Encoding.ASCII.GetBytes(ValidateSettings.MAGIC_KEY));
            Put(request, settings.TX_CMD_DiscoverDevices, 2);
            Put(request, settings.DL_DiscoverDevices, 2);
            // Every device answers the broadcast MAC address.
            request.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            Put(request, settings.DIGI_DiscoverDevices, 2);
            Put(request, settings.VER_DiscoverDevices, 2);
            Put(request, settings.GUID_DiscoverDevices, 1);
            Put(request, settings.GUIDL_DiscoverDevices, 1);
            Put(request, settings.GData1, 4);
            Put(request, settings.GData2, 2);
            Put(request, settings.GData3, 2);
            request.AddRange(new byte[] { settings.GData4, settings.GData5, settings.GData6, settings.GData7,
                settings.GData8, settings.GData9, settings.GData10, settings.GData11 });
            return request.ToArray();
        }

        // Appends the value big-endian in the given number of bytes.
        private static void Put(List<byte> bytes, uint value, int size)
        {
            // Walks from the highest byte down. For example, 0x1234 with size 2 adds 0x12 and then
            // 0x34, while 0x10203 with size 2 adds 0x02 and 0x03, dropping the high byte.
            for (int i = size - 1; i >= 0; i--)
            {
                bytes.Add((byte)(value >> (8 * i)));
            }
        }

        // Reads a big-endian ushort from the reply.
        private int Read(int index)
        {
            // For example, bytes 0x01 and 0x02 at index and index+1 give 258.
            return (settings.RXBuffer[index] << 8) | settings.RXBuffer[index + 1];
        }

        // Lists the reply in RXBuffer when it answers a discovery; its version picks the offsets.
        private void AddDevice()
        {
            byte[] rx = settings.RXBuffer;
            // Skips any reply whose first four bytes are not the magic key, or whose command word
            // at bytes 4–5 differs from the reply command. An echoed request fails the command
            // check.
            if (Encoding.ASCII.GetString(rx, 0, 4) != ValidateSettings.MAGIC_KEY || Read(4) != settings.RX_CMD_DiscoverDevices)
                return;

            // The word at bytes 10–11 picks the offset set. Any value but NEW_VERSION uses the
            // OLD_ offsets and leaves the serial empty.
            bool isNew = Read(10) == settings.NEW_VERSION;
            int nameLen = rx[isNew ? settings.NAME_Len_Index : settings.OLD_NAME_Len_Index];
            string name = Encoding.ASCII.GetString(rx, isNew ? settings.NAME_Index : settings.OLD_NAME_Index, nameLen);
            string serial = isNew ? Encoding.ASCII.GetString(rx, settings.SN_Index, rx[settings.SN_Index_Len]) : "";
            byte[] mac = new byte[6];
            Array.Copy(rx, isNew ? settings.MAC_Index : settings.OLD_MAC_Index, mac, 0, 6);
            byte[] ip = new byte[4];
            Array.Copy(rx, isNew ? settings.IP_Index : settings.OLD_IP_Index, ip, 0, 4);
            // The DHCP byte sits at its base offset plus the name length, so a longer name moves
            // it further along.
            int dhcp = rx[(isNew ? settings.DHCP_Index : settings.OLD_DHCP_Index) + nameLen];

            // The sub-items follow the column order: name, dotted IP, MAC as hex, serial, and DHCP
            // as Enabled or Disabled.
            dvcLV.Items.Add(new ListViewItem(new string[] { name, new IPAddress(ip).ToString(),
                ValidateSettings.ByteArrayToHexString(mac), serial,
                dhcp == settings.ADDP_DHCP_MODE_ENABLED ? "Enabled" : "Disabled" }));
        }
        #endregion

        #region DESIGNER

        /// <summary>
        /// Lays out the controls. The list shows details with one whole-row selection, and
        /// HideSelection off keeps the selected row highlighted when the list loses focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.dscvrBTN = new Button();
            this.btldrBTN = new Button();
            this.stsLBL = new Label();
            this.dvcLV = new ListView();
            this.nameCH = new ColumnHeader();
            this.ipCH = new ColumnHeader();
            this.macCH = new ColumnHeader();
            this.snCH = new ColumnHeader();
            this.dhcpCH = new ColumnHeader();
            this.SuspendLayout();
            // 
            // dscvrBTN
            // 
            this.dscvrBTN.BackColor = SystemColors.ButtonHighlight;
            this.dscvrBTN.Location = new Point(13, 12);
            this.dscvrBTN.Name = "dscvrBTN";
            this.dscvrBTN.Size = new Size(75, 23);
            this.dscvrBTN.TabIndex = 0;
            this.dscvrBTN.Text = "Discover";
            this.dscvrBTN.UseVisualStyleBackColor = false;
            this.dscvrBTN.Click += new EventHandler(this.dscvrBTN_Click);
            // 
            // btldrBTN
            // 
            this.btldrBTN.BackColor = SystemColors.ButtonHighlight;
            this.btldrBTN.Location = new Point(94, 12);
            this.btldrBTN.Name = "btldrBTN";
            this.btldrBTN.Size = new Size(110, 23);
            this.btldrBTN.TabIndex = 1;
            this.btldrBTN.Text = "DIGI Bootloader";
            this.btldrBTN.UseVisualStyleBackColor = false;
            this.btldrBTN.Click += new EventHandler(this.btldrBTN_Click);
            // 
            // stsLBL
            // 
            this.stsLBL.AutoSize = true;
            this.stsLBL.Location = new Point(215, 17);
            this.stsLBL.Name = "stsLBL";
            this.stsLBL.Size = new Size(0, 13);
            this.stsLBL.TabIndex = 2;
            // 
            // dvcLV
            // 
            this.dvcLV.Columns.AddRange(new ColumnHeader[] {
            this.nameCH,
            this.ipCH,
            this.macCH,
            this.snCH,
            this.dhcpCH});
            this.dvcLV.FullRowSelect = true;
            this.dvcLV.HideSelection = false;
            this.dvcLV.Location = new Point(13, 41);
            this.dvcLV.MultiSelect = false;
            this.dvcLV.Name = "dvcLV";
            this.dvcLV.Size = new Size(539, 200);
            this.dvcLV.TabIndex = 3;
            this.dvcLV.View = View.Details;
            // 
            // nameCH
            // 
            this.nameCH.Text = "Name";
            this.nameCH.Width = 130;
            // 
            // ipCH
            // 
            this.ipCH.Text = "IP Address";
            this.ipCH.Width = 100;
            // 
            // macCH
            // 
            this.macCH.Text = "MAC Address";
            this.macCH.Width = 110;
            // 
            // snCH
            // 
            this.snCH.Text = "Serial Number";
            this.snCH.Width = 120;
            // 
            // dhcpCH
            // 
            this.dhcpCH.Text = "DHCP";
            this.dhcpCH.Width = 75;
            // 
            // NetworkGUI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(565, 253);
            this.Controls.Add(this.dvcLV);
            this.Controls.Add(this.stsLBL);
            this.Controls.Add(this.btldrBTN);
            this.Controls.Add(this.dscvrBTN);
            this.Name = "NetworkGUI";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "BeldeVik Network Configurator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
