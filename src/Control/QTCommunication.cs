using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Control
{
    /// <summary>
    /// Exchanges float packets with a local board service over loopback UDP. It receives on
    /// PortReceive, and sends a status packet on PortSend about every 10 ms.
    /// </summary>
    public class QTCommunication : MonoBehaviour
    {
        // ------------------------------------------
        // RECEIVE VARIABLES
        // ------------------------------------------

        private const int PortReceive = 65420;   // Local port
        private const int NumReceiveFloats = 18; // Floats to receive
        private Thread _UDPThreadReceive;   // Receive thread
        private Socket _receivingSocket;    // UDP socket

        /// <summary>
        /// Gets or sets the angleX value.
        /// </summary>
        /// <value>
        /// float from 0 to 1
        /// </value>
        [HideInInspector]
        public float angleX { get; set; } = -1;

        /// <summary>
        /// Gets or sets the angleY value.
        /// </summary>
        /// <value>
        /// float from 0 to 1
        /// </value>
        [HideInInspector]
        public float angleY { get; set; } = -1;

        /// <summary>
        /// Gets or sets the raw force matrix (Unpressurized yet {eg. sensor values dissorted by board displacement}).
        /// </summary>
        /// <value>
        /// A float matrix of 4 values [0,0] [1,0] [0,1] [1,1]
        /// </value>
        [HideInInspector]
        public float[,] rawForce { get; set; } = new float[,] { { -1, -1 }, { -1, -1 } };

        [HideInInspector]
        public int counterReceiver { get; set; }

        [HideInInspector]
        public int counterPlate { get; set; }

        [HideInInspector]
        public bool presentPlate { get; set; }

        [HideInInspector]
        public bool presentReceiver { get; set; }

        [HideInInspector]
        public bool wirelessMode { get; set; }

        [NonSerialized]
        public int receiverConnection = 0;

        [HideInInspector]
        public int serialNumber { get; set; }

        [NonSerialized]
        public SensorStatus sensorStatus = new SensorStatus(0,0);

        private bool _isRunningReceive = true;


        // ------------------------------------------
        // SEND VARIABLES
        // ------------------------------------------

        private const int PortSend = 65422;      // Local port
        private const int NumSendFloats = 6;     // Floats to send
        private Thread _UDPThreadSend;      // Send thread
        private UdpClient _sendingSocket;   // UDP client

        private bool _isRunningSend = true;

        [NonSerialized]
        public float unityStatus = 1f;

        [NonSerialized]
        public DeviceMode deviceMode;

        private void Awake()
        {
            deviceMode = DeviceMode.Force;
            LocationPointer.qTCommunication = this;
        }

        // Use this for initialization
        void Start()
        {
            // Initialize receiving thread
            try
            {
                // Background threads do not keep the process alive on exit.
                _UDPThreadReceive = new Thread(new ThreadStart(StartReceive));
                _UDPThreadReceive.IsBackground = true;
                _UDPThreadReceive.Start();
                _isRunningReceive = true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }


            // Initialize sending thread
            try
            {
                _UDPThreadSend = new Thread(new ThreadStart(StartSend));
                _UDPThreadSend.IsBackground = true;
                _UDPThreadSend.Start();
                _isRunningSend = true;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // Listener thread for UDP receiving
        private void StartReceive()
        {
            // 72 bytes is 18 floats of 4 bytes, the size of one packet.
            byte[] data = new byte[72];

            // Create receiver socket
            IPEndPoint ip = new IPEndPoint(IPAddress.Parse("127.0.0.1"), PortReceive);
            _receivingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // Try to bind. If not continue
            try
            {
                _receivingSocket.Bind(ip);

                // Dummy remote IP used as it is requested for the receive function. Not usefull
                EndPoint remote = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 0);
                
                // Loop for reading data
                try
                {
                    ReadData(ref data, ref remote);
                }
                catch (ThreadAbortException)
                {
                    // Thread was aborted because somebody called Abort(), this may be due to scene unloading, etc...
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            catch (ThreadAbortException)
            {
                // Thread was aborted because somebody called Abort(), this may be due to scene unloading, etc...
            }
            catch (SocketException e)
            {
                // If Bind() fails, for example, if the port is already in use
                Debug.LogError(e.Message);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        // Read data cycle
        private void ReadData(ref byte[] data, ref EndPoint remote)
        {
            // Blocks until the first datagram arrives. That datagram is read but never decoded.
            _receivingSocket.ReceiveFrom(data, ref remote);
            while (_isRunningReceive)
            {
                Thread.Sleep(1);
                // A fresh buffer each pass, of which only the first 72 bytes are decoded. Shorter
                // packets leave the remaining floats at zero.
                data = new byte[1024];

                try
                {
                    if (_receivingSocket != null)
                    {
                        _receivingSocket.ReceiveFrom(data, ref remote);
                    }

                    // Convert bytes back to floats
                    float[] floatArray = new float[NumReceiveFloats];
                    for (int i = 0; i < floatArray.Length; i++)
                    {
                        // Float i is read from byte offset 4 * i in BitConverter's native byte
                        // order.
                        floatArray[i] = BitConverter.ToSingle(data, 4 * i);
                    }

                    // Process data received
                    if (floatArray[17] == 3)
                    {
                        // Only packets whose last float, index 17, equals 3 are stored.
                        StoreData(floatArray);
                    }
                }
                catch (ThreadAbortException)
                {
                    Debug.Log("Receiving thread was aborted.");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (_receivingSocket != null)
            {
               _receivingSocket.Close();
            }
        }

        // Sending thread
        private void StartSend()
        {
            // Create client socket
            _sendingSocket = new UdpClient();
            IPEndPoint remote = new IPEndPoint(IPAddress.Parse("127.0.0.1"), PortSend);

            // Cycle for sending data
            while (_isRunningSend)
            {
                // Sets the pace at about 10 ms plus the time the send takes.
                Thread.Sleep(10);
                byte[] data = GetByteDataArray();
                try
                {
                    if(_sendingSocket != null)
                    {
                        _sendingSocket.Send(data, data.Length, remote);
                    }
                }
                catch (ThreadAbortException)
                {
                    Debug.Log("Sending thread was aborted.");
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            if (_sendingSocket != null)
            {
                _sendingSocket.Close();
            }
        }

        private void CloseConnection()
        {
            _isRunningReceive = false;
            // The flag lets loops end on their own. Closing the socket interrupts a blocked
            // ReceiveFrom.
            _receivingSocket?.Close();

            _isRunningSend = false;
            _sendingSocket?.Close();
        }

        // Stop receiving thread if app exits and release sending socket
        private void OnApplicationQuit()
        {
            CloseConnection();
        }

        // Stop receiving thread if App closes/crashes (also Editor) and release sending socket
        private void OnDestroy()
        {
            CloseConnection();
        }


        //-------------------------------------------------
        //-------------------------------------------------
        // OTHER FUNCTIONS
        //-------------------------------------------------
        //-------------------------------------------------


        // Update received data (raw force) and calculate resulting angles
        private void StoreData(float[] data)
        {
            // Packet layout: 1-2 angles, 3-6 plates in order 00, 10, 01, 11, 7 battery, 8 RSSI,
            // 9-10 counters, 11-12 presence flags, 13 receiver connection, 14 serial number.
            // Indices 0, 15 and 16 are not read.
            angleX = data[1];
            angleY = data[2];
            rawForce[0, 0] = data[3];
            rawForce[1, 0] = data[4];
            rawForce[0, 1] = data[5];
            rawForce[1, 1] = data[6];

            // The cast truncates, so 87.9 becomes 87. The result is then clamped to 0..100.
            int batteryLevel = (int)data[7];

            if (batteryLevel > 100)
            {
                batteryLevel = 100;
            }
            else if (batteryLevel < 0)
            {
                batteryLevel = 0;
            }

            sensorStatus.batteryStatus = batteryLevel;

            if (EllevikMathf.IsValueAllowed(data[8], 0f, 255f))
            {
                sensorStatus.rssiStatus = (int)data[8];
            }
            counterPlate = (int)data[9];
            // The new counter is compared before counterReceiver is overwritten. wirelessMode is
            // true only when the counter rose since the previous stored packet.
            wirelessMode = (int)(data[10]) > counterReceiver;
            counterReceiver = (int)data[10];
            presentPlate = data[11] > 0;
            presentReceiver = data[12] > 0;

            if (EllevikMathf.IsValueAllowed(data[13],0f,1f))
            {
                receiverConnection = (int)data[13];
            }

            serialNumber = (int)data[14];
        }

        // Encapsulate data for sending
        private byte[] GetByteDataArray()
        {
            // 6 floats of 4 bytes each is 24 bytes.
            byte[] byteArray = new byte[NumSendFloats * 4];
            float[] floatArray = GetDataArray();

            // Convert floats to bytes
            for (int i = 0; i < floatArray.Length; i++)
            {
                byte[] floatBytes = BitConverter.GetBytes(floatArray[i]);
                for (int j = 0; j < 4; j++)
                {
                    byteArray[i * 4 + j] = floatBytes[j];
                }
            }
            return byteArray;
        }
        private float[] GetDataArray()
        {
            // deviceMode is sent as its enum number, so reordering DeviceMode changes what the
            // service receives.
            return new float[NumSendFloats]
            {
                       NumSendFloats, // Array lenght
                       unityStatus, // Unity Status (1 for On)
                       (int)deviceMode,      // Output mode
                       0,           // CoP Offset X
                       0,           // CoP Offset Y
                       3            // Extra Info
            };
        }
    }
}
