/*
 * Drives the app end to end from a simulated balance board. Each test feeds load samples to a
 * Board started beside the booted program, waits until the app's QTCommunication link reports the
 * new load, and checks what Movement derives from it. WaitForLoad keys on plate [1,0], so
 * successive samples in one test must differ there. Board also keeps the last status the app sends
 * back, whose third value holds the device mode.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BoardService;
using Control;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BoardTests : EngineTest
    {
        private readonly Board _board = new Board();

        /// <summary>
        /// The board starts before the program boots, and the wait of up to 5 s for
        /// LocationPointer.movement means every test begins with Movement in place.
        /// </summary>
        public BoardTests()
        {
            _board.Start();
            Example.Program.Boot();
            Engine.RunUntil(() => LocationPointer.movement != null, 5f);
        }

        public override void Dispose()
        {
            base.Dispose();
            _board.Dispose();
        }

        /// <summary>
        /// Loads go in the order [0,0], [1,0], [0,1], [1,1]: the second is read back by WaitForLoad
        /// as rawForce[1,0], and the fourth shows up as force[1,1].
        /// </summary>
        private static BoardSample Sample(float f00, float f10, float f01, float f11) =>
            new BoardSample { loads = new[] { f00, f10, f01, f11 } };

        /// <summary>Runs frames until the board link holds that load on plate [1,0], then one frame more for Movement.</summary>
        private static void WaitForLoad(float f10)
        {
            Assert.True(Engine.RunUntil(() => LocationPointer.qTCommunication.rawForce[1, 0] == f10, 5f));
            Engine.Step();
        }

        [Fact]
        public void LoadOnTheRightGivesForcesAndAPositionOnTheRightAndTiltGivesTheAngles()
        {
            // The second and fourth plates carry 440 of 800, so centred x = 0.404 * 440 / 800 -
            // 0.202 = 0.0202. The third and fourth carry exactly half, so y stays 0, and x / 0.065
            // gives the normalized x.
            _board.SetSamples(new BoardSample { angleX = 3f, angleY = -2f, loads = new[] { 180f, 220f, 180f, 220f }, serial = 4321f });
            WaitForLoad(220f);

            QTCommunication link = LocationPointer.qTCommunication;
            Movement movement = LocationPointer.movement;
            Assert.Equal(3f, link.angleX);
            Assert.Equal(4321, link.serialNumber);
            Assert.True(link.presentPlate);
            Assert.Equal(220f, movement.force[1, 1]);
            Assert.Equal(800f, movement.sumForce);
            Assert.Equal(0.0202f, movement.centeredPosition.x, 4);
            Assert.Equal(0f, movement.centeredPosition.y, 4);
            Assert.Equal(0.0202f / 0.065f, movement.normalizedPosition.x, 3);
            Assert.Equal((float)DeviceMode.Force, _board.LastStatus[2]);

            // In Tilt the position comes from the board's angles: the test expects angleX shifted
            // by 0.52 and angleY by -0.77, with normalized x saturating at 1 and y = -2.77 /
            // 2.857.
            movement.deviceMode = DeviceMode.Tilt;
            Engine.Step();
            Assert.Equal(3f + 0.52f, movement.centeredPosition.x, 4);
            Assert.Equal(-2f - 0.77f, movement.centeredPosition.y, 4);
            Assert.Equal(-2.77f / 2.857f, movement.normalizedPosition.y, 3);
            Assert.Equal(1f, movement.normalizedPosition.x);
            // The status the board receives follows the mode change only later, hence the wait of
            // up to 2 s.
            Assert.True(Engine.RunUntil(() => _board.LastStatus[2] == (float)DeviceMode.Tilt, 2f));
        }

        [Fact]
        public void TandemTurnsThePositionByFortyFiveDegreesAboutThePlateCentre()
        {
            LocationPointer.movement.deviceMode = DeviceMode.Tandem;
            _board.SetSamples(Sample(200f, 200f, 200f, 200f));
            WaitForLoad(200f);
            Assert.Equal(0f, LocationPointer.movement.centeredPosition.x, 4);
            Assert.Equal(0f, LocationPointer.movement.normalizedPosition.y, 4);

            _board.SetSamples(Sample(100f, 300f, 100f, 300f));
            WaitForLoad(300f);
            // Loads 100, 300, 100, 300 give ml = 0.404 * 600 / 800 - 0.202 = 0.101 and ap = 0.404
            // * 400 / 800 - 0.202 = 0, so after the 45 degree turn x and y are both about 0.0714.
            float ml = 0.404f * 600f / 800f - 0.202f, ap = 0.404f * 400f / 800f - 0.202f, c = Mathf.Cos(Mathf.PI / 4f);
            Assert.Equal(c * ml - c * ap, LocationPointer.movement.centeredPosition.x, 4);
            Assert.Equal(c * ml + c * ap, LocationPointer.movement.centeredPosition.y, 4);
        }

        [Fact]
        public void PacketWithoutTheMarkerIsIgnored()
        {
            _board.SetSamples(Sample(10f, 20f, 30f, 40f));
            WaitForLoad(20f);
            _board.Dispose();

            // Index 17 of the packet holds the marker; with it zeroed, the loads of 90 must not
            // replace the last accepted 20.
            float[] packet = Board.Packet(Sample(90f, 90f, 90f, 90f), 1);
            packet[17] = 0f;
            // Floats go out as their raw bytes, 4 per value, in the machine's byte order.
            byte[] bytes = new byte[packet.Length * 4];
            System.Buffer.BlockCopy(packet, 0, bytes, 0, bytes.Length);
            using (UdpClient client = new UdpClient())
            {
                for (int i = 0; i < 5; i++) client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, Board.AppPort));
            }
            Thread.Sleep(100);

            Assert.Equal(20f, LocationPointer.qTCommunication.rawForce[1, 0]);
        }

        [Fact]
        public void BatteryIsClampedAndAnRssiOutOfRangeIsNotStored()
        {
            // Each step uses a new load on [1,0] (150, then 151) so WaitForLoad can tell the
            // packet arrived. A battery of 150 is stored as 100 and -5 as 0, while an RSSI of 300
            // is rejected and 120 stays.
            _board.SetSamples(new BoardSample { loads = new[] { 1f, 150f, 1f, 1f }, battery = 150f, rssi = 120f });
            WaitForLoad(150f);
            Assert.Equal(100f, LocationPointer.qTCommunication.sensorStatus.batteryStatus);
            Assert.Equal(120f, LocationPointer.qTCommunication.sensorStatus.rssiStatus);

            _board.SetSamples(new BoardSample { loads = new[] { 1f, 151f, 1f, 1f }, battery = -5f, rssi = 300f });
            WaitForLoad(151f);
            Assert.Equal(0f, LocationPointer.qTCommunication.sensorStatus.batteryStatus);
            Assert.Equal(120f, LocationPointer.qTCommunication.sensorStatus.rssiStatus);
        }

        [Fact]
        public void EmptyBoardCentresThePosition()
        {
            // Loads summing to 9 are expected to leave the position centred and sumForce at
            // 0.0004, not 9.
            _board.SetSamples(Sample(2f, 3f, 2f, 2f));
            WaitForLoad(3f);

            Assert.Equal(0f, LocationPointer.movement.centeredPosition.x, 5);
            Assert.Equal(0f, LocationPointer.movement.centeredPosition.y, 5);
            Assert.Equal(0.0004f, LocationPointer.movement.sumForce);
        }
    }
}
