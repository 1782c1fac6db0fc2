/*
 * Drives zaldeRel against the board at Ip, calling each instance method and then its static twin,
 * which takes the interface name first and false last. Every test begins with Usb(false), under
 * which USB discovery finds nothing, and needs a non-null Board. Refusals are checked as false
 * returns, not exceptions: unknown targets, malformed parameters, missing files, closed or
 * unreachable links and streams over COM.
 */
using System.IO;
using System.Threading;
using sysaLia;
using Xunit;
using static Tests.TestBoard;

namespace Tests
{
    /// <summary>What the board library does over Ethernet, each as the instance and the static call.</summary>
    public class LibraryTests
    {
        public LibraryTests()
        {
            Usb(false);
            Assert.NotNull(Board);
        }

        /// <summary>
        /// Returns an instance whose interface is already open, failing the test otherwise; name
        /// defaults to Ip, and callers never close it.
        /// </summary>
        static zaldeRel Open(string name = Ip)
        {
            zaldeRel z = new zaldeRel(name, false);
            Assert.True(z.OpenInterface());
            return z;
        }

        [Fact]
        public void Heartbeat_needs_an_open_interface_and_a_known_target()
        {
            // A new instance refuses commands until OpenInterface succeeds and again after
            // CloseInterface, so the heartbeat follows the open state.
            zaldeRel z = new zaldeRel(Ip, false);
            Assert.False(z.ctrl_heartbeat("ctrl"));
            Assert.True(z.OpenInterface());
            Assert.True(z.ctrl_heartbeat("ctrl"));
            // fpga is refused as a target where ctrl and user pass, and names are case-sensitive,
            // so User fails.
            Assert.False(z.ctrl_heartbeat("fpga"));
            Assert.True(z.CloseInterface());
            Assert.False(z.ctrl_heartbeat("ctrl"));
            Assert.True(zaldeRel.ctrl_heartbeat(Ip, "user", false));
            Assert.False(zaldeRel.ctrl_heartbeat(Ip, "User", false));
        }

        [Fact]
        public void Debug_IOs_refuse_either_top_bit()
        {
            zaldeRel z = Open();
            // 0x3F is accepted, while 0x40 sets bit 6 and 0x80 sets bit 7, and either of those
            // makes the call return false.
            Assert.True(z.ctrl_setDebugIOs(0x3F));
            Assert.False(z.ctrl_setDebugIOs(0x40));
            Assert.True(zaldeRel.ctrl_setDebugIOs(Ip, 0x01, false));
            Assert.False(zaldeRel.ctrl_setDebugIOs(Ip, 0x80, false));
        }

        [Fact]
        public void UART_is_routed_to_a_known_target()
        {
            Assert.True(Open().ctrl_route_UART("user"));
            Assert.True(zaldeRel.ctrl_route_UART(Ip, "ctrl", false));
            Assert.False(zaldeRel.ctrl_route_UART(Ip, "usb", false));
        }

        [Fact]
        public void Ethernet_parameters_saved_come_back_loaded()
        {
            string mac, ip, subnet, gateway;
            zaldeRel z = Open();
            // The MAC goes in with mixed case and must come back lower-cased, each pair still two
            // digits, while the addresses return exactly as given.
            Assert.True(z.ctrl_saveEthernetParameter("AA:bb:0c:dd:ee:0f", "10.0.0.2", "255.255.255.0", "10.0.0.1"));
            Assert.True(zaldeRel.ctrl_loadEthernetParameter(Ip, out mac, out ip, out subnet, out gateway, false));
            Assert.Equal(new[] { "aa:bb:0c:dd:ee:0f", "10.0.0.2", "255.255.255.0", "10.0.0.1" }, new[] { mac, ip, subnet, gateway });

            Assert.True(zaldeRel.ctrl_saveEthernetParameter(Ip, "01:02:03:04:05:06", "192.0.2.7", "255.255.0.0", "192.0.2.1", false));
            Assert.True(z.ctrl_loadEthernetParameter(out mac, out ip, out subnet, out gateway));
            Assert.Equal(new[] { "01:02:03:04:05:06", "192.0.2.7", "255.255.0.0", "192.0.2.1" }, new[] { mac, ip, subnet, gateway });
        }

