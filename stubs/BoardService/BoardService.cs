// Stand-in for the balance board's local service. It speaks the app's loopback UDP protocol: every
// ~10 ms it sends an 18-float packet (index 17 = 3) to 127.0.0.1:65420, and it reads the app's
// 6-float status packets on 127.0.0.1:65422. The samples come from a small CSV replayed in a loop;
// with no file, a person stands still in the middle of the board.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BoardService
{
    /// <summary>One reading of the board: the angles, the four plate loads and the plate's status.</summary>
    public class BoardSample
    {
        public float angleX;
        public float angleY;
        /// <summary>Plate loads in the packet's order: [0,0], [1,0], [0,1], [1,1] (N).</summary>
        public float[] loads = { 171.5f, 171.5f, 171.5f, 171.5f };
        public float battery = 80f;
        public float rssi = 200f;
        public bool present = true;
        public float serial = 12345f;

        /// <summary>A CSV line: angleX, angleY, four loads, then optionally battery, RSSI, presence (0/1) and serial.</summary>
        public static BoardSample Parse(string line)
        {
            string[] parts = line.Split(',');
            float Value(int i) => float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            BoardSample sample = new BoardSample
            {
                angleX = Value(0),
                angleY = Value(1),
                loads = new[] { Value(2), Value(3), Value(4), Value(5) }
            };
            if (parts.Length > 6) sample.battery = Value(6);
            if (parts.Length > 7) sample.rssi = Value(7);
            if (parts.Length > 8) sample.present = Value(8) > 0;
            if (parts.Length > 9) sample.serial = Value(9);
            return sample;
        }
    }

    public class Board : IDisposable
    {
        public const int AppPort = 65420;
        public const int StatusPort = 65422;

        private readonly object _gate = new object();
        private List<BoardSample> _samples;
        private UdpClient _sender;
        private UdpClient _receiver;
        private Thread _sendThread;
        private Thread _receiveThread;
        private volatile bool _running;
        private int _counter;
        private float[] _lastStatus;

        public Board(IEnumerable<BoardSample> samples = null)
        {
            _samples = samples != null ? new List<BoardSample>(samples) : new List<BoardSample> { new BoardSample() };
        }

        public static Board FromCsv(string path)
        {
            List<BoardSample> samples = new List<BoardSample>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#")) samples.Add(BoardSample.Parse(line));
            }
            return new Board(samples);
        }

        /// <summary>The last status packet the app sent: [6, status, mode, offsetX, offsetY, 3].</summary>
        public float[] LastStatus
        {
            get { lock (_gate) return _lastStatus; }
        }

        /// <summary>Replaces what the board replays.</summary>
        public void SetSamples(params BoardSample[] samples)
        {
            lock (_gate) _samples = new List<BoardSample>(samples);
        }

        public void Start()
        {
            _running = true;
            _sender = new UdpClient();
            _receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, StatusPort));
            _sendThread = new Thread(SendLoop) { IsBackground = true };
            _receiveThread = new Thread(ReceiveLoop) { IsBackground = true };
            _sendThread.Start();
            _receiveThread.Start();
        }

        public void Dispose()
        {
            _running = false;
            _receiver?.Close();
            _sendThread?.Join();
            _sender?.Close();
        }

        /// <summary>The 18 floats of one packet.</summary>
        public static float[] Packet(BoardSample s, int counter)
        {
            return new float[]
            {
                18, s.angleX, s.angleY, s.loads[0], s.loads[1], s.loads[2], s.loads[3],
                s.battery, s.rssi, counter, counter, s.present ? 1 : 0, 1, 1, s.serial, 0, 0, 3
            };
        }

        private void SendLoop()
        {
            IPEndPoint app = new IPEndPoint(IPAddress.Loopback, AppPort);
            int index = 0;
            while (_running)
            {
                BoardSample sample;
                lock (_gate)
                {
                    sample = _samples[index % _samples.Count];
                }
                index++;
                float[] packet = Packet(sample, ++_counter);
                byte[] bytes = new byte[packet.Length * 4];
                Buffer.BlockCopy(packet, 0, bytes, 0, bytes.Length);
                try
                {
                    _sender.Send(bytes, bytes.Length, app);
                }
                catch (SocketException)
                {
                    // Nobody listening yet.
                }
                Thread.Sleep(10);
            }
        }

        private void ReceiveLoop()
        {
            IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            while (_running)
            {
                try
                {
                    byte[] bytes = _receiver.Receive(ref remote);
                    float[] status = new float[bytes.Length / 4];
                    Buffer.BlockCopy(bytes, 0, status, 0, status.Length * 4);
                    lock (_gate) _lastStatus = status;
                }
                catch (Exception) when (!_running)
                {
                    return;
                }
                catch (SocketException)
                {
                }
            }
        }

        public static void Main(string[] args)
        {
            using (Board board = args.Length > 0 ? FromCsv(args[0]) : new Board())
            {
                board.Start();
                Console.WriteLine("Board stand-in sending to 127.0.0.1:" + AppPort + ", reading status on " + StatusPort + ". Ctrl+C stops.");
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
