/*
 * Gives a Windows Forms window that connects to a device by FTP as root, lets the user pick a file
 * named image.bin and uploads it, logging each step in a read-only box. The buttons move in a
 * fixed order: Connect enables Browse and Disconnect, picking a file enables Update, and Update
 * uploads, disconnects and clears the password. The FtpClient made on Connect is shared by the
 * connect, upload, disconnect and closing handlers, and its ftpResponses text is both logged and
 * checked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;

/// <summary>
/// Main FTP GUI to upload the image file via FTP for updating firmware in DIGI module.
/// </summary>
namespace ZendeZo
{
    public class FTPGUI : Form
    {
        #region VARIABLES
        private OpenFileDialog loadFileDialog1;
        private FtpClient ftpClient;
        /// <summary>
        /// Set once the user confirms exit, so a later FormClosing pass skips the prompt.
        /// </summary>
        private bool isClosing;
        private IContainer components ;
        private Button brwseBT;
        private TextBox pathTB;
        private Label label1;
        private TextBox passwrdTB;
        private Label label2;
        private Label label3;
        private Button cntBTN;
        private Button updtBT;
        private PictureBox pictureBox1;
        private TextBox textBox7;
        private TextBox textBox6;
        private Button discntBTN;
        private RichTextBox ftpLog;
        private Button clrBTN;
        public TextBox ftpsrvrTB;
        public string IPaddressSelection = "";
        public string STR_PASSWORDENode = "<DEVICE_PASSWORD>";
        public string STR_PASSWORDDefault = "<DEFAULT_PASSWORD>";
        
        #endregion

        #region CONSTRUCTOR

        public FTPGUI(string IPAddress)
        {
            // Controls must exist before the address goes into ftpsrvrTB, which is read-only, so
            // the constructor is the only source of the host.
            InitializeComponent();
            this.MaximizeBox = false;
            this.IPaddressSelection = IPAddress;
            ftpsrvrTB.Text = IPaddressSelection;
        }
        #endregion
        #region  FORM EVENTS

        private void FTPGUI_Load(object sender, EventArgs e)
        {
            try
            {
                // Only Connect starts enabled; Load runs after InitializeComponent, so this
                // version text replaces the designer's.
                discntBTN.Enabled = updtBT.Enabled = brwseBT.Enabled = false;
                textBox7.Text = "Ver 2.0.2 Beta";
            }
            catch (Exception exc)
            {
                Ack(exc.Message);
            }
        }


        // Append a message to the log.
        private void Ack(string msg)
        {
            // Invoke runs the update on the thread that owns ftpLog, so code on other threads can
            // log; on the UI thread it runs at once.
            ftpLog.Invoke(new EventHandler(delegate
            {
                ftpLog.SelectedText = string.Empty;
                ftpLog.AppendText(msg + "\n");
                ftpLog.ScrollToCaret();
            }));
        }


        private void FTPGUI_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // On No, Cancel keeps the form open; on Yes, an exception from Close, such as
                // before any connection exists, is swallowed and the form still closes.
                if (isClosing != true)
                {
                    DialogResult result = MessageBox.Show("Are you sure you want to exit.", "Exit",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result == DialogResult.Yes)
                    {
                        try
                        {
                            isClosing = true;
                            ftpClient.Close();
                            return;
                        }
                        catch
                        {
                            return;
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch
            {
                return;
            }        
        }   

        #endregion

        #region BUTTON EVENTS

        private void cntBTN_Click(object sender, EventArgs e)
        {
            try
            {
                // Lets pending UI messages run before Login holds this thread.
                Application.DoEvents();
                if (passwrdTB.Text.Length > 0)
                {
                    // The user name is fixed as root; an empty password is turned away before any
                    // client is made.
                    ftpClient = new FtpClient(ftpsrvrTB.Text, "root", passwrdTB.Text);
                    Ack("Opening connection to " + ftpsrvrTB.Text);
                    ftpClient.Login();
                    Ack(ftpClient.ftpResponses);
                    // Success is judged only by the text "Connected " in the server responses;
                    // otherwise the buttons stay as they are.
                    if (ftpClient.ftpResponses.Contains("Connected "))
                    {
                        brwseBT.Enabled = true;
                        discntBTN.Enabled = true;
                        cntBTN.Enabled = false;
                    }
                }
                else
                {
                    Ack("Please enter password to continue.");
                }
            }
            catch (Exception ex)
            {
                Ack(ex.Message);
                if (!ftpClient.ftpResponses.Contains("Connected "))
                {
                    Ack("Please enter correct password.");
                }
            }
        }

        private void discntBTN_Click(object sender, EventArgs e)
        {
            try
            {
                ftpClient.Close();
            }
            catch (Exception ex)
            {
                Ack(ex.Message);
            }
            // The button reset sits outside the try, so the form returns to the connect state even
            // when Close throws.
            updtBT.Enabled = false;
            brwseBT.Enabled = false;
            cntBTN.Enabled = true;
            discntBTN.Enabled = false;
        }

        private void brwseBT_Click(object sender, EventArgs e)
        {
            if (loadFileDialog1 == null)
            {
                loadFileDialog1 = new OpenFileDialog();
            }
            // Only files named image.bin are listed.
            loadFileDialog1.Filter = "Digi Firmware |image.bin";
            loadFileDialog1.FilterIndex = 2;
            loadFileDialog1.RestoreDirectory = true;
            if (loadFileDialog1.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    pathTB.Text = Path.GetFullPath(loadFileDialog1.FileName);
                    updtBT.Enabled = true;

                }
                catch (Exception ex)
                {
                    Ack(ex.Message);
                }
            }
        }

        private void updtBT_Click(object sender, EventArgs e)
        {
            try
            { 
                updtBT.Enabled = false;
                brwseBT.Enabled = false;
                Ack("FTP session opened.");
                // The upload reads the dialog's FileName, not pathTB, so edits to the path box
                // have no effect.
                ftpClient.Upload(loadFileDialog1.FileName);
                Ack(ftpClient.ftpResponses);
                Ack("FTP session completed.");
                Ack(ftpClient.ftpResponses);
                // Calling the disconnect handler directly closes the session and resets the
                // buttons; clearing the password then forces it to be typed again.
                discntBTN_Click(null, null);
                Ack("Disconnecting the FTP client...");
                Ack("NOTE: Updating firmware please DO NOT POWER OFF");
                Ack("Please wait ~45 seconds while updating the DIGI module...");
                passwrdTB.Clear();
            }
            catch (Exception ex)
            {
                Ack(ex.Message);
            }
        }

        private void clrBTN_Click(object sender, EventArgs e)
        {
            try
            {
                ftpLog.Clear();
            }
            catch (Exception ex)
            {
                Ack(ex.Message);
            }

        }
        #endregion 

        #region DESIGNER

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places every control and wires the click, load and closing handlers; the
        /// password box accepts at most eight characters.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FTPGUI));
            this.brwseBT = new Button();
            this.pathTB = new TextBox();
            this.label1 = new Label();
            this.ftpsrvrTB = new TextBox();
            this.passwrdTB = new TextBox();
            this.label2 = new Label();
            this.label3 = new Label();
            this.cntBTN = new Button();
            this.updtBT = new Button();
            this.pictureBox1 = new PictureBox();
            this.textBox7 = new TextBox();
            this.textBox6 = new TextBox();
            this.discntBTN = new Button();
            this.ftpLog = new RichTextBox();
            this.clrBTN = new Button();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // brwseBT
            // 
            this.brwseBT.BackColor = SystemColors.ButtonHighlight;
            this.brwseBT.Font = new Font("Siemens Serif", 9F);
            this.brwseBT.Location = new Point(197, 164);
            this.brwseBT.Name = "brwseBT";
            this.brwseBT.Size = new Size(75, 23);
            this.brwseBT.TabIndex = 0;
            this.brwseBT.Text = "Browse File";
            this.brwseBT.UseVisualStyleBackColor = false;
            this.brwseBT.Click += new EventHandler(this.brwseBT_Click);
            // 
            // pathTB
            // 
            this.pathTB.Location = new Point(13, 140);
            this.pathTB.Name = "pathTB";
            this.pathTB.Size = new Size(259, 20);
            this.pathTB.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(13, 121);
            this.label1.Name = "label1";
            this.label1.Size = new Size(67, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "File Location";
            // 
            // ftpsrvrTB
            // 
            this.ftpsrvrTB.BackColor = SystemColors.ButtonHighlight;
            this.ftpsrvrTB.Location = new Point(116, 48);
            this.ftpsrvrTB.Name = "ftpsrvrTB";
            this.ftpsrvrTB.ReadOnly = true;
            this.ftpsrvrTB.Size = new Size(156, 20);
            this.ftpsrvrTB.TabIndex = 3;
            // 
            // passwrdTB
            // 
            this.passwrdTB.Location = new Point(116, 74);
            this.passwrdTB.MaxLength = 8;
            this.passwrdTB.Name = "passwrdTB";
            this.passwrdTB.PasswordChar = '*';
            this.passwrdTB.Size = new Size(156, 20);
            this.passwrdTB.TabIndex = 3;
            this.passwrdTB.UseSystemPasswordChar = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(13, 77);
            this.label2.Name = "label2";
            this.label2.Size = new Size(89, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "BeldeVik Password";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(13, 51);
            this.label3.Name = "label3";
            this.label3.Size = new Size(94, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "BeldeVik IP Address";
            // 
            // cntBTN
            // 
            this.cntBTN.BackColor = SystemColors.ButtonHighlight;
            this.cntBTN.Font = new Font("Siemens Serif", 9F);
            this.cntBTN.Location = new Point(201, 100);
            this.cntBTN.Name = "cntBTN";
            this.cntBTN.Size = new Size(71, 23);
            this.cntBTN.TabIndex = 0;
            this.cntBTN.Text = "Connect";
            this.cntBTN.UseVisualStyleBackColor = false;
            this.cntBTN.Click += new EventHandler(this.cntBTN_Click);
            // 
            // updtBT
            // 
            this.updtBT.BackColor = SystemColors.ButtonHighlight;
            this.updtBT.Font = new Font("Siemens Serif", 9F);
            this.updtBT.Location = new Point(102, 164);
            this.updtBT.Name = "updtBT";
            this.updtBT.Size = new Size(89, 23);
            this.updtBT.TabIndex = 0;
            this.updtBT.Text = "Update DIGI";
            this.updtBT.UseVisualStyleBackColor = false;
            this.updtBT.Click += new EventHandler(this.updtBT_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(112, 270);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(61, 38);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 4;
            this.pictureBox1.TabStop = false;
            // 
            // textBox7
            // 
            this.textBox7.AccessibleRole = AccessibleRole.TitleBar;
            this.textBox7.Cursor = Cursors.Default;
            this.textBox7.Font = new Font("Century", 9.75F);
            this.textBox7.ImeMode = ImeMode.Disable;
            this.textBox7.Location = new Point(179, 285);
            this.textBox7.Name = "textBox7";
            this.textBox7.ReadOnly = true;
            this.textBox7.Size = new Size(92, 23);
            this.textBox7.TabIndex = 110;
            this.textBox7.Text = "Ver 1.0.8 Beta";
            this.textBox7.TextAlign = HorizontalAlignment.Center;
            // 
            // textBox6
            // 
            this.textBox6.AccessibleRole = AccessibleRole.TitleBar;
            this.textBox6.Cursor = Cursors.Default;
            this.textBox6.Font = new Font("Century Schoolbook", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.textBox6.ImeMode = ImeMode.Disable;
            this.textBox6.Location = new Point(56, 11);
            this.textBox6.Name = "textBox6";
            this.textBox6.ReadOnly = true;
            this.textBox6.Size = new Size(173, 23);
            this.textBox6.TabIndex = 111;
            this.textBox6.Text = "DIGI Module Bootloader";
            this.textBox6.TextAlign = HorizontalAlignment.Center;
            // 
            // discntBTN
            // 
            this.discntBTN.BackColor = SystemColors.ButtonHighlight;
            this.discntBTN.Font = new Font("Siemens Serif", 9F);
            this.discntBTN.Location = new Point(116, 100);
            this.discntBTN.Name = "discntBTN";
            this.discntBTN.Size = new Size(82, 23);
            this.discntBTN.TabIndex = 1;
            this.discntBTN.Text = "Disconnect";
            this.discntBTN.UseVisualStyleBackColor = false;
            this.discntBTN.Click += new EventHandler(this.discntBTN_Click);
            // 
            // ftpLog
            // 
            this.ftpLog.BackColor = SystemColors.ButtonHighlight;
            this.ftpLog.Cursor = Cursors.Hand;
            this.ftpLog.Location = new Point(13, 190);
            this.ftpLog.Name = "ftpLog";
            this.ftpLog.ReadOnly = true;
            this.ftpLog.ScrollBars = RichTextBoxScrollBars.Vertical;
            this.ftpLog.Size = new Size(259, 74);
            this.ftpLog.TabIndex = 112;
            this.ftpLog.Text = "";
            // 
            // clrBTN
            // 
            this.clrBTN.BackColor = SystemColors.ButtonHighlight;
            this.clrBTN.Font = new Font("Siemens Serif", 9F);
            this.clrBTN.Location = new Point(13, 270);
            this.clrBTN.Name = "clrBTN";
            this.clrBTN.Size = new Size(75, 23);
            this.clrBTN.TabIndex = 0;
            this.clrBTN.Text = "Clear";
            this.clrBTN.UseVisualStyleBackColor = false;
            this.clrBTN.Click += new EventHandler(this.clrBTN_Click);
            // 
            // FTPGUI
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(284, 311);
            this.Controls.Add(this.ftpLog);
            this.Controls.Add(this.textBox6);
            this.Controls.Add(this.textBox7);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.passwrdTB);
            this.Controls.Add(this.ftpsrvrTB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pathTB);
            this.Controls.Add(this.discntBTN);
            this.Controls.Add(this.clrBTN);
            this.Controls.Add(this.cntBTN);
            this.Controls.Add(this.updtBT);
            this.Controls.Add(this.brwseBT);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FTPGUI";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DIGI Bootloader";
            this.FormClosing += new FormClosingEventHandler(this.FTPGUI_FormClosing);
            this.Load += new EventHandler(this.FTPGUI_Load);
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
