/*
 * Tests share one NetworkGUI, so each test sees the list and status left by the one before.
 * Discover sets the UDP_IPAddress environment variable, which the form reads in place of the
 * configured address. This picks which loopback address gets the request, and only one of them
 * returns devices. Discover then clicks Discover and returns the list.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ZendeZo.Tests
{
    // Runs against the device stand-in (stubs/device.py), which answers on 127.0.0.1 only.
    public class NetworkGUITests
    {
        private static NetworkGUI gui = new NetworkGUI();

        private static ListView Discover(string address)
        {
            // The variable stays set for the process, and each Discover call sets it again.
            Environment.SetEnvironmentVariable("UDP_IPAddress", address);
            gui.Show();
            FTPGUITests.Get<Button>(gui, "dscvrBTN").PerformClick();
            return FTPGUITests.Get<ListView>(gui, "dvcLV");
        }

        private static string Status()
        {
            return FTPGUITests.Get<Label>(gui, "stsLBL").Text;
        }

        [Fact]
        public void DiscoverListsDevicesOfBothLayouts()
        {
            // Each row is joined as name|IP|MAC|serial|DHCP. The second device uses the older
            // reply layout, so its serial is empty.
            string[] rows = Discover("127.0.0.1").Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
            Assert.Equal(new[] {
                "Boiler-Room|127.0.0.1|00409D1A2B3C|BV2304-000117|Enabled",
                "Pump-7|127.0.0.2|00409D4D5E6F||Disabled" }, rows);
        }

        [Fact]
        public void DiscoverAgainWithNoAnswerEmptiesListAndSaysSo()
        {
            // The second discovery clears the two earlier rows before its wait ends with no
            // answer.
            Assert.Equal(2, Discover("127.0.0.1").Items.Count);
            Assert.Empty(Discover("127.0.0.3").Items);
            Assert.Equal("No device found.", Status());
        }

        [Fact]
        public void ReplyThatIsNoDiscoveryReplyIsSkipped()
        {
            // Binds the discovery port at this address so the test can play a device that answers
            // with the wrong command.
            using (UdpClient device = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.4"), int.Parse(ValidateSettings.UDP_Port))))
            {
                // Sends the request back: its magic fits, its command is not the reply's.
                Task.Run(() =>
                {
                    IPEndPoint sender = null;
                    byte[] request = device.Receive(ref sender);
                    device.Send(request, request.Length, sender);
                });
                Assert.Empty(Discover("127.0.0.4").Items);
            }
            Assert.Equal("No device found.", Status());
        }

        [Fact]
        public void BootloaderOpensForSelectedDeviceOnly()
        {
            ListView devices = Discover("127.0.0.1");
            // Counting before and after the clicks shows that a click without a selection opens no
            // window.
            int open = Application.OpenForms.OfType<FTPGUI>().Count();
            FTPGUITests.Get<Button>(gui, "btldrBTN").PerformClick();
            Assert.Equal("Please select a device.", Status());
            Assert.Equal(open, Application.OpenForms.OfType<FTPGUI>().Count());

            devices.Items[1].Selected = true;
            FTPGUITests.Get<Button>(gui, "btldrBTN").PerformClick();
            Assert.Equal(open + 1, Application.OpenForms.OfType<FTPGUI>().Count());
            // The newest FTPGUI was opened with the second row's IP.
            Assert.Equal("127.0.0.2", Application.OpenForms.OfType<FTPGUI>().Last().ftpsrvrTB.Text);
        }
    }
}
