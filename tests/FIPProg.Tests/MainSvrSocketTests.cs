/*
 * Drives MainSvrSocket over loopback against a TcpListener that the test owns, playing the server
 * side itself. A shared helper accepts the link, checks the bytes Write sends and replies with
 * stray bytes ahead of one framed record. It then expects two queued entries, and bConnection to
 * clear after Close. The helper runs on a fresh connection and again after startOpen, once the
 * listener was stopped and restarted on the same port.
 */
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SocketMainCtrl;
using Xunit;

namespace FIPProg.Tests
{
    /// <summary>
    /// MainSvrSocket as ModuleCommunication uses it, against a listener that the test runs itself.
    /// </summary>
    public class MainSvrSocketTests
    {
        private static readonly byte[] Request = { 0x02, 0x0E, 0x30, 0x30, 0x52, 0x43, 0x4F, 0x4D, 0x03 };
        private const string Record = "00ZSTART20261213120000,101,0,L1,84,";

        /// <summary>
        /// Port 0 lets the system pick a free port, which PortOf reads back.
        /// </summary>
        private static TcpListener Listen(int iPort)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, iPort);
            listener.Start();
            return listener;
        }

        private static int PortOf(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Accepts the client's link, checks the request that Write sends, answers with stray bytes
        /// and one framed record, checks what the client queued, then closes the client.
        /// </summary>
        private static void AssertRequestAnswered(TcpListener listener, MainSvrSocket sck)
        {
            try
            {
                // The constructor is expected to have connected already; the link waits in the
                // listener's backlog until accepted.
                Assert.True(sck.bConnection);
                using (TcpClient server = listener.AcceptTcpClient())
                {
                    NetworkStream ns = server.GetStream();
                    sck.Write("");
                    byte[] buffer = new byte[64];
                    // The pause lets the whole request arrive, so one Read returns it all for the
                    // byte-for-byte comparison.
                    Thread.Sleep(200);
                    Assert.Equal(Request, buffer.Take(ns.Read(buffer, 0, buffer.Length)).ToArray());

                    // 0x41 0x42 come before any 0x02, so they belong to no frame and must not show
                    // up in the queue.
                    byte[] reply = new byte[] { 0x41, 0x42, 0x02 }.Concat(Encoding.ASCII.GetBytes(Record)).Concat(new byte[] { 0x03 }).ToArray();
                    ns.Write(reply, 0, reply.Length);
                    Stopwatch watch = Stopwatch.StartNew();
                    // Polls for at most 5 s until two entries appear, rather than expecting the
                    // reply to be queued at once.
                    while (sck.receiveData.Count < 2 && watch.ElapsedMilliseconds < 5000)
                    {
                        Thread.Sleep(50);
                    }
                    Assert.Equal(2, sck.receiveData.Count);
                    // A "start" entry comes first, then the record without 0x02 and 0x03 but
                    // ending in CRLF.
                    Assert.Equal("start", sck.receiveData.Dequeue());
                    Assert.Equal(Record + "\r\n", sck.receiveData.Dequeue());

                    sck.Close();
                    Assert.False(sck.bConnection);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectsSendsRequestQueuesReplyAndCloses()
        {
            TcpListener listener = Listen(0);
            AssertRequestAnswered(listener, new MainSvrSocket("MainServer", "127.0.0.1", PortOf(listener)));
        }

        [Fact]
        public void ReconnectsWithStartOpenAfterServerWentAway()
        {
            TcpListener listener = Listen(0);
            int iPort = PortOf(listener);
            MainSvrSocket sck = new MainSvrSocket("MainServer", "127.0.0.1", iPort);
            // Closing the accepted link and stopping the listener takes the server away. The loop
            // then gives the socket up to 5 s to clear bConnection.
            listener.AcceptTcpClient().Close();
            listener.Stop();
            Stopwatch watch = Stopwatch.StartNew();
            while (sck.bConnection && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
            Assert.False(sck.bConnection);

            // The same port is needed because the socket was built with it; startOpen must connect
            // again before the helper accepts.
            listener = Listen(iPort);
            sck.startOpen();
            AssertRequestAnswered(listener, sck);
        }

        [Fact]
        public void PortWithNoListenerLeavesItUnconnected()
        {
            TcpListener listener = Listen(0);
            int iPort = PortOf(listener);
            // The stopped listener leaves a port with nothing behind it. Building the socket there
            // must not throw and must leave bConnection false.
            listener.Stop();

            MainSvrSocket sck = new MainSvrSocket("MainServer", "127.0.0.1", iPort);
            Assert.False(sck.bConnection);
        }
    }
}
