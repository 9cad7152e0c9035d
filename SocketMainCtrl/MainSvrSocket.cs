/*
 * Keeps a TCP client connection to a server and turns its incoming bytes into string messages on a
 * shared queue. The constructor stores the address and calls startOpen, which connects with a 500
 * ms limit and, on success, starts a background thread running RecvThread if none is alive. That
 * thread reads the stream, enqueues "start" when it finds an eight-byte marker, and enqueues each
 * payload framed by 0x02 and 0x03 as text with a line break. Write sends a fixed nine-byte request
 * over the same stream, and Close aborts the thread and closes the client and stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Threading;

namespace SocketMainCtrl
{
    public class MainSvrSocket
    {
        /// <summary>
        /// Static, so it switches logging for every instance at once; only the WriteLine helpers
        /// check it, while direct Console.WriteLine calls elsewhere print regardless.
        /// </summary>
        private static bool bLog = true;

        private TcpClient client;
        private NetworkStream ns;
        private StreamReader reader;
        private Thread recvThread;

        /// <summary>
        /// Serves both as the connect timeout in Open and as the pause between reads in RecvThread,
        /// in milliseconds.
        /// </summary>
        const int iSleep = 500;
        const int iChCount = 4;

        /// <summary>
        /// Filled by the receive thread under a lock on this queue object, so code that dequeues
        /// from it should take the same lock.
        /// </summary>
        public Queue<string> receiveData;

        private string sClientIp { get; set; }
        private string sClientName { set; get; }

        private int iClientPort { get; set; }

        /// <summary>
        /// Set true only by a successful Open; cleared by a failed Open, by Close, by an
        /// interrupted read and when the receive loop ends.
        /// </summary>
        public bool bConnection { get; set; }
        public int[] iKelvinTemp {get;set;}

        private static void WriteLine(string strData)
        {
            if(bLog == true)
            {
                Console.WriteLine("MainSvrSocket : " + strData);
            }
        }
        private static void WriteLine(int iData)
        {
            if (bLog == true)
            {
                Console.WriteLine("MainSvrSocket : " + iData);
            }
        }

        /// <summary>
        /// Main Server와 Socket 을 한다.
        /// </summary>
        public MainSvrSocket(string clientName, string clientIP, int clientPort)
        {
            this.sClientName    = clientName;
            this.sClientIp      = clientIP;
            this.iClientPort    = clientPort;

            // Holds iChCount entries, four, all zero until written elsewhere.
            this.iKelvinTemp    = new int[iChCount];
            this.receiveData    = new Queue<string>();

            // A connection is attempted at construction; if it fails, bConnection stays false and
            // startOpen can be called again later.
            startOpen();
        }

        public void startOpen()
        {
            if(Open().Equals(true))
            {
                // A receive thread is started only when none exists or the previous one has
                // finished, so a repeated call does not start a second loop while one is alive.
                if(recvThread == null)
                {
                    Console.WriteLine("Thread1");
                    recvThread = new Thread(new ThreadStart(RecvThread));
                    recvThread.Start();
                }
                else if (recvThread.IsAlive == false)
                {
                    Console.WriteLine("Thread2");
                    recvThread = new Thread(new ThreadStart(RecvThread));
                    recvThread.Start();
                }
            }
        }

        private bool Open()
        {
            // Cleared first so that a reconnect reports false until the new connection is made.
            bConnection = false;
            try
            {
                // The previous or failed client is closed before a new one replaces it.
                if (client != null)
                {
                    client.Close();
                }
                client = new TcpClient();

                //비동기로 접속 시도    
                if (client.ConnectAsync(this.sClientIp, this.iClientPort).Wait(iSleep) == false)
                {
                    bConnection = false;
                    return bConnection;
                }

                // Reached only when the connect finished within iSleep ms; reader is created here,
                // but RecvThread reads ns directly.
                ns       = client.GetStream();
                reader   = new StreamReader(ns);

                bConnection = true;
            }
            catch (Exception e)
            {
                // Any exception, including a connect failure surfacing through Wait, leaves the
                // object disconnected instead of propagating to the caller.
                bConnection = false;
                Console.WriteLine("Open : " + e.ToString());
            }
            return bConnection;
        }

        /// <summary>
        /// MainSvr와 Socket을 닫는다.
        /// </summary>
        public void Close()
        {
            // Does nothing before the first successful Open, so recvThread, client and ns are set
            // here. After the receive loop has ended they are still closed.
            if (recvThread != null)
            {
                // Cleared before the abort so bConnection shows the link as down as soon as Close
                // begins.
                bConnection = false;

                recvThread.Abort();
                client.Close();
                ns.Close();
            }
        }

        private void RecvThread()
        {
            // realData receives each raw read; frameData collects the current frame's bytes, with
            // iIndex as its write position.
            byte[] realData         = new byte[10240];
            byte[] frameData         = new byte[10240];
            int iIndex = 0;

            while (client.Connected.Equals(true))
            {
                try
                {
                    // The byte count returned is used only to detect zero, so the loop below scans
                    // the whole buffer and relies on the clear after the previous pass to leave
                    // zeros beyond the new bytes.
                    if (ns.Read(realData, 0, realData.Length) != 0x00)
                    {
                        for(int i = 0; i < realData.Length; i++)
                        {
                            // The bound keeps i + 7 inside the buffer; with 10240 bytes, the last
                            // start index checked is 10232.
                            if (i + 7 < realData.Length &&
                                (realData[i].Equals(0x30) && realData[i + 1].Equals(0x30) &&
                                 realData[i + 2].Equals(0x5A) && realData[i + 3].Equals(0x53) &&
                                 realData[i + 4].Equals(0x54) && realData[i + 5].Equals(0x41) &&
                                 realData[i + 6].Equals(0x52) && realData[i + 7].Equals(0x54)))
                            {
                                lock (receiveData)
                                {
                                    receiveData.Enqueue("start");
                                }
                            }

                            // Each byte is handled here regardless of the marker check, so marker
                            // bytes inside a frame are also copied into it.
                            if (realData[i].Equals(0x02))
                            {
                                // 0x02 restarts the frame at position 0; bytes that come before
                                // any 0x02 in a read are also stored from position 0.
                                iIndex = 0;
                            }
                            else if (realData[i].Equals(0x03))
                            {
                                // 0x03 closes a frame. Only the iIndex bytes written since 0x02 are
                                // decoded, then frameData is zeroed.
                                string sMessage = Encoding.Default.GetString(frameData, 0, iIndex);
                                lock (receiveData)
                                {
                                    receiveData.Enqueue(sMessage+"\r\n");
                                }
                                // Printed only when bLog is true.
                                WriteLine(sMessage);
                                Array.Clear(frameData, 0, frameData.Length);
                            }
                            else if (iIndex < frameData.Length)
                            {
                                frameData[iIndex++] = realData[i];
                            }
                        }

                        
                        // Buffers and position are reset after every read, so a frame must start
                        // and end within one read to be enqueued.
                        Array.Clear(realData, 0, realData.Length);
                        Array.Clear(frameData, 0, frameData.Length);
                        iIndex = 0;
                    }
                    else
                    {
                        // A read of 0 bytes means the server closed the link, so the loop ends.
                        break;
                    }
                }
                catch (ThreadInterruptedException e)
                {
                    bConnection = false;
                    Console.WriteLine("ThreadInterruptedException Error Detected : " + e.ToString());
                }
                catch (IOException ex)
                {
                    Console.WriteLine("Error Detected : " + ex.ToString());
                }
                // Waits 500 ms between reads. The loop ends once the client reports it is no
                // longer connected, or a read returns 0.
                Thread.Sleep(iSleep);
            }
            // Reached when the client reports that it is disconnected or after a zero-byte read.
            bConnection = false;
        }
        /// <summary>
        /// Kelvin Service에 값을 요청한다.
        /// </summary>
        public void Write(string str)
        {
            // Every call sends the same nine bytes, wrapped in 0x02 and 0x03 like the frames
            // RecvThread parses.
            byte[] getByte = new byte[9];
            try
            {
                getByte[0] = 0x02;
                getByte[1] = 0x0e;
                getByte[2] = 0x30;
                getByte[3] = 0x30;

                getByte[4] = 0x52;
                getByte[5] = 0x43;
                getByte[6] = 0x4F;
                getByte[7] = 0x4D;

                getByte[8] = 0x03;

                // Needs a prior successful Open, since ns is only assigned there.
                if(ns.CanWrite == true)
                {
                    ns.Write(getByte, 0, getByte.Length);
                }
            }
            catch (IOException ex)
            {
                Console.WriteLine("Error Detected : " + ex.ToString());
            }
        }
    }
}
