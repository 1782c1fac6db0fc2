// Stand-in for the board: the control unit with its flash, the FPGAs it programs, and the AD9364
// front end with its sample stream. It listens on 127.0.0.1: TCP 24943 for command frames (11-byte
// header, then the payload; the reply repeats the header with the command carried out, or 0x00
// when refused) and TCP 24942 for the raw stream. Flash is memory kept per (unit, flash id) while
// it runs. A stream connection that sends nothing within 20 ms is sent the I/Q samples of one tone
// at +bandwidth/8 from the last RF centre (4 bytes a sample: big-endian I, then Q); the bytes a
// connection sends are counted and printed when it ends. Stop switches it off: its ports close and
// every connection ends.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BoardStandIn {
    public class Board {
        public const int CommandPort = 24943;
        public const int StreamPort = 24942;
        const int EthernetAddress = 0x00540000;

        readonly Dictionary<int, byte[]> flash = new Dictionary<int, byte[]>();
        readonly List<IDisposable> sockets = new List<IDisposable>();
        double centre = 100e6, bandwidth = 10e6, gain = 10;

        /// <summary>Bytes that the last stream connection which sent any brought, once it ended.</summary>
        public long Received { get; private set; }

        public static void Main() {
            new Board().Start();
            Console.WriteLine("board stand-in: commands on 127.0.0.1:" + CommandPort + ", stream on 127.0.0.1:" + StreamPort);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start() {
            Listen(CommandPort, ServeCommands);
            Listen(StreamPort, ServeStream);
        }

        public void Stop() {
            lock (sockets) {
                foreach (IDisposable socket in sockets)
                    socket.Dispose();
                sockets.Clear();
            }
        }

        void Listen(int port, Action<TcpClient> serve) {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            lock (sockets)
                sockets.Add(listener.Server);
            new Thread(() => {
                try {
                    while (true) {
                        TcpClient client = listener.AcceptTcpClient();
                        lock (sockets)
                            sockets.Add(client);
                        new Thread(() => {
                            try {
                                serve(client);
                            } catch (Exception) {
                            }
                            lock (sockets)
                                sockets.Remove(client);
                        }) { IsBackground = true }.Start();
                    }
                } catch (Exception) {
                }
            }) { IsBackground = true }.Start();
        }

        void ServeCommands(TcpClient client) {
            using (client) {
                try {
                    NetworkStream s = client.GetStream();
                    while (true) {
                        byte[] head = ReadExactly(s, 11);
                        byte[] payload = head == null ? null : ReadExactly(s, BitConverter.ToInt32(head, 6));
                        if (payload == null)
                            return;
                        byte command = head[5];
                        byte[] answer;
                        lock (flash)
                            answer = Answer(head, payload, ref command);
                        byte[] reply = new byte[11 + answer.Length];
                        Array.Copy(head, reply, 5);
                        reply[5] = command;
                        BitConverter.GetBytes(answer.Length).CopyTo(reply, 6);
                        reply[10] = 0xBA;
                        answer.CopyTo(reply, 11);
                        s.Write(reply, 0, reply.Length);
                    }
                } catch (Exception) {
                }
            }
        }

        static byte[] ReadExactly(NetworkStream s, int length) {
            if (length < 0)
                return null;
            byte[] data = new byte[length];
            for (int n = 0, r; n < length; n += r)
                if ((r = s.Read(data, n, length - n)) == 0)
                    return null;
            return data;
        }

        /// <summary>
        /// Carries out one request and returns the reply payload; command is set to 0x00 when the
        /// unit refuses it.
        /// </summary>
        byte[] Answer(byte[] head, byte[] payload, ref byte command) {
            byte unit = head[1];
            byte[] none = new byte[0];
            if (head[0] != 0xAB || head[10] != 0xBA || head[2] != 0x02 || unit < 1 || unit > 4) {
                command = 0;
                return none;
            }
            if (command == 0xFF)
                return none;
            if (command == 0xFB && payload.Length >= 5) {
                byte[] data = new byte[payload.Length - 5];
                Array.Copy(payload, 5, data, 0, data.Length);
                WriteFlash(unit, payload[0], BitConverter.ToInt32(payload, 1), data);
                return none;
            }
            if (command == 0xFC && payload.Length >= 9)
                return ReadFlash(unit, payload[0], BitConverter.ToInt32(payload, 1), BitConverter.ToInt32(payload, 5));
            if (unit == 0x02 && command >= 0x01 && command <= 0x04 && payload.Length >= 1) {
                if (command == 0x01 && !flash.ContainsKey(unit << 8 | payload[0])) {
                    Console.WriteLine("ctrl: no bitfile in flash for unit " + payload[0]);
                    command = 0;
                    return none;
                }
                if (command == 0x01)
                    Console.WriteLine("ctrl: unit " + payload[0] + " programmed from flash (" + flash[unit << 8 | payload[0]].Length + " bytes)");
                if (command == 0x02)
                    Console.WriteLine("ctrl: unit " + payload[0] + " programmed with " + (payload.Length - 1) + " bytes");
                if (command == 0x03)
                    Console.WriteLine("ctrl: debug IOs set to 0x" + payload[0].ToString("X2"));
                if (command == 0x04)
                    Console.WriteLine("ctrl: UART routed to unit " + payload[0]);
                return none;
            }
            if (unit == 0x03 && command == 0x01) {
                byte[] p = ReadFlash(0x02, 0, EthernetAddress, 18);
                Console.WriteLine("data_io: Ethernet parameters reloaded, MAC " + BitConverter.ToString(p, 0, 6) + ", IP " + new IPAddress(new[] { p[6], p[7], p[8], p[9] }));
                return none;
            }
            if (unit == 0x01 && command == 0x01 && payload.Length >= 25) {
                centre = Math.Min(Math.Max(BitConverter.ToDouble(payload, 1), 70e6), 6000e6);
                bandwidth = Math.Min(Math.Max(BitConverter.ToDouble(payload, 9), 0.2e6), 56e6);
                gain = Math.Min(Math.Max(BitConverter.ToDouble(payload, 17), 0), 73);
                Console.WriteLine("AD9364: connector " + payload[0] + ", " + centre / 1e6 + " MHz, " + bandwidth / 1e6 + " MHz, " + gain + " dB; the stream's tone lies at " + (centre + bandwidth / 8) / 1e6 + " MHz");
                byte[] reached = new byte[24];
                BitConverter.GetBytes(centre).CopyTo(reached, 0);
                BitConverter.GetBytes(bandwidth).CopyTo(reached, 8);
                BitConverter.GetBytes(gain).CopyTo(reached, 16);
                return reached;
            }
            // any other command: the attachment comes back as feedback
            return payload;
        }

        void WriteFlash(byte unit, byte id, int address, byte[] data) {
            byte[] memory;
            flash.TryGetValue(unit << 8 | id, out memory);
            int size = Math.Max(memory == null ? 0 : memory.Length, address + data.Length);
            if (memory == null || memory.Length < size) {
                byte[] grown = new byte[size];
                for (int i = memory == null ? 0 : memory.Length; i < size; i++)
                    grown[i] = 0xFF;
                if (memory != null)
                    memory.CopyTo(grown, 0);
                memory = grown;
            }
            data.CopyTo(memory, address);
            flash[unit << 8 | id] = memory;
            Console.WriteLine("flash " + unit + "/" + id + ": " + data.Length + " bytes written at 0x" + address.ToString("X"));
        }

        byte[] ReadFlash(byte unit, byte id, int address, int length) {
            byte[] memory, data = new byte[length];
            flash.TryGetValue(unit << 8 | id, out memory);
            for (int i = 0; i < length; i++)
                data[i] = memory != null && address + i < memory.Length ? memory[address + i] : (byte)0xFF;
            return data;
        }

        void ServeStream(TcpClient client) {
            long received = 0;
            using (client) {
                if (!client.Client.Poll(20000, SelectMode.SelectRead))
                    new Thread(() => SendTone(client.GetStream(), ref received)) { IsBackground = true }.Start();
                try {
                    byte[] buffer = new byte[65536];
                    int n;
                    while ((n = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                        Interlocked.Add(ref received, n);
                } catch (Exception) {
                }
            }
            if (received > 0) {
                Console.WriteLine("stream: received " + received + " bytes");
                Received = received;
            }
        }

        /// <summary>
        /// The samples run at the bandwidth, so the tone is 1/8 of the sample rate: I = A cos, Q = A
        /// sin of 2 pi n/8, with a little noise. It stops once the peer sends data.
        /// </summary>
        static void SendTone(NetworkStream s, ref long received) {
            Random noise = new Random();
            byte[] chunk = new byte[4096];
            try {
                for (long n = 0; Interlocked.Read(ref received) == 0; ) {
                    for (int k = 0; k < chunk.Length; k += 4, n++) {
                        short i = (short)(300 * Math.Cos(Math.PI * n / 4) + noise.Next(-3, 4));
                        short q = (short)(300 * Math.Sin(Math.PI * n / 4) + noise.Next(-3, 4));
                        chunk[k] = (byte)(i >> 8);
                        chunk[k + 1] = (byte)i;
                        chunk[k + 2] = (byte)(q >> 8);
                        chunk[k + 3] = (byte)q;
                    }
                    s.Write(chunk, 0, chunk.Length);
                }
            } catch (Exception) {
            }
        }
    }
}
