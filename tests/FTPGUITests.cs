/*
 * xUnit tests drive FTPGUI windows through their own controls: they fill the password, click
 * buttons, then check the log text and which buttons are enabled. The FTP server answers on
 * loopback addresses and accepts a different password at each address. Get reaches a form's
 * controls and private fields by name, and NetworkGUITests uses it too. The assembly attribute
 * turns off parallel runs, so tests from both classes run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZendeZo.Tests
{
    // Runs against the device stand-in (stubs/device.py) with its devices.json.
    public class FTPGUITests
    {
        internal static T Get<T>(Form form, string name)
        {
            // Controls[name] searches only the form's direct children by Name. When that gives
            // null, Get falls back to a private instance field with the same name.
            object control = form.Controls[name];
            return (T)(control ?? form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
        }

        private static FTPGUI Connect(string ip, string password)
        {
            // PerformClick runs the click handler synchronously, so Connect returns after the
            // login attempt has finished.
            FTPGUI gui = new FTPGUI(ip);
            gui.Show();
            Get<TextBox>(gui, "passwrdTB").Text = password;
            Get<Button>(gui, "cntBTN").PerformClick();
            return gui;
        }

        private static string Log(FTPGUI gui)
        {
            return Get<RichTextBox>(gui, "ftpLog").Text;
        }

        private static void AssertReset(FTPGUI gui)
        {
            // The reset state has only Connect enabled, and Browse, Update and Disconnect all
            // disabled.
            Assert.True(Get<Button>(gui, "cntBTN").Enabled);
            Assert.False(Get<Button>(gui, "brwseBT").Enabled || Get<Button>(gui, "updtBT").Enabled || Get<Button>(gui, "discntBTN").Enabled);
        }

        [Fact]
        public void ConnectWithoutPasswordAsksForIt()
        {
            FTPGUI gui = Connect("127.0.0.1", "");
            // With an empty password, the log holds exactly the prompt and no server reply.
            Assert.Equal("Please enter password to continue.\n", Log(gui));
        }

        [Fact]
        public void ConnectWithWrongPasswordShowsRefusal()
        {
            FTPGUI gui = Connect("127.0.0.1", "wrong");
            // The server's 530 refusal reaches the log, and the "Connected " line that marks
            // success is missing.
            Assert.Contains("530 ", Log(gui));
            Assert.Contains("Please enter correct password.", Log(gui));
            Assert.DoesNotContain("Connected ", Log(gui));
            AssertReset(gui);
        }

        [Fact]
        public void ConnectWithoutServerFails()
        {
            // Nothing listens at this address, and the failure shows the same password prompt.
            FTPGUI gui = Connect("127.0.0.9", "boil2304");
            Assert.Contains("Please enter correct password.", Log(gui));
            AssertReset(gui);
        }

        [Fact]
        public void UpdateUploadsImageAndResets()
        {
            FTPGUI gui = Connect("127.0.0.1", "boil2304");
            Assert.Contains("230 ", Log(gui));
            Assert.Contains("Connected to 127.0.0.1", Log(gui));
            Assert.False(Get<Button>(gui, "cntBTN").Enabled);
            Assert.True(Get<Button>(gui, "brwseBT").Enabled && Get<Button>(gui, "discntBTN").Enabled);

            // A fresh folder for each run keeps image.bin from clashing with earlier runs.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // Random binary content, compared byte for byte with the server's copy, checks that
            // the upload changes no bytes.
            byte[] image = new byte[200000];
            new Random().NextBytes(image);
            File.WriteAllBytes(Path.Combine(folder, "image.bin"), image);
            // What Browse File's modal dialog leaves behind when image.bin is picked in it.
            typeof(FTPGUI).GetField("loadFileDialog1", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(gui, new OpenFileDialog { FileName = Path.Combine(folder, "image.bin") });
            // Enabled is set directly so that the click runs without opening Browse File.
            Get<Button>(gui, "updtBT").Enabled = true;
            Get<Button>(gui, "updtBT").PerformClick();

            // The server's copy lies four directories above the test output folder, under a folder
            // named after the client's IP.
            string uploaded = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/uploads/127.0.0.1/image.bin");
            Assert.Equal(image, File.ReadAllBytes(uploaded));
            Assert.Contains("226 ", Log(gui));
            // EndsWith checks that the wait message is the last log line after the upload.
            Assert.EndsWith("Please wait ~45 seconds while updating the DIGI module...\n", Log(gui));
            Assert.Equal("", Get<TextBox>(gui, "passwrdTB").Text);
            AssertReset(gui);
        }

        [Fact]
        public void DisconnectEndsSession()
        {
            FTPGUI gui = Connect("127.0.0.2", "pump0007");
            Get<Button>(gui, "discntBTN").PerformClick();
            // The 221 reply to QUIT is read from the client's own response text.
            Assert.EndsWith("221 Goodbye.\n", Get<FtpClient>(gui, "ftpClient").ftpResponses);
            AssertReset(gui);
        }

        [Fact]
        public void ClearEmptiesLog()
        {
            FTPGUI gui = Connect("127.0.0.1", "");
            Get<Button>(gui, "clrBTN").PerformClick();
            Assert.Equal("", Log(gui));
        }

        // Closes the window and answers its question with the button named.
        private static void Close(FTPGUI gui, string answer)
        {
            // Polls on the UI thread every 100 ms for the message box titled Exit, which gui.Close
            // blocks on. It clicks the named button and then stops polling.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Exit");
                if (question != null)
                {
                    timer.Stop();
                    question.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == answer).PerformClick();
                }
            };
            timer.Start();
            gui.Close();
        }

        [Fact]
        public void ClosingAsksAndClosesClient()
        {
            FTPGUI gui = Connect("127.0.0.2", "pump0007");
            // Answering No keeps the window open. Answering Yes disposes it, and the client ends
            // its session with QUIT, which gets a 221 reply.
            Close(gui, "No");
            Assert.True(gui.Visible);
            Close(gui, "Yes");
            Assert.True(gui.IsDisposed);
            Assert.EndsWith("221 Goodbye.\n", Get<FtpClient>(gui, "ftpClient").ftpResponses);
        }
    }
}
