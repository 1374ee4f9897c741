/*
 * Stand-in for the CRI box: a controller that bridges CAN over TCP for the modules behind it.
 * It listens on 127.0.0.1 (port 3920 unless given another), speaks the CRI framing
 * "CRISTART n <command> CRIEND", answers every ALIVEJOG with a status message and hands each
 * "CANBridge Msg" frame to one simulated module (SimulatedModule), whose frames go back as
 * "CANBridge Msg" frames. A serial port, when named, receives the module's burst-mode samples.
 *
 *   mono CriBox.exe [port [burst serial port]]
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CriBox
{
    public class CriBox
    {
        private readonly TcpListener listener;
        private volatile bool running;
        private int sendCnt;

        public SimulatedModule Module { get; }

        public CriBox(int port = 3920, string burstPort = null)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            Module = new SimulatedModule(burstPort);
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 3920;
            CriBox box = new CriBox(port, args.Length > 1 ? args[1] : null);
            box.Start();
            Console.WriteLine("CRI box stand-in listening on 127.0.0.1:{0}; Ctrl+C ends it", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            running = true;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            running = false;
            listener.Stop();
        }

        private void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                object sendLock = new object();
                Action<string> send = cmd =>
                {
                    byte[] bytes = Encoding.ASCII.GetBytes("CRISTART " + Interlocked.Increment(ref sendCnt) + " " + cmd + " CRIEND");
                    lock (sendLock)
                    {
                        try
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                        catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                        {
                            // the host closed the connection; the module may still be sending
                        }
                    }
                };
                Action<int, byte[]> sendCan = (id, data) =>
                    send("CANBridge Msg ID " + id + " Len " + data.Length + " Data " + string.Join(" ", Pad(data)) +
                         " 0 0 0 " + DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

                Module.Sink = sendCan;
                StringBuilder received = new StringBuilder();
                byte[] buffer = new byte[4096];
                try
                {
                    int n;
                    while (running && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        received.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        string text = received.ToString();
                        int end;
                        while ((end = text.IndexOf("CRIEND", StringComparison.Ordinal)) >= 0)
                        {
                            int start = text.IndexOf("CRISTART", StringComparison.Ordinal);
                            if (start >= 0 && start < end)
                            {
                                Handle(text.Substring(start, end - start).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), send);
                            }
                            text = text.Substring(end + 6);
                        }
                        received.Clear().Append(text);
                    }
                }
                catch (Exception e) when (e is System.IO.IOException || e is ObjectDisposedException)
                {
                    // the host closed the connection
                }
                if (Module.Sink == sendCan) Module.Sink = null;
            }
        }

        private void Handle(string[] tok, Action<string> send)
        {
            // tok: CRISTART n <command...>
            if (tok.Length < 3) return;
            if (tok[2] == "ALIVEJOG")
            {
                send("STATUS Bridge");
            }
            else if (tok.Length >= 4 && tok[2] == "CMD" && tok[3] == "GetActive")
            {
                send("CMD Active true");
            }
            else if (tok.Length >= 17 && tok[2] == "CANBridge" && tok[3] == "Msg")
            {
                int id = int.Parse(tok[5]);
                int len = int.Parse(tok[7]);
                byte[] data = new byte[len];
                for (int i = 0; i < len; i++)
                    data[i] = byte.Parse(tok[9 + i]);
                Module.Receive(id, data);
            }
        }

        private static byte[] Pad(byte[] data)
        {
            byte[] padded = new byte[8];
            Array.Copy(data, padded, Math.Min(8, data.Length));
            return padded;
        }
    }
}
