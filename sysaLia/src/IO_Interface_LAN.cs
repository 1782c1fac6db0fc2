/*
 * Talks to a board over TCP at the address held in io_interface, using two connections: a control
 * connection for request and reply commands and a stream connection for bulk data.
 * ctrl_setProtocolCommand sends a request in chunks of at most 1460 bytes, reads an 11-byte header
 * framed by 0xAB and 0xBA, takes a little-endian payload length from header bytes 6 to 9, and
 * reads until header plus payload have arrived. The stream_ methods set shared fields (byte count
 * or time limit, array or file target) and then call XferThread, which connects, loops reading or
 * writing until checkStopCondition holds, and closes the stream connection after the loop.
 * handleRxData and generateTxData move data between each packet and the array or file that the
 * fields select. Several interface members only return a fixed result without any I/O.
 */
namespace sysaLia
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    internal class IO_Interface_LAN : IO_Interface
    {
        #region Global Constants
        /// <summary>
        /// Port of the control connection used by ctrl_setProtocolCommand; XferThread uses the
        /// stream port on the next line.
        /// </summary>
        private const Int32 tcp_port_para = 24943;
        private const Int32 tcp_port_stream = 24942;
        /// <summary>
        /// Size of each chunk written and of each read buffer, on both connections.
        /// </summary>
        private const Int32 tcp_packetsize = 1460;
        #endregion

        #region Private Form Fields
        private string _io_interface;
        /// <summary>
        /// When true, progress dots and error messages are printed to the console; nothing else
        /// depends on it.
        /// </summary>
        private bool info;

        /// <summary>
        /// Control connection pair, kept open between commands and closed after any failure so that
        /// the next command reconnects.
        /// </summary>
        private TcpClient tcpclient_para;
        private NetworkStream tcp_para;
        /// <summary>
        /// Stream connection pair, opened by XferThread and closed again at the end of every
        /// transfer.
        /// </summary>
        private TcpClient tcpclient_stream;
        private NetworkStream tcp_stream;

        /// <summary>
        /// Set by saveData2File or readFile2Data just before XferThread runs and closed after it
        /// returns, so they are only usable during a file transfer.
        /// </summary>
        private FileStream filestream;
        private BinaryWriter filewriter;
        private BinaryReader filereader;
        /// <summary>
        /// Limits read by checkStopCondition: IO_milliseconds in time mode, IO_bytes in byte mode.
        /// generateTxData sets the active one to 0 at the end of a source file, which meets the
        /// limit at the next check.
        /// </summary>
        private UInt32 IO_milliseconds;
        private UInt32 IO_bytes;
        private Byte[] Read_Array;
        private Byte[] Write_Array;
        /// <summary>
        /// Access_ms chooses the time limit over the byte count, and Access2File chooses the file
        /// over Read_Array or Write_Array; every stream_ method sets both before a transfer.
        /// </summary>
        private Boolean Access_ms;
        private Boolean Access2File;
        /// <summary>
        /// Bytes moved so far in the current transfer; XferThread resets it to 0. handleRxData and
        /// generateTxData use it both as the progress count and as the offset into the arrays.
        /// </summary>
        private double XferBytes;
        /// <summary>
        /// Start time of the current transfer, compared against IO_milliseconds in time mode.
        /// </summary>
        private DateTime t0;
        /// <summary>
        /// Checked before every loop pass of XferThread and never reset here, so once it is set,
        /// every later transfer stops at once until a caller clears it.
        /// </summary>
        private bool _stopXfer;
        #endregion

        #region Constructor
        public IO_Interface_LAN(string io_interface, bool info)
        {
            // The string is only parsed by IPAddress.Parse when a connection is made; a string
            // that does not parse makes the connect fail inside a try, and the command returns
            // false.
            _io_interface = io_interface;
            this.info = info;
        }
        #endregion

        #region IO_Interface
        #region Public Properties
        public string io_interface
        {
            get
            {
                return _io_interface;
            }
            set
            {
                _io_interface = value;
            }
        }
        public bool stopXfer
        {
            get
            {
                return _stopXfer;
            }
            set
            {
                _stopXfer = value;
            }
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Returns true without connecting; both connections are opened on first use.
        /// </summary>
        public bool OpenInterface()
        {
            return true;
        }
        public bool OpenGeneralInterface()
        {
            return false;
        }
        /// <summary>
        /// Closes only the control connection, while XferThread closes the stream connection
        /// itself. Returns false only when closing throws.
        /// </summary>
        public bool CloseInterface()
        {
            try
            {
                if (tcp_para != null)
                    tcp_para.Close();
                if (tcpclient_para != null)
                    tcpclient_para.Close();
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not close connection");
                return false;
            }
            return true;
        }
        public bool FlashFirmware(string filepath, string target)
        {
            return false;
        }
        public bool getInterfaceParameter(out string[] parameter)
        {
            parameter = null;
            return false;

        }
        public bool VendorRequest(byte command, byte direction, UInt16 i2c_slave_address, UInt16 i2c_memory_address, Int32 len, byte[] data)
        {
            return false;
        }
        /// <summary>
        /// Returns true with receivebuffer trimmed to exactly 11 + payload length bytes. For
        /// example, header bytes 6 to 9 of 10 00 00 00 give a length of 16 and a 27-byte reply. It
        /// returns false on a connect failure, a bad frame, a length too large, a timeout or a
        /// closed peer, and in each of these cases the control connection is closed first.
        /// </summary>
        public bool ctrl_setProtocolCommand(Byte[] requestbuffer, out Byte[] receivebuffer)
        {
            Int32 i;
            Int32 temp;
            UInt32 datalength;
            Byte[] tcp_packet = new Byte[tcp_packetsize];
            Byte[] buffer = new Byte[tcp_packetsize];
            // Starts at twice the packet size, so the header loop, which copies up to 1460 bytes
            // at an offset below 11, cannot overflow it.
            receivebuffer = new Byte[2 * tcp_packetsize];
            // Connects lazily and reuses the connection. Any failure below closes it, so the next
            // command reconnects. A client closed before it ever connected has no socket left.
            if (tcpclient_para == null || tcpclient_para.Client == null || !tcpclient_para.Connected)
            {
                try
                {
                    tcpclient_para = new TcpClient();
                    IAsyncResult result = tcpclient_para.BeginConnect(IPAddress.Parse(io_interface), tcp_port_para, null, null);
                    // Waits at most 500 ms for the connect. A connect that completes with an error
                    // leaves the client unconnected, so GetStream throws and the catch returns
                    // false.
                    result.AsyncWaitHandle.WaitOne(500);
                    if (!result.IsCompleted)
                    {
                        if (info)
                            Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not connect to device");
                        if(tcp_para != null)
                            tcp_para.Close();
                        if (tcpclient_para != null)
                            tcpclient_para.Close();
                        return false;
                    }
                    // A read or write that waits longer than 100 ms throws; the catch below then
                    // closes the connection and the command returns false.
                    tcpclient_para.ReceiveTimeout = 100;
                    tcpclient_para.SendTimeout = 100;
                    tcp_para = tcpclient_para.GetStream();
                }
                catch (Exception)
                {
                    if (info)
                        Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not connect to device");
                    if (tcp_para != null)
                        tcp_para.Close();
                    if (tcpclient_para != null)
                        tcpclient_para.Close();
                    return false;
                }
            }
            i = 0;
            try
            {
                // Splits the request into chunks of at most tcp_packetsize; a 3000-byte request
                // goes out as 1460, 1460 and 80 bytes.
                while (i < requestbuffer.Length)
                {
                    if ((requestbuffer.Length - i) > tcp_packetsize) temp = tcp_packetsize;
                    else temp = (requestbuffer.Length - i);
                    Array.Copy(requestbuffer, i, tcp_packet, 0, temp);
                    tcp_para.Write(tcp_packet, 0, temp);
                    i = i + temp;
                    // Progress dots are printed only for flash writes, flash reads and direct FPGA
                    // programming sent to the control unit. The request must be at least 6 bytes
                    // long, or indexing throws and the command returns false.
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard)
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash)
                            if (info)
                                Console.Write(".");
                }
                i = 0;
                // Reads until at least the 11 header bytes are in; any payload bytes that came in
                // the same read stay in receivebuffer after the header, and i counts them.
                while (i < 11)
                {
                    temp = tcp_para.Read(buffer, 0, tcp_packetsize);
                    // A read of zero bytes means the peer closed the connection. The catch below
                    // then ends the command.
                    if (temp == 0)
                        throw new IOException("connection closed");
                    Array.Copy(buffer, 0, receivebuffer, i, temp);
                    i = i + temp;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard)
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash)
                            if (info)
                                Console.Write(".");
                }
                // Bytes 0 and 10 must frame the header; any other reply is treated as out of step,
                // and the connection is closed.
                if (receivebuffer[0] != 0xAB || receivebuffer[10] != 0xBA)
                {
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard)
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash)
                            if (info)
                                Console.WriteLine(".");
                    if (tcp_para != null)
                        tcp_para.Close();
                    if (tcpclient_para != null)
                        tcpclient_para.Close();
                    return false;
                }
                // Payload length, little-endian in bytes 6 to 9: 10 00 00 00 gives 16.
                datalength = ((UInt32)receivebuffer[9] << 24) | ((UInt32)receivebuffer[8] << 16) | ((UInt32)receivebuffer[7] << 8) | (UInt32)receivebuffer[6];
                // Keeps 11 + datalength within Int32, so that replylength cannot overflow into a
                // negative size.
                if (datalength > (UInt32)(Int32.MaxValue - 11))
                {
                    if (tcp_para != null)
                        tcp_para.Close();
                    if (tcpclient_para != null)
                        tcpclient_para.Close();
                    return false;
                }
                Int32 replylength = 11 + (Int32)datalength;
                // Shrinks the buffer to the reply length when the reply is short; for a longer
                // reply it keeps 2920 bytes, and the loop below grows it.
                Array.Resize<Byte>(ref receivebuffer, Math.Min(replylength, receivebuffer.Length));

                // When the header read already brought in the whole reply, i is at or past
                // replylength and this loop is skipped.
                while (i < replylength)
                {
                    temp = tcp_para.Read(buffer, 0, tcp_packetsize);
                    // A read of zero bytes means the peer closed the connection before the whole
                    // reply arrived. The catch below then ends the command.
                    if (temp == 0)
                        throw new IOException("connection closed");
                    // Grows the buffer by doubling, limited to replylength. With replylength 5000
                    // and 2920 bytes held, the next read grows it to Math.Min(5000, 5840) = 5000.
                    if ((long)i + temp > receivebuffer.Length)
                        Array.Resize<Byte>(ref receivebuffer, (int)Math.Min((long)replylength, Math.Max((long)receivebuffer.Length * 2, (long)i + temp)));
                    Array.Copy(buffer, 0, receivebuffer, i, temp);
                    i = i + temp;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard)
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash)
                            if (info)
                                Console.Write(".");
                }
                // Ends the line of progress dots once the reply is complete.
                if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard)
                    if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash)
                        if (info)
                            Console.WriteLine(".");
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                // The connection is closed, so a reply that comes late cannot be read by the next
                // command.
                if (tcp_para != null)
                    tcp_para.Close();
                if (tcpclient_para != null)
                    tcpclient_para.Close();
                return false;
            }
            return true;
        }
        public bool ctrl_setInterfaceCommand(byte command)
        {
            return false;
        }
        /// <summary>
        /// Receives numberOfBytes into a new array. handleRxData fills Read_Array during
        /// XferThread, and the result is then copied out. With 0 bytes, the stop condition holds at
        /// once, and after a successful connect an empty array is returned with true.
        /// </summary>
        public bool stream_getData_array(UInt32 numberOfBytes, out Byte[] byte_array)
        {
            Access_ms = false;
            Access2File = false;
            IO_bytes = numberOfBytes;
            Read_Array = new Byte[numberOfBytes];
            byte_array = new Byte[numberOfBytes];

            if (!XferThread(true))
                return false;

            try
            {
                Array.Copy(Read_Array, byte_array, numberOfBytes);
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Receives numberOfBytes from the stream into the file at filepath, replacing any file
        /// already there.
        /// </summary>
        public bool stream_getData_size(UInt32 numberOfBytes, string filepath)
        {
            Access_ms = false;
            Access2File = true;
            IO_bytes = numberOfBytes;

            return saveData2File(filepath);
        }
        /// <summary>
        /// Receives for the given time and writes every byte that arrives into the file, without
        /// trimming.
        /// </summary>
        public bool stream_getData_ms(UInt32 milliseconds, string filepath)
        {
            Access_ms = true;
            Access2File = true;
            IO_milliseconds = milliseconds;

            return saveData2File(filepath);
        }
        /// <summary>
        /// Copies the caller's data before connecting; if byte_array is shorter than numberOfBytes,
        /// the copy throws and false is returned without any network access.
        /// </summary>
        public bool stream_setData_array(UInt32 numberOfBytes, Byte[] byte_array)
        {
            Access_ms = false;
            Access2File = false;
            IO_bytes = numberOfBytes;
            Write_Array = new Byte[numberOfBytes];
            try
            {
                Array.Copy(byte_array, Write_Array, numberOfBytes);
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
            return XferThread(false);
        }

        /// <summary>
        /// Sends numberOfBytes read from the file. If the file ends first, generateTxData sets
        /// IO_bytes to 0, and the transfer stops early.
        /// </summary>
        public bool stream_setData_size(UInt32 numberOfBytes, string filepath)
        {
            Access_ms = false;
            Access2File = true;
            IO_bytes = numberOfBytes;

            return readFile2Data(filepath);
        }

        /// <summary>
        /// Sends file contents until the time runs out or the file ends, whichever comes first.
        /// </summary>
        public bool stream_setData_ms(UInt32 milliseconds, string filepath)
        {
            Access_ms = true;
            Access2File = true;
            IO_milliseconds = milliseconds;

            return readFile2Data(filepath);
        }
        /// <summary>
        /// Deletes and recreates the target file, runs a receive transfer, then closes writer and
        /// stream. An exception from opening the file returns false before any connection is made.
        /// </summary>
        private bool saveData2File(string filepath)
        {
            try
            {
                if (File.Exists(filepath))
                    File.Delete(filepath);
                filestream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
                filewriter = new BinaryWriter(filestream);
                bool ok = XferThread(true);
                filewriter.Close();
                filestream.Close();
                return ok;
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// XferBytes already includes this packet, so the packet starts at XferBytes -
        /// packetlength. Once the count passes IO_bytes, only the part up to IO_bytes is kept. For
        /// example, with IO_bytes 3000 and XferBytes 4380 after the third 1460-byte read, 1460 +
        /// 3000 - 4380 = 80 bytes are kept. Returns false when the packet could not be stored.
        /// </summary>
        private bool handleRxData(ref byte[] packet, int packetlength)
        {
            try
            {
                // In time mode only a file target is written; with no file, received data is
                // counted but not stored.
                if (Access_ms)
                {
                    if (Access2File)
                        filewriter.Write(packet, 0, packetlength);
                }
                else if (Access2File)
                    filewriter.Write(packet, 0, (IO_bytes >= XferBytes) ? packetlength : (int)(packetlength + IO_bytes - XferBytes));
                else
                    Array.Copy(packet, 0, Read_Array, (int)XferBytes - packetlength, (IO_bytes >= XferBytes) ? packetlength : (int)(packetlength + IO_bytes - XferBytes));
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// A missing source file returns false before any connection is made.
        /// </summary>
        private bool readFile2Data(string filepath)
        {
            try
            {
                if (!File.Exists(filepath))
                    return false;
                filestream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                filereader = new BinaryReader(filestream);
                bool ok = XferThread(false);
                filereader.Close();
                filestream.Close();
                return ok;
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }
    	/// <summary>
    	/// Produces the next outgoing packet of at most length bytes from the file or Write_Array.
    	/// It sets packet to null and packetlength to 0 when nothing is left, and on an exception
    	/// it leaves them unset in the same way.
    	/// </summary>
    	private void generateTxData(int length, out byte[] packet, out int packetlength)
        {
            packet = null;
            packetlength = 0;
            try
            {
                if (Access_ms)
                {
                    if (Access2File)
                    {
                        packet = new byte[length];
                        // In time mode each packet is simply the next file chunk; a short read
                        // near the end of the file gives a shorter packetlength than the array.
                        packetlength = filereader.Read(packet, 0, packet.Length);
                        if (packetlength == 0)
                        {
                            if (info)
                                Console.WriteLine("... end of source file ...");
                            IO_milliseconds = 0;
                        }
                    }
                    else
                    {
                        packet = null;
                        packetlength = 0;
                    }
                }
                else
                {
                    // Byte mode with the count already reached yields a null packet of length 0.
                    if (XferBytes >= IO_bytes)
                        return;
                    int TempLength;
                    // Limits the packet to what remains; with IO_bytes 3000 and XferBytes 2920,
                    // TempLength is 80.
                    if ((IO_bytes - XferBytes) >= length)
                        TempLength = length;
                    else
                        TempLength = (int)(IO_bytes - XferBytes);
                    packet = new byte[TempLength];
                    if (Access2File)
                    {
                        // A file shorter than IO_bytes gives fewer bytes than TempLength, and only
                        // packetlength bytes are sent.
                        packetlength = filereader.Read(packet, 0, TempLength);
                        if (packetlength == 0)
                        {
                            if (info)
                                Console.WriteLine("... end of source file ...");
                            IO_bytes = 0;
                        }
                    }
                    else
                    {
                        packetlength = TempLength;
                        // XferBytes is the offset into Write_Array because it counts exactly the
                        // bytes already sent.
                        Array.Copy(Write_Array, (int)XferBytes, packet, 0, packetlength);
                    }
                }
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine("... command exception ...");

            }
        }

        /// <summary>
        /// Checks the stop flag first, then the time limit in time mode or the byte count in byte
        /// mode; XferThread calls it before every pass.
        /// </summary>
        private bool checkStopCondition()
        {
   			if (_stopXfer)
	   			return true;
		    if (Access_ms)
            {
			    // Elapsed time is measured from t0, which XferThread sets after connecting, so the
			    // time to connect is not counted.
			    if ((DateTime.Now - t0).TotalMilliseconds >= IO_milliseconds)
				    return true;
            }
            else if (XferBytes >= IO_bytes)
                return true;

			return false;
        }
		
        /// <summary>
        /// Runs synchronously on the caller's thread. RxNTx true receives and false transmits. Mode
        /// and limits come from the fields set by the public stream_ methods. Returns false when
        /// the stream connection fails or breaks, or received data cannot be stored.
        /// </summary>
        public bool XferThread(bool RxNTx)
        {
            Byte[] Buffer = new Byte[tcp_packetsize];
            bool ok = true;
            bool resend = false;
			
			// Reset per transfer, so byte limits and array offsets start from zero on every call.
			XferBytes = 0;
            // The connection is closed at the end of every transfer, so in practice each call
            // connects anew.
            if (tcpclient_stream == null || tcpclient_stream.Client == null || !tcpclient_stream.Connected)
            {
                try
                {
                    tcpclient_stream = new TcpClient();
                    IAsyncResult result = tcpclient_stream.BeginConnect(IPAddress.Parse(io_interface), tcp_port_stream, null, null);
                    // If the stream connection fails, the method returns false without moving any
                    // data.
                    result.AsyncWaitHandle.WaitOne(500);
                    if (!result.IsCompleted)
                    {
                        if (info)
                            Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not connect to stream device");
                        if (tcpclient_stream != null)
                            tcpclient_stream.Close();
                        return false;
                    }
                    // Shorter timeouts than on the control connection; a read or write that times
                    // out throws, and the loop below retries while the socket stays connected.
                    tcpclient_stream.ReceiveTimeout = 50;
                    tcpclient_stream.SendTimeout = 50;
                    tcp_stream = tcpclient_stream.GetStream();
                }
                catch (Exception)
                {
                    if (info)
                        Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not connect to stream device");
                    if (tcp_stream != null)
                        tcp_stream.Close();
                    if (tcpclient_stream != null)
                        tcpclient_stream.Close();
                    return false;
                }
            }
            Thread.Sleep(5);
            // Taken after connecting and the short pause, so that the time limit covers only the
            // data loop.
            t0 = DateTime.Now;
            int bytesCount = 0;
            while (ok && !checkStopCondition())
            {
                if (RxNTx)
                {	// Receive Data
                    try
                    {
                        bytesCount = tcp_stream.Read(Buffer, 0, Buffer.Length);
                        // Counted before handleRxData, which relies on XferBytes already including
                        // this packet to find its offset and trim length.
                        XferBytes += bytesCount;
                        // A read of zero bytes means the board closed the stream. That, or a packet
                        // that cannot be stored, ends the transfer as failed.
                        ok = bytesCount > 0 && handleRxData(ref Buffer, bytesCount);
                    }
                    catch (Exception)
                    {
                        // A read that timed out is tried again while the connection stands. A
                        // broken connection ends the transfer as failed.
                        ok = tcpclient_stream.Connected;
                        if (info)
                            Console.WriteLine(DateTime.Now.ToLongTimeString() + " ethernet read exception");
                    }
                }
                else	// Transmit Data
                {
                    // Buffer is replaced by the generated packet. A null packet with length 0 ends
                    // up as an empty write. A packet whose write failed is sent again instead.
                    if (!resend)
                        generateTxData(tcp_packetsize, out Buffer, out bytesCount);
                    try
                    {
                        tcp_stream.Write(Buffer, 0, bytesCount);
                        XferBytes += bytesCount;
                        resend = false;
                    }
                    catch (Exception e)
                    {
                        // A write that timed out is tried again while the connection stands. A
                        // broken connection ends the transfer as failed.
                        resend = ok = tcpclient_stream.Connected;
                        if (info)
                            Console.WriteLine(DateTime.Now.ToLongTimeString() + " ethernet write exception" + e);
                    }
                }
            }
            // After the loop the stream connection is closed in every case, whether or not the
            // transfer succeeded.
            Thread.Sleep(1);
            try
            {
                if (tcp_stream != null)
                    tcp_stream.Close();
                if (tcpclient_stream != null)
                    tcpclient_stream.Close();
            }
            catch (Exception)
            {
                if (info)
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not close stream connection");
            }
            // True when the limit or the stop flag ended the loop; false when the connection
            // broke, the board closed it, or received data could not be stored.
            return ok;
		}
        #endregion
        #endregion
    }
}