        [Fact]
        public void Ethernet_parameters_in_a_wrong_format_are_refused()
        {
            zaldeRel z = Open();
            // Refused: a MAC with five or seven groups, an octet of 256, an IP with a single part
            // and a non-hex digit in the MAC.
            Assert.False(z.ctrl_saveEthernetParameter("01:02:03:04:05", "10.0.0.2", "255.255.255.0", "10.0.0.1"));
            Assert.False(z.ctrl_saveEthernetParameter("01:02:03:04:05:06:07", "10.0.0.2", "255.255.255.0", "10.0.0.1"));
            Assert.False(z.ctrl_saveEthernetParameter("01:02:03:04:05:06", "10.0.0.256", "255.255.255.0", "10.0.0.1"));
            Assert.False(zaldeRel.ctrl_saveEthernetParameter(Ip, "01:02:03:04:05:06", "10", "255.255.255.0", "10.0.0.1", false));
            Assert.False(zaldeRel.ctrl_saveEthernetParameter(Ip, "0g:02:03:04:05:06", "10.0.0.2", "255.255.255.0", "10.0.0.1", false));
        }

        [Fact]
        public void A_saved_bitfile_reloads_and_an_empty_flash_does_not()
        {
            string file = TempFile(Bytes(5000));
            zaldeRel z = Open();
            Assert.True(z.ctrl_saveBitfile("user", file));
            Assert.True(z.ctrl_reloadBitfile("user"));
            // conn has nothing saved in this test, so its reload fails, while user and data_io
            // reload what was just saved.
            Assert.False(z.ctrl_reloadBitfile("conn"));
            Assert.True(zaldeRel.ctrl_saveBitfile(Ip, "data_io", file, false));
            Assert.True(zaldeRel.ctrl_reloadBitfile(Ip, "data_io", false));
            Assert.False(zaldeRel.ctrl_saveBitfile(Ip, "user", file + ".missing", false));
        }

        [Fact]
        public void A_bitfile_programs_an_FPGA_but_data_io_only_over_COM()
        {
            string file = TempFile(Bytes(3000));
            zaldeRel z = Open();
            Assert.True(z.ctrl_progBitfile("user", file));
            Assert.False(z.ctrl_progBitfile("data_io", file));
            Assert.True(zaldeRel.ctrl_progBitfile(Ip, "ctrl", file, false));
            Assert.False(zaldeRel.ctrl_progBitfile(Ip, "data_io", file, false));
        }

        [Fact]
        public void A_generic_command_returns_the_feedback()
        {
            byte[] feedback;
            // conn echoes the attachment back as feedback; a null attachment yields an empty array
            // rather than null, and board is not a target.
            Assert.True(Open().ctrl_sendCommand("conn", 0x55, new byte[] { 1, 2, 3 }, out feedback));
            Assert.Equal(new byte[] { 1, 2, 3 }, feedback);
            Assert.True(zaldeRel.ctrl_sendCommand(Ip, "user", 0x42, null, out feedback, false));
            Assert.Empty(feedback);
            Assert.False(zaldeRel.ctrl_sendCommand(Ip, "board", 0x42, null, out feedback, false));
        }

        [Fact]
        public void Continuous_receive_writes_a_growing_file_until_stopped()
        {
            string file = Path.GetTempFileName();
            zaldeRel z = Open();
            // Stop without a running read returns false, and a second start while one runs is
            // refused, so one continuous read runs at a time.
            Assert.False(z.stream_readData_stop());
            Assert.True(z.stream_readData_start(file));
            Assert.False(z.stream_readData_start(file));
            Thread.Sleep(300);
            Assert.True(z.stream_readData_stop());
            long before = -1, after = new FileInfo(file).Length;
            // Polls every 200 ms, up to 20 times, until two lengths in a row agree; before starts
            // at -1 so the loop always runs once.
            for (int i = 0; i < 20 && after != before; i++)
            {
                before = after;
                Thread.Sleep(200);
                after = new FileInfo(file).Length;
            }
            Assert.True(after > 0);
            Assert.Equal(before, after);
        }

