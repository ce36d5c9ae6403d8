/*
 * Stand-in for the ID card reader's SDK, which drives a device over a Windows DLL that this
 * machine lacks. Its one reader sits on USB port 1001. A card lies on the reader while a file
 * idcard.txt is in the current folder, one Field=value line for each IDCardData field. Like the
 * device, the port opens only while it is closed, and each search for a card takes 200 ms. Every
 * method returns 0 for success, like the SDK.
 */
using System.IO;
using System.Threading;

namespace SynjonesReader
{
    public struct IDCardData
    {
        public string IDCardNo;
        public string Name;
        public string Address;
        public string UserLifeBegin;
        public string UserLifeEnd;
    }

    public static class ReadCardAPI
    {
        private const int ReaderPort = 1001;
        private const string CardFile = "idcard.txt";
        private static bool portOpen;

        public static int Syn_SetPhotoPath(int option, ref byte[] path) { return 0; }
        public static int Syn_SetPhotoName(int type) { return 0; }
        public static int Syn_SetNationType(int type) { return 0; }
        public static int Syn_SetSexType(int type) { return 0; }
        public static int Syn_SetBornType(int type) { return 0; }
        public static int Syn_SetUserLifeBType(int type) { return 0; }
        public static int Syn_SetUserLifeEType(int type, int option) { return 0; }

        public static int Syn_ClosePort(int port)
        {
            portOpen = false;
            return 0;
        }

        public static int Syn_OpenPort(int port)
        {
            if (port != ReaderPort || portOpen) return 1;
            portOpen = true;
            return 0;
        }

        public static int Syn_FindReader()
        {
            return ReaderPort;
        }

        /// <summary>
        /// The reader is on USB, so no serial baud rate can be read.
        /// </summary>
        public static int Syn_GetCOMBaud(int port, ref int baud)
        {
            return 1;
        }

        public static int Syn_StartFindIDCard(int port, ref byte[] iin, int ifOpen)
        {
            Thread.Sleep(200);
            return CardPresent(port) ? 0 : 1;
        }

        public static int Syn_SelectIDCard(int port, ref byte[] sn, int ifOpen)
        {
            return CardPresent(port) ? 0 : 1;
        }

        public static int Syn_ReadMsg(int port, int ifOpen, ref IDCardData data)
        {
            if (!CardPresent(port)) return 1;
            foreach (string line in File.ReadAllLines(CardFile))
            {
                int index = line.IndexOf('=');
                if (index < 0) continue;
                string value = line.Substring(index + 1).Trim();
                switch (line.Substring(0, index).Trim())
                {
                    case "IDCardNo": data.IDCardNo = value; break;
                    case "Name": data.Name = value; break;
                    case "Address": data.Address = value; break;
                    case "UserLifeBegin": data.UserLifeBegin = value; break;
                    case "UserLifeEnd": data.UserLifeEnd = value; break;
                }
            }
            return 0;
        }

        private static bool CardPresent(int port)
        {
            return port == ReaderPort && File.Exists(CardFile);
        }
    }
}
