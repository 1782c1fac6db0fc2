using System;
using System.Threading;
using BoardStandIn;
using Xunit;

// The board's two TCP ports are fixed, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The one board stand-in that every test talks to, started on first use.</summary>
    static class TestBoard
    {
        public const string Ip = "127.0.0.1";
        static readonly Lazy<Board> board = new Lazy<Board>(() => { var b = new Board(); b.Start(); return b; });

        public static Board Board { get { return board.Value; } }

        /// <summary>Plugs the USB board in (the CyUSB stand-in reaches this machine) or out.</summary>
        public static void Usb(bool plugged)
        {
            Environment.SetEnvironmentVariable("USB_BOARD_HOST", plugged ? Ip : null);
        }

        /// <summary>Waits until the board's last ended stream connection brought this many bytes.</summary>
        public static long WaitReceived(long expected)
        {
            for (int i = 0; i < 100 && Board.Received != expected; i++)
                Thread.Sleep(20);
            return Board.Received;
        }

        /// <summary>Runs a call that must end within 5 s and returns its result.</summary>
        public static bool Within(Func<bool> call)
        {
            bool result = true;
            Thread thread = new Thread(() => result = call()) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(5000), "the call hangs");
            return result;
        }

        public static string TempFile(byte[] content)
        {
            string path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(path, content);
            return path;
        }

        public static byte[] Bytes(int length)
        {
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }
    }
}
