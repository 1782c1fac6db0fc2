using System;
using System.IO.Ports;

namespace sysaLia {
    /// <summary>
    /// Diese IO_Interface_COM Klasse basiert auf der IO_Interface Schnittstelle und kann mit allen Terasic Cyclone IV und TorroVia FX3 Boards verwendet werden
    /// Bei Terasic Cyclone IV Boards wird über einen FTDI UART/USB Wandler der Zugriff auf die FPGASteuereinheit ermöglicht. 
    /// Hierzu steht der 4-polige Stecker in der Mitte direkt neben der Ethernetbuchse zur Verfügung.
    /// Bei TorroVia FX3 Boards erfolgt der Zugriff direkt über das FX3 UART Modul, welches auf zwei 6-polige Stecker direkt am Ehternet RJ45 - Buchse zur Verfügung steht.
    /// </summary>
    internal class IO_Interface_COM : IO_Interface {
        private string _io_interface;

        /// <summary>
        /// The port's DataReceived handler runs on a separate thread and appends into rxdatabuffer
        /// at buffercount.
        /// </summary>
        SerialPort COM;
        byte[] rxdatabuffer;
        volatile int buffercount;
        bool info;
        bool _stopXfer;

        public IO_Interface_COM(string io_interface, bool info) {
            _io_interface = io_interface;
            this.info = info;
        }

        #region Properties 
        public string io_interface {
            get {
                return _io_interface;
            }
            set {
                _io_interface = value;
            }
        }

        public bool stopXfer {
            get {
                return _stopXfer;
            }

            set {
                _stopXfer = value;
            }
        }
        #endregion

        #region Methodenimplementierung der IO_Interface
        public bool OpenInterface() {
            try {
                COM = new SerialPort(io_interface);
                // 500000 baud, 8N1 with RTS/CTS handshake. Reads and writes time out after 5 s.
                COM.BaudRate = 500000;
                COM.Parity = Parity.None;
                COM.DataBits = 8;
                COM.StopBits = StopBits.One;
                COM.Handshake = Handshake.RequestToSend;
                COM.ReadTimeout = 5000;
                COM.WriteTimeout = 5000;
                // The handler is attached before Open so no early bytes are missed by the handler.
                COM.DataReceived += new SerialDataReceivedEventHandler(COMReceive);
                try {
                    COM.Open();
                } catch {
                    if (info)
                        Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not open " + io_interface);
                    return false;
                }
                return true;
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// Serial ports have no general open mode, so this always returns false.
        /// </summary>
        public bool OpenGeneralInterface() {
            return false;
        }

        /// <summary>
        /// An error on any step returns false.
        /// </summary>
        public bool CloseInterface() {
            try {
                COM.DiscardOutBuffer();
                COM.DiscardInBuffer();
                COM.Dispose();
                COM.Close();
            } catch {
                if (info)
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not close " + COM.PortName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Firmware download and vendor requests exist only over USB, so these stubs always report
        /// failure.
        /// </summary>
        public bool FlashFirmware(string filepath, string target) {
            return false;
        }

        public bool getInterfaceParameter(out string[] parameter) {
            parameter = null;
            return false;
        }

        public bool VendorRequest(byte command, byte direction, ushort i2c_slave_address, ushort i2c_memory_address, int len, byte[] data) {
            return false;
        }

        public bool ctrl_setProtocolCommand(byte[] requestbuffer, out byte[] receivebuffer) {
            int length = Protocol_Constants.tx_ctrl_packetsize;
            byte[] buffer = new byte[length];                                                    // TX Buffer für Payload Daten
            // The receive buffer starts at twice the port's read buffer size. COMReceive grows it
            // when a reply is larger.
            rxdatabuffer = new byte[2 * COM.ReadBufferSize];                            // RX Buffer für Payload Daten
            receivebuffer = new byte[0];

            try {
                //sende requestbuffer die Anfrage an den Controller
                // The request is counted apart from buffercount, and buffercount is reset first,
                // so reply bytes that arrive while the request goes out are kept.
                int sent = 0;
                buffercount = 0;
                while (sent < requestbuffer.Length) {
                    if ((requestbuffer.Length - sent) > Protocol_Constants.tx_ctrl_packetsize)
                        length = Protocol_Constants.tx_ctrl_packetsize;
                    else
                        length = requestbuffer.Length - sent;
                    Array.Copy(requestbuffer, sent, buffer, 0, length);
                    COM.Write(buffer, 0, length);
                    sent += length;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                            requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.Write(".");
                        }
                    }
                }

                //warte auf die Antwort vom vom Controller
                // Waits until the receive handler has stored the 11 header bytes, at most the
                // port's read timeout.
                DateTime t0 = DateTime.Now;
                while (buffercount < 11) {
                    if ((DateTime.Now - t0).TotalMilliseconds > COM.ReadTimeout)
                        return false;
                    System.Threading.Thread.Sleep(10);
                }

                if (rxdatabuffer[0] != 0xAB || rxdatabuffer[10] != 0xBA) {                                    // check if start and stop byte is correct
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                            requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.WriteLine(".");
                        }
                    }
                    return false;                                                                           // return false
                }

                // The length is read as uint and cast to int, so a length with the top bit set
                // becomes negative and is rejected.
                int datalength = (int)((uint)rxdatabuffer[9] << 24 | (uint)rxdatabuffer[8] << 16 | (uint)rxdatabuffer[7] << 8 | (uint)rxdatabuffer[6]);     //Bytelength of Payload in return answer;
                if (datalength < 0 || datalength > int.MaxValue - 11)
                    return false;

                // m is the last count shown, so one progress dot is printed each time more data
                // has arrived. The reply fails when no byte arrives within the port's read timeout.
                int m = 0;
                t0 = DateTime.Now;
                while (buffercount < (datalength + 11)) {
                    if (buffercount <= m) {
                        if ((DateTime.Now - t0).TotalMilliseconds > COM.ReadTimeout)
                            return false;
                    } else {
                        m = buffercount;
                        t0 = DateTime.Now;
                        if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                            if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                                requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                                if (info)
                                    Console.Write(".");
                            }
                        }
                    }
                }

