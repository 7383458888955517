/*
 * Holds fixed protocol values, the conversions between IPv4 text, 32-bit integers and hex strings,
 * and a class of public numeric fields that callers read directly. The static helpers share no
 * state.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;

namespace ZendeZo
{
    #region ValidateSettings
    public class ValidateSettings
    {
        #region Constantes con valores no modificables
        public const string UDP_IPAddress   = "224.0.5.128";
        public const string UDP_Port        = "2362";
        public const string MAGIC_KEY       = "DVKT";
        #endregion

        #region Static methods
        /// <summary>
        /// Passing null throws at Split rather than returning false.
        /// </summary>
        public static bool IsIPv4(string value)
        {
            string[] vIP = value.Split('.');

            if (vIP.Length != 4)
                return false;
            int tempForParsing;

            return vIP.All(r => int.TryParse(r, out tempForParsing) &&
                tempForParsing.ToString().Length.Equals(r.Length)
                && tempForParsing >= 0
                && tempForParsing <= 255);
        }

        public static UInt32 ConverNetwork(string Network)
        {
            IPAddress ip = IPAddress.Parse(Network);

            Byte[] bytes = ip.GetAddressBytes();
            UInt32 int_Network = (UInt32)bytes[0] << 24;
            int_Network += (UInt32)bytes[1] << 16;
            int_Network += (UInt32)bytes[2] << 8;
            int_Network += (UInt32)bytes[3];

            return int_Network;
        }

        /// <summary>
        /// Each byte becomes two uppercase digits, so {0x0A, 0xFF} gives "0AFF". An empty array
        /// gives "".
        /// </summary>
        public static string ByteArrayToHexString(byte[] inputArray)
        {
            if (inputArray == null)
                return null;

            StringBuilder outputStr = new StringBuilder("");

            for (int i = 0; i < inputArray.Length; i++)
            {
                outputStr.Append(inputArray[i].ToString("X2"));
            }

            return outputStr.ToString();
        }

        /// <summary>
        /// This is the inverse of ByteArrayToHexString. Null returns null, and an empty string
        /// returns an empty array.
        /// </summary>
        public static byte[] HexStringToByteArray(string inputString)
        {
            if (inputString == null)
                return null;

            if (inputString.Length == 0)
                return new byte[0];

            if (inputString.Length % 2 != 0)
                throw new Exception("Hex strings have an even number of characters and you have got an odd number of characters!");

            int binaryLength = inputString.Length / 2;
            byte[] arrBytes = new byte[binaryLength];

            for (int i = 0; i < binaryLength; i++)
            {
                // Each pair is read separately, so "0AFF" becomes {0x0A, 0xFF}. Convert.ToByte
                // with base 16 accepts either case.
                string nextByteString = inputString.Substring(i * 2, 2);

                try
                {
                    arrBytes[i] = Convert.ToByte(nextByteString, 16);
                }
                catch (Exception ex)
                {
                    // The original parsing error is kept as the inner exception.
                    throw new Exception("Part of your \"hex\" string contains a non-hex value.", ex);
                }
            }

            return arrBytes;
        }
        #endregion

        #region Instanced Constants (Non-Static)
        public ushort   NEW_VERSION = 10;
        public ushort   OLD_VERSION  = 1;
        public int      Modbus_Port   = 502;

        /// <summary>
        /// Each instance allocates its own 4096-byte buffer.
        /// </summary>
        public byte[] RXBuffer = new byte[4096];
        /// <summary>
        /// In each layout, a text field comes right after its length byte: SN_Index is SN_Index_Len
        /// + 1, and NAME_Index is NAME_Len_Index + 1.
        /// </summary>
        public ushort SN_Index_Len          = 47;
        public ushort SN_Index              = 48; 
        public ushort MAC_Index             = 63;
        public ushort DHCP_Index            = 91;
        public ushort IP_Index              = 71;
        public ushort NAME_Len_Index        = 88;
        public ushort NAME_Index            = 89;

        /// <summary>
        /// Each OLD_ offset is 12 lower than its counterpart above, for example 63 - 51 and 91 -
        /// 79.
        /// </summary>
        public ushort OLD_MAC_Index         = 51;
        public ushort OLD_DHCP_Index        = 79;
        public ushort OLD_IP_Index          = 59;
        public ushort OLD_NAME_Len_Index    = 76;
        public ushort OLD_NAME_Index        = 77;

        public ushort ADDP_DHCP_MODE_DISABLED   = 0;
        public ushort DHCP_DS                   = 0;

        public ushort DHCP_EN                           = 1;
        public ushort ADDP_DHCP_MODE_ENABLED            = 1;

        public ushort TX_CMD_DiscoverDevices            = 1;
        public ushort RX_CMD_DiscoverDevices            = 2;


        public ushort DL_DiscoverDevices                = 28;
        public ushort DIGI_DiscoverDevices              = 0x1402;
        public ushort VER_DiscoverDevices               = 0x0200;
        public ushort GUID_DiscoverDevices              = 21;
        public ushort GUIDL_DiscoverDevices             = 16;

        /// <summary>
        /// GData1 through GData11 add up to 16 bytes (4 + 2 + 2 + 8 × 1), the same as
        /// GUIDL_DiscoverDevices. They follow the parameter shape of the System.Guid constructor
        /// that takes a uint, two ushorts and eight bytes.
        /// </summary>
        public uint GData1                              = 0xBF6DB409;
        public ushort GData2                            = 0xC83D;
        public ushort GData3                            = 0x44A3;
        public byte GData4                              = 0xA3;
        public byte GData5                              = 0x6D;
        public byte GData6                              = 0x21;
        public byte GData7                              = 0x79;
        public byte GData8                              = 0x7D;
        public byte GData9                              = 0x2F;
        public byte GData10                             = 0x73;
        public byte GData11                             = 0xF9;
        #endregion
    }
    #endregion

    #region Structs
    /// <summary>
    /// Bundles a stream, a payload, a port and an address into one value. Because it is a struct,
    /// assigning it copies the fields.
    /// </summary>
    internal struct NetworkConnectionParameter
    {
        public System.Net.Sockets.NetworkStream stream;
        public byte[] bytes;
        public int portIn;
        public IPAddress ipAddressIn;
    }
    #endregion

    #region Enums
    /// <summary>
    /// Each enum has only one member.
    /// </summary>
    public enum DataMode
    {
        Text
    }

    public enum LogMsgType
    {
        Incoming
    }
    #endregion
}
