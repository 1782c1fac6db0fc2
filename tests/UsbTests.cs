/*
 * Runs the library over USB with Usb(true) before each test: device discovery, selection by index
 * or port, replies spanning several packets, Ethernet parameters set over USB, and streaming both
 * ways through the static calls. A stopped Board must turn a read into a false return, and the
 * finally restarts it for the tests that follow.
 */
using System.IO;
using sysaLia;
using Xunit;
using static Tests.TestBoard;

namespace Tests
{
    /// <summary>The library's own USB code, through the CyUSB stand-in.</summary>
    public class UsbTests
    {
        public UsbTests()
        {
            Usb(true);
            Assert.NotNull(Board);
        }

        [Fact]
        public void Boards_are_found_only_when_plugged_in()
        {
            byte[] ports;
            Assert.True(zaldeRel.ctrl_findDeltaboardUSBDevices(out ports, false));
            // With one board plugged in, discovery reports the single port 1; after Usb(false) it
            // still succeeds but returns an empty array, and opening usb fails.
            Assert.Equal(new byte[] { 1 }, ports);
            Usb(false);
            Assert.True(zaldeRel.ctrl_findDeltaboardUSBDevices(out ports, false));
            Assert.Empty(ports);
            Assert.False(new zaldeRel("usb", false).OpenInterface());
        }

        [Fact]
        public void Selectors_pick_the_board_by_index_or_address()
        {
            // usb followed by a digit picks by index from zero, and usb_port followed by a number
            // picks by port; with the only board at port 1, usb0 and usb_port1 reach it, usb1 and
            // usb_port7 do not.
            Assert.True(zaldeRel.ctrl_heartbeat("usb0", "ctrl", false));
            Assert.True(zaldeRel.ctrl_heartbeat("usb_port1", "ctrl", false));
            Assert.False(zaldeRel.ctrl_heartbeat("usb1", "ctrl", false));
            Assert.False(zaldeRel.ctrl_heartbeat("usb_port7", "ctrl", false));
        }

        [Fact]
        public void Replies_longer_than_a_packet_come_back_whole()
        {
            // The 3001 bytes echoed by conn must return whole and in order, so the reply is
            // assembled from more than one packet.
            byte[] feedback, attachment = Bytes(3001);
            zaldeRel z = new zaldeRel("usb", false);
            Assert.True(z.OpenInterface());
            Assert.True(z.ctrl_sendCommand("conn", 0x33, attachment, out feedback));
            Assert.Equal(attachment, feedback);

            string mac, ip, subnet, gateway;
            Assert.True(z.ctrl_saveEthernetParameter("0a:0b:0c:0d:0e:0f", "10.1.2.3", "255.0.0.0", "10.0.0.9"));
            // The static load over usb reads back what the open instance saved, in the same
            // formats as over Ethernet.
            Assert.True(zaldeRel.ctrl_loadEthernetParameter("usb", out mac, out ip, out subnet, out gateway, false));
            Assert.Equal(new[] { "0a:0b:0c:0d:0e:0f", "10.1.2.3", "255.0.0.0", "10.0.0.9" }, new[] { mac, ip, subnet, gateway });
            Assert.True(z.CloseInterface());
        }

        [Fact]
        public void Stream_in_by_size_and_time()
        {
            byte[] samples;
            Assert.True(zaldeRel.stream_readData_array("usb", 2048, out samples, false));
            Assert.InRange((short)(samples[0] << 8 | samples[1]), 290, 310);
            string file = Path.GetTempFileName();
            Assert.True(zaldeRel.stream_readData_size("usb", 100000, file, false));
            Assert.Equal(100000, new FileInfo(file).Length);
            Assert.True(zaldeRel.stream_readData_ms("usb", 200, file, false));
            Assert.True(new FileInfo(file).Length > 0);
            Board.Stop();
            try
            {
                Assert.False(Within(() => zaldeRel.stream_readData_array("usb", 2048, out samples, false)));
            }
            finally
            {
                Board.Start();
            }
        }

        [Fact]
        public void Stream_out_sends_every_byte()
        {
            Assert.True(zaldeRel.stream_writeData_array("usb", 50000, Bytes(50000), false));
            Assert.Equal(50000, WaitReceived(50000));
            Assert.True(zaldeRel.stream_writeData_ms("usb", 5000, TempFile(Bytes(40000)), false));
            Assert.Equal(40000, WaitReceived(40000));
        }
    }
}