        [Fact]
        public void Continuous_send_plays_the_file()
        {
            byte[] data = Bytes(100000);
            zaldeRel z = Open();
            Assert.True(z.stream_writeData_start(TempFile(data)));
            // WaitReceived must report exactly the file's 100000 bytes, and a second stop returns
            // false.
            Assert.Equal(data.Length, WaitReceived(data.Length));
            Assert.True(z.stream_writeData_stop());
            Assert.False(z.stream_writeData_stop());
        }

        [Fact]
        public void Receive_by_size_array_and_time()
        {
            byte[] samples;
            Assert.True(Open().stream_readData_array(4096, out samples));
            Assert.Equal(4096, samples.Length);
            // the first sample of the tone: I near 300, Q near 0
            Assert.InRange((short)(samples[0] << 8 | samples[1]), 290, 310);
            Assert.InRange((short)(samples[2] << 8 | samples[3]), -10, 10);

            string file = Path.GetTempFileName();
            // 10001 is not a multiple of four, yet the file must hold exactly that many bytes, so
            // size reads are not rounded to whole samples.
            Assert.True(zaldeRel.stream_readData_size(Ip, 10001, file, false));
            Assert.Equal(10001, new FileInfo(file).Length);
            Assert.True(Open().stream_readData_ms(200, file));
            Assert.True(new FileInfo(file).Length > 0);
            Assert.True(zaldeRel.stream_readData_array(Ip, 100, out samples, false));
            Assert.Equal(100, samples.Length);
        }

        [Fact]
        public void Send_by_size_array_and_time()
        {
            string file = TempFile(Bytes(7000));
            Assert.True(Open().stream_writeData_array(5000, Bytes(5000)));
            Assert.Equal(5000, WaitReceived(5000));
            Assert.True(zaldeRel.stream_writeData_size(Ip, 3000, file, false));
            Assert.Equal(3000, WaitReceived(3000));
            // The time-based send must deliver the 7000-byte file exactly once, and below, a count
            // of 5000 against a 10-byte array is refused.
            Assert.True(zaldeRel.stream_writeData_ms(Ip, 5000, file, false));
            Assert.Equal(7000, WaitReceived(7000));
            Assert.False(Open().stream_writeData_array(5000, new byte[10]));
            Assert.False(zaldeRel.stream_writeData_size(Ip, 3000, file + ".missing", false));
        }

        [Fact]
        public void A_board_that_goes_off_fails_commands_and_streams_and_is_reached_again()
        {
            byte[] samples;
            string file = Path.GetTempFileName();
            zaldeRel z = Open();
            Assert.True(z.ctrl_heartbeat("ctrl"));
            // A background thread stops Board after 300 ms, so the uint.MaxValue size read, which
            // cannot finish sooner, must fail once the board is gone.
            new Thread(() => { Thread.Sleep(300); Board.Stop(); }).Start();
            try
            {
                Assert.False(Within(() => zaldeRel.stream_readData_size(Ip, uint.MaxValue, file, false)));
                // Heartbeats, an instance read and a static write all fail; finally restarts Board
                // even when an assertion throws, so the same instance can reach it afterwards.
                for (int i = 0; i < 3; i++)
                    Assert.False(Within(() => z.ctrl_heartbeat("ctrl")));
                Assert.False(z.stream_readData_array(100, out samples));
                Assert.False(zaldeRel.stream_writeData_array(Ip, 100, new byte[100], false));
            }
            finally
            {
                Board.Start();
                File.Delete(file);
            }
            Assert.True(z.ctrl_heartbeat("ctrl"));
        }

        [Fact]
        public void Streams_over_COM_are_refused()
        {
            byte[] samples;
            // COM9 cannot be opened here, and every stream call on a COM name returns false.
            zaldeRel z = new zaldeRel("COM9", false);
            Assert.False(z.OpenInterface());
            Assert.False(z.stream_readData_start("x.bin"));
            Assert.False(zaldeRel.stream_readData_array("COM9", 16, out samples, false));
            Assert.False(zaldeRel.stream_writeData_ms("COM9", 10, "x.bin", false));
        }
    }
}
