using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

/// <summary>
/// FTP client used by the bootloader to log in to the DIGI module and upload its image file.
/// </summary>
namespace ZendeZo
{
    public class FtpClient
    {
        #region VARIABLES
        public string ftpResponses = "";
        private string server;
        private string user;
        private string password;
        private TcpClient client;
        private NetworkStream stream;
        private StreamReader reader;
        #endregion

        #region CONSTRUCTOR
        public FtpClient(string server, string user, string password)
        {
            this.server = server;
            this.user = user;
            this.password = password;
        }
        #endregion

        #region METHODS
        public void Login()
        {
            ftpResponses = "";
            client = new TcpClient(server, 21);
            stream = client.GetStream();
            reader = new StreamReader(stream, Encoding.ASCII);
            Command(null, "220");
            Command("USER " + user, "331");
            Command("PASS " + password, "230");
            // FTPGUI takes this line, with its trailing space, as the sign of a successful login.
            ftpResponses += "Connected to " + server;
        }

        public void Upload(string fileName)
        {
            ftpResponses = "";
            using (FileStream file = File.OpenRead(fileName))
            {
                Command("TYPE I", "200");
                // Passive reply: 227 Entering Passive Mode (h1,h2,h3,h4,p1,p2).
                string reply = Command("PASV", "227");
                string[] n = reply.Substring(reply.IndexOf('(') + 1).Split(')')[0].Split(',');
                using (TcpClient data = new TcpClient(string.Join(".", n, 0, 4), int.Parse(n[4]) * 256 + int.Parse(n[5])))
                {
                    Command("STOR " + Path.GetFileName(fileName), "1");
                    file.CopyTo(data.GetStream());
                }
                Command(null, "226");
            }
        }

        public void Close()
        {
            if (client == null)
                return;
            try
            {
                Command("QUIT", "221");
            }
            finally
            {
                client.Close();
                client = null;
            }
        }

        // Sends a command, when given, and reads its whole reply; throws with the reply when its
        // code does not start as expected.
        private string Command(string command, string expected)
        {
            if (command != null)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(command + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
            }
            string reply;
            do
            {
                reply = reader.ReadLine() ?? throw new IOException("Connection closed by " + server);
                ftpResponses += reply + "\n";
            }
            while (reply.Length < 4 || reply[3] != ' ' || !int.TryParse(reply.Substring(0, 3), out _));
            if (!reply.StartsWith(expected))
                throw new Exception(reply);
            return reply;
        }
        #endregion
    }
}
