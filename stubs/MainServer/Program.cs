// Stand-in for the main (room-management) server, which cannot be had here. It answers the
// request frame of SocketMainCtrl.MainSvrSocket.Write with one room-status record built from a
// rooms file, in the layout that MainWindow.GetReceiveData reads. Not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace MainServer
{
    public static class Program
    {
        // 0x02 0x0E "00RCOM" 0x03, as MainSvrSocket.Write sends it
        private static readonly byte[] Request = { 0x02, 0x0E, 0x30, 0x30, 0x52, 0x43, 0x4F, 0x4D, 0x03 };

        private const int FieldsPerRoom = 25;

        private static string sRoomsFile;

        private static void WriteLine(string strData)
        {
            Console.WriteLine("MainServer : " + strData);
        }

        public static void Main(string[] args)
        {
            int iPort = args.Length > 0 ? int.Parse(args[0]) : 13687;
            sRoomsFile = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(SourceFolder(), "rooms.txt"));

            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            WriteLine("listening on 127.0.0.1:" + iPort + ", rooms from " + sRoomsFile);

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static string SourceFolder([CallerFilePath] string sFile = "")
        {
            return Path.GetDirectoryName(sFile);
        }

        /// <summary>
        /// Cuts the incoming bytes into 0x02…0x03 frames and answers every request frame.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            string sPeer = client.Client.RemoteEndPoint.ToString();
            WriteLine("connected " + sPeer);
            List<byte> frame = new List<byte>();
            byte[] buffer = new byte[1024];
            try
            {
                using (client)
                {
                    NetworkStream ns = client.GetStream();
                    int iRead;
                    while ((iRead = ns.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < iRead; i++)
                        {
                            if (buffer[i] == 0x02)
                            {
                                frame.Clear();
                            }
                            frame.Add(buffer[i]);
                            if (buffer[i] == 0x03 && frame.SequenceEqual(Request))
                            {
                                string[][] rooms = ReadRooms();
                                byte[] reply = BuildReply(rooms, DateTime.Now);
                                ns.Write(reply, 0, reply.Length);
                                WriteLine("request from " + sPeer + ": sent " + rooms.Length + " rooms, " + reply.Length + " bytes");
                            }
                        }
                    }
                }
            }
            catch (IOException e)
            {
                WriteLine(sPeer + " : " + e.Message);
            }
            WriteLine("closed " + sPeer);
        }

        /// <summary>
        /// One room a line: room number,floor,clean code,type code,rent code. Read anew on every
        /// request; blank lines and lines starting with # are skipped.
        /// </summary>
        private static string[][] ReadRooms()
        {
            return File.ReadAllLines(sRoomsFile)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => line.Split(',').Select(field => field.Trim()).ToArray())
                .Where(fields => fields.Length >= 5)
                .ToArray();
        }

        /// <summary>
        /// 0x02, one record, 0x03. Room i's fields start at 25 x i: +0 the header (first room) or
        /// the running number, +1 room number, +3 clean code, +4 type code, +22 floor, +23 rent code,
        /// the others "0". Every field is followed by a comma.
        /// </summary>
        private static byte[] BuildReply(string[][] rooms, DateTime now)
        {
            StringBuilder record = new StringBuilder();
            for (int i = 0; i < rooms.Length; i++)
            {
                string[] fields = Enumerable.Repeat("0", FieldsPerRoom).ToArray();
                fields[0] = i == 0 ? "00ZSTART" + now.ToString("yyyyMMddHHmmss") : (i + 1).ToString();
                fields[1] = rooms[i][0];
                fields[3] = rooms[i][2];
                fields[4] = rooms[i][3];
                fields[22] = rooms[i][1];
                fields[23] = rooms[i][4];
                foreach (string field in fields)
                {
                    record.Append(field).Append(',');
                }
            }

            List<byte> reply = new List<byte> { 0x02 };
            reply.AddRange(Encoding.ASCII.GetBytes(record.ToString()));
            reply.Add(0x03);
            return reply.ToArray();
        }
    }
}