                // Only header plus payload is copied. Any further bytes in rxdatabuffer are left
                // out.
                Array.Resize(ref receivebuffer, 11 + datalength);
                Array.Copy(rxdatabuffer, receivebuffer, receivebuffer.Length);


                if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                    if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                        requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                        if (info)
                            Console.WriteLine(".");
                    }
                }

                return true;        // return with success    
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// Reads every byte currently available and appends it after buffercount, growing the
        /// buffer when needed.
        /// </summary>
        private void COMReceive(object sender, SerialDataReceivedEventArgs e) {
            int datalen = 0;
            try {
                SerialPort sp = (SerialPort)sender;
                datalen = sp.BytesToRead;
                if (rxdatabuffer.Length < buffercount + datalen)
                    Array.Resize(ref rxdatabuffer, buffercount + datalen);
                buffercount += sp.Read(rxdatabuffer, buffercount, datalen);
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
            }
        }

        public bool ctrl_setInterfaceCommand(byte command) {
            return false;
        }

        /// <summary>
        /// Streaming is not available over the serial port, so all stream methods return false.
        /// </summary>
        public bool stream_getData_array(uint numberOfBytes, out byte[] byte_array) {
            byte_array = null;
            return false;
        }

        public bool stream_getData_size(uint numberOfBytes, string filepath) {
            return false;
        }

        public bool stream_getData_ms(uint milliseconds, string filepath) {
            return false;
        }

        public bool stream_setData_array(uint numberOfBytes, byte[] byte_array) {
            return false;
        }

        public bool stream_setData_size(uint numberOfBytes, string filepath) {
            return false;
        }

        public bool stream_setData_ms(uint milliseconds, string filepath) {
            return false;
        }

        #endregion
    }
}
