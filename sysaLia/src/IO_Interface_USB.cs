/*
 * Talks to a USB board through the CyUSB library in two ways: framed control commands over one
 * bulk endpoint pair, and data streams over a second pair. OpenInterface finds the device and its
 * endpoints and must succeed before the command and stream methods are used; CloseInterface
 * releases the device and the device list. ctrl_setProtocolCommand sends a request in pieces of at
 * most tx_ctrl_packetsize bytes, then reads back an 11-byte header and the payload length that
 * header announces. Each stream method sets shared mode fields (time or byte limit, file or array)
 * and runs asyn_FX3, directly or through a file helper. asyn_FX3 has LockNLoad pin a ring of
 * buffers and queue them, and XferData keeps them queued until checkStopCondition holds, with
 * handleRxData storing received data and generateTxData supplying data to send.
 */
using System;
using System.Runtime.InteropServices;
using CyUSB;
using System.IO;
using System.Collections.Generic;

namespace sysaLia {

    /// <summary>
    /// Diese IO_Interface_USB Klasse kann mit TorroVia FX3 Boards verwendet werden.
    /// </summary>
    internal class IO_Interface_USB : IO_Interface {
        /// <summary>
        /// Selects the board in OpenInterface: "usb", "usbN" or "usb_portN". A suffix that is not a
        /// byte-sized number throws, and the open fails.
        /// </summary>
        private string _io_interface;
        /// <summary>
        /// When true, progress dots and error messages go to the console; otherwise the methods
        /// report only through their return values.
        /// </summary>
        bool info;

        /// <summary>
        /// Kept after a successful open and disposed in CloseInterface; disposed at once when no
        /// board is chosen.
        /// </summary>
        private USBDeviceList usbDevices;
        /// <summary>
        /// Set by either open method. VendorRequest, FlashFirmware and getInterfaceParameter use it
        /// without a null check, so an open must succeed first.
        /// </summary>
        private CyUSBDevice usb;
        /// <summary>
        /// Only OpenInterface sets these. The control pair carries ctrl_setProtocolCommand, and the
        /// data pair carries the streams started in asyn_FX3.
        /// </summary>
        private CyUSBEndPoint CtrlEP_Out, CtrlEP_In, DataEP_Out, DataEP_In;

        /// <summary>
        /// Set in asyn_FX3 from the data endpoint's packet size: PPX packets per transfer, BufSize
        /// bytes per transfer, and QueueSize transfers kept pending at once.
        /// </summary>
        private int BufSize, QueueSize, PPX;
        /// <summary>
        /// Bytes received, or bytes queued for sending, in the current stream. It is reset in
        /// XferData and compared with FX3_IO_bytes both to stop byte-count streams and to place
        /// data in the arrays.
        /// </summary>
        private double XferBytes;
        /// <summary>
        /// Set when a receive transfer fails or a received packet cannot be stored. It ends the
        /// stream, and the receive fails.
        /// </summary>
        bool XferFailed;
        /// <summary>
        /// Direction of the running stream, true for receive. It is copied from the asyn_FX3
        /// argument so that LockNLoad and XferData can read it.
        /// </summary>
        bool RxNTx;
        /// <summary>
        /// The data endpoint of the running stream, either DataEP_In or DataEP_Out.
        /// </summary>
        CyUSBEndPoint DataEP;

        /// <summary>
        /// Shared between the file helpers, which open them before asyn_FX3 and close them after
        /// it, and handleRxData or generateTxData, which use them during the transfer.
        /// </summary>
        private FileStream filestream;
        private BinaryWriter filewriter;
        private BinaryReader filereader;

        /// <summary>
        /// Limits for the stream: a time in ms when FX3_Access_ms is set, otherwise a byte count.
        /// At end of file, generateTxData sets the one in use to 0, which ends the stream at the
        /// next check.
        /// </summary>
        uint FX3_IO_milliseconds;
        uint FX3_IO_bytes;
        /// <summary>
        /// Destination of stream_getData_array, sized to the requested byte count and written at
        /// XferBytes offsets.
        /// </summary>
        byte[] FX3_Read_Array;
        /// <summary>
        /// Source of stream_setData_array, a copy of the caller's array that generateTxData reads
        /// piece by piece.
        /// </summary>
        byte[] FX3_Write_Array;
        /// <summary>
        /// Mode flags set by each stream method before the transfer starts. They steer
        /// handleRxData, generateTxData and checkStopCondition.
        /// </summary>
        bool FX3_Access_ms;
        bool FX3_Access2File;
        /// <summary>
        /// Start time of the transfer loop. XferData sets it, and checkStopCondition measures the
        /// time limit from it.
        /// </summary>
        DateTime t0;
        /// <summary>
        /// Checked first in checkStopCondition, so setting it true during a stream ends that stream
        /// at the next loop pass. Nothing here sets it back to false, so while it stays true, later
        /// streams stop at once.
        /// </summary>
        bool _stopXfer;

        #region Komstruktor und Properties
        /// <summary>
        /// Only stores settings; no device is touched until an open method runs.
        /// </summary>
        public IO_Interface_USB(string io_interface, bool info) {
            _io_interface = io_interface;
            this.info = info;
        }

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

        #region Methoden der IO_Interface Schnittstelle

        /// <summary>
        /// Öffnet unter Angabe einer vollständigen USB Schnittstellenbezeichung die Verbindung zum FX3 USB Controller.
        /// Dabei wird nur ein FX3 USB Controller im Bootloader Zustand erkannt (PID = 243, VID = 1204).
        /// Wird als Schnittstellenbezeichnung "usb" verwendet, dann wird der 1. gefundene im Bootloader laufende FX3 Controller ausgewählt.
        /// </summary>
        public bool OpenInterface() {
            // Counts boards that pass the identity check but are not chosen, so "usbN" picks the
            // match N places along, counting from 0.
            int index = 0;

            try {
                usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
                for (int i = 0; i < usbDevices.Count; i++) {
                    // Der FX3 im Bootloader hat folgende IDs und Produktname, d.h. das EZ-USB Device wird identifiziert.
                    if (Protocol_Constants.cyboot_VID == usbDevices[i].VendorID && Protocol_Constants.cyboot_PID == usbDevices[i].ProductID &&
                         usbDevices[i].Manufacturer.Equals("TorroVia") && usbDevices[i].Product.StartsWith("DeltaBoard")) {
                        // Selection rule: "usb" takes the first match, "usb_portN" takes the match
                        // whose USBAddress equals N, and "usbN" takes the match at index N. For
                        // example, with two matching boards and "usb1", the first board is skipped
                        // (index becomes 1) and the second is taken.
                        usb = usbDevices[i] as CyUSBDevice;

                        // ermittle erstes im Bootloader laufende FX3 USB Controller als Schnittstelle, ...
                        // ... oder nehme den über die Schnittstellenbezeichung ausgewählten Controller;
                        // ... dazu unterscheide ich je nach angegebener Bezeichung zwischen Portbeschreibung (usb_port) oder Indexbeschreibung (usb)
                        if (io_interface.Equals("usb") || (io_interface.StartsWith("usb_port") && 
                                                           Convert.ToByte(io_interface.Remove(0, 8)) == usb.USBAddress) ||    
                                (io_interface.StartsWith("usb") && !io_interface.StartsWith("usb_port") && 
                                            Convert.ToByte(io_interface.Remove(0, 3)) == index)) {

                            // ... Endpoint Config
                            CtrlEP_Out = usb.EndPointOf(Protocol_Constants.CtrlEP_Out_Nr);
                            // A board that lacks any of the four endpoints is caught by the null
                            // check below and not used.
                            CtrlEP_In = usb.EndPointOf(Protocol_Constants.CtrlEP_In_Nr);
                            DataEP_Out = usb.EndPointOf(Protocol_Constants.DataEP_Out_Nr);
                            DataEP_In = usb.EndPointOf(Protocol_Constants.DataEP_In_Nr);

                            if (null != CtrlEP_Out && null != CtrlEP_In && null != DataEP_In && null != DataEP_Out) {

                                // ... Set Timeout for Bulk transfers
                                CtrlEP_Out.TimeOut = 5000;
                                // Control transfers wait up to 5000 ms, and data transfers up to
                                // 500 ms.
                                CtrlEP_In.TimeOut = 5000;
                                DataEP_Out.TimeOut = 500;
                                DataEP_In.TimeOut = 500;

                                // Returns with usb and the four endpoints set, and with the device
                                // list still open.
                                return true;
                            } else {
                                // A chosen board with a missing endpoint is passed over. The
                                // search goes on and index still advances past it.
                                if (info)
                                    Console.WriteLine("... endpoint configuration error ...");
                            }
                        }

                        index++;

                    }
                }
                // Reached when no board passed both the identity check and the selection.
                usbDevices.Dispose();
                if (info)
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " could not connect to device");
                return false;

            } catch (Exception) {
                // The list is released here too, as when no board matches.
                if (usbDevices != null)
                    usbDevices.Dispose();
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        public bool OpenGeneralInterface() {

            // Search for TorroVia FX3 USB USBDevices in System
            usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            for (int i = 0; i < usbDevices.Count; i++) {

                // Matches on vendor and product IDs only, without the name checks or the selection
                // of OpenInterface, and takes the first such device.
                if (Protocol_Constants.cyboot_VID == usbDevices[i].VendorID && Protocol_Constants.cyboot_PID == usbDevices[i].ProductID) {
                    // No endpoints are set here, so ctrl_setProtocolCommand and the stream methods
                    // need OpenInterface. VendorRequest, FlashFirmware and getInterfaceParameter
                    // only need this device.
                    usb = usbDevices[i] as CyUSBDevice;
                    return true;
                }

            }
            usbDevices.Dispose();
            return false;
        }

        /// <summary>
        /// Schließt die zum USB Controller geöffnete Schnittstelle.
        /// </summary>
        public bool CloseInterface() {
            // Always returns true. The null checks let it run even when no open succeeded.
            if (usb != null)
                usb.Dispose();
            if (usbDevices != null)
                usbDevices.Dispose();
            return true;
        }

        public bool FlashFirmware(string filepath, string target) {
            // Targets are compared case-sensitively. "RAM" and "EEPROM" run their step, and any
            // other string does nothing and returns true.
            if (target.Equals("RAM")) {
                // Download Firmware Bootloaded into RAM
                FX3_FWDWNLOAD_ERROR_CODE e = ((CyFX3Device)usb).DownloadFw(filepath, FX3_FWDWNLOAD_MEDIA_TYPE.RAM);
                // Any code other than SUCCESS is printed when info is set, and the call fails.
                if (e != FX3_FWDWNLOAD_ERROR_CODE.SUCCESS) {
                    if (info)
                        Console.WriteLine("  -> Error Code: " + e);
                    return false;
                }
            }

            if (target.Equals("EEPROM")) {
                FileStream filestream;
                filestream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                // The file is closed however the download ends.
                try {
                    // The file is sent in chunks of at most 1024 bytes, each written by a vendor
                    // request whose Index is the chunk's byte offset. For a 2500-byte file the
                    // chunks are 1024, 1024 and 452 bytes at offsets 0, 1024 and 2048.
                    int firmware_filelength = (int)filestream.Length;
                    int firmware_rest = 0;
                    int buffer_length = 1024;
                    int firmware_length;
                    int firmware_pogrammAddress;
                    byte[] buffer = new byte[buffer_length];
                    do {
                        // The read is capped at the bytes still left, so the last chunk may be
                        // short.
                        if (firmware_filelength - firmware_rest < buffer_length)
                            firmware_length = filestream.Read(buffer, 0, firmware_filelength - firmware_rest);
                        else
                            firmware_length = filestream.Read(buffer, 0, buffer_length);

                        // Once the offset reaches 0xFFFF, the request's Value becomes 4 instead of
                        // 0.
                        if (firmware_rest >= 0xFFFF)
                            firmware_pogrammAddress = 4;
                        else
                            firmware_pogrammAddress = 0;

                        if (info)
                            Console.Write(".");
                        // Any failed request stops the write at once; the finally block still
                        // closes the file.
                        if (!VendorRequest(Protocol_Constants.WRITE_I2C_EEPROM, 0x00, (ushort)firmware_pogrammAddress, (ushort)firmware_rest, 
                                           firmware_length, buffer)) {
                            return false;
                        }
                        // Advances by the bytes actually read, which sets the next offset and the
                        // loop end.
                        firmware_rest += firmware_length;
                    } while (firmware_rest < firmware_filelength);
                    if (info)
                        Console.WriteLine(".");
                } finally {
                    filestream.Close();
                }
            }
            return true;
        }

        public bool getInterfaceParameter(out string[] parameter) {
            // Two entries: the manufacturer string, then the product string of the opened device.
            parameter = new string[2];
            parameter[0] = usb.Manufacturer;
            parameter[1] = usb.Product;
            return true;
        }

        public bool VendorRequest(byte command, byte direction, ushort i2c_slave_address, ushort i2c_memory_address, int len, byte[] data) {
            // Builds a vendor request to the device on its control endpoint: Value carries
            // i2c_slave_address, Index carries i2c_memory_address, and ReqCode carries command.
            // direction is passed as given, and len and data go by reference to XferData, whose
            // result is returned.
            CyControlEndPoint CtrlEndPt = usb.ControlEndPt;
            CtrlEndPt.Target = (byte)CyConst.TGT_DEVICE;
            CtrlEndPt.ReqType = (byte)CyConst.REQ_VENDOR;
            CtrlEndPt.Value = i2c_slave_address;
            CtrlEndPt.Index = i2c_memory_address;
            CtrlEndPt.Direction = direction;
            CtrlEndPt.ReqCode = command;
            return CtrlEndPt.XferData(ref data, ref len);
        }

        public bool ctrl_setProtocolCommand(byte[] requestbuffer, out byte[] receivebuffer) {
            // datalen is first the size asked for in each read and then the size received.
            // rxDataLengthFix marks that the last, rounded-up read is in progress.
            int datalen, length = 0;
            bool rxDataLengthFix = false;
            byte[] buffer = new byte[Protocol_Constants.tx_ctrl_packetsize];                                // TX Buffer für Payload Daten
            // rxBuffer holds one read. receivebuffer starts at two packets, enough for a header
            // read that brings more than 11 bytes, and grows later as needed.
            byte[] rxBuffer = new byte[CtrlEP_In.MaxPktSize];                                               // RX Buffer für Payload Daten
            receivebuffer = new byte[2 * CtrlEP_In.MaxPktSize];                                             // RX Buffer für gesamtes Datenpaket

            try {
                // sende requestbuffer die Anfrage an den Controller
                int n = 0;
                // requestbuffer needs at least 6 bytes, since bytes 1, 2 and 5 are read during the
                // exchange; a shorter one throws inside the try, and the call returns false. A
                // 2500-byte request goes out as 1024, 1024 and 452 bytes.
                while (n < requestbuffer.Length) {
                    if (requestbuffer.Length - n > Protocol_Constants.tx_ctrl_packetsize)
                        length = Protocol_Constants.tx_ctrl_packetsize;
                    else
                        length = requestbuffer.Length - n;
                    Array.Copy(requestbuffer, n, buffer, 0, length);
                    if (!CtrlEP_Out.XferData(ref buffer, ref length)) {
                        // Requests whose bytes 1, 2 and 5 hold id_steuereinheit, id_deltaboard and
                        // a flash or direct reconfiguration command print a dot at each step, and
                        // a newline on failure or at the end. Other requests print nothing.
                        if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && 
                            requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                            if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] ==
                                Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                                if (info)
                                    Console.WriteLine(".");
                            }
                        }
                        return false;
                    }
                    n += length;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] ==
                        Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == 
                            Protocol_Constants.cmd_ctrl_rekonf_direct || requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.Write(".");
                        }
                    }
                }

                // warte auf die Antwort vom vom Controller
                n = 0;
                // Reads until at least the 11 header bytes are in. A single read may bring more,
                // and n counts those bytes too.
                while (n < 11) {
                    datalen = Protocol_Constants.tx_ctrl_packetsize;
                    if (!CtrlEP_In.XferData(ref rxBuffer, ref datalen)) {
                        if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                            if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                                requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                                if (info)
                                    Console.WriteLine(".");
                            }
                        }
                        return false;
                    }
                    // Copies at offset n, so the pieces join in order.
                    Array.Copy(rxBuffer, 0,  receivebuffer, n, datalen);
                    n += datalen;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                            requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.Write(".");
                        }
                    }
                }

                // Framing check: byte 0 must be 0xAB and byte 10 must be 0xBA.
                if (receivebuffer[0] != 0xAB || receivebuffer[10] != 0xBA) {                                    // check if start and stop byte is correct
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                            requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.WriteLine(".");
                        }
                    }
                    return false;                                                                           // return false
                }

                // Payload length, little-endian in bytes 6 to 9. For example, bytes 0x10 0x00 0x00
                // 0x00 give 16, so the frame is 27 bytes in all.
                uint datalength = ((uint)receivebuffer[9] << 24 | (uint)receivebuffer[8] << 16 | (uint)receivebuffer[7] << 8 | (uint)receivebuffer[6]);     //Bytelength of Payload in return answer;
                // Rejects lengths whose total with the header would pass int.MaxValue, so the int
                // casts below stay positive.
                if (datalength > int.MaxValue - 11)
                    return false;
                // If the header read brought 40 bytes but the frame is 27, the buffer is cut to
                // 27, and since n already exceeds 27 no further reads run.
                Array.Resize(ref receivebuffer, Math.Min(n, 11 + (int)datalength));                         // ajust size of receivebuffer to the data received so far, it grows with the payload

                while (n < (datalength + 11)) {
                    // Reads 1024 bytes at a time while more than that is left. The last read is
                    // rounded up to a multiple of 4, so 13 bytes left asks for 16, and it is then
                    // cut back to 13 below so that no bytes past the frame are kept.
                    if (((datalength + 11) - n) > Protocol_Constants.tx_ctrl_packetsize)                          // Restprotokoll >1024 Byte
                        datalen = Protocol_Constants.tx_ctrl_packetsize;
                    else {                                                                                  // Restprotokoll <1024 Byte
                        datalen = (int)((datalength + 11) - n);
                        if (datalen % 4 != 0) {
                            datalen = ((datalen / 4) + 1) * 4;
                        }
                        rxDataLengthFix = true;
                    }

                    if (!CtrlEP_In.XferData(ref rxBuffer, ref datalen)) {

                        if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                            if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                                requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                                if (info)
                                    Console.WriteLine(".");
                            }
                        }
                        return false;
                    } // read requested Packetlength to the buffer
                    if (rxDataLengthFix && datalen >= ((datalength + 11) - n))
                        datalen = (int)((datalength + 11) - n); // corrects datalen because of alignment of bulktransfers
                    // Grows the buffer to fit each piece, after the earlier trim.
                    if (receivebuffer.Length < n + datalen)
                        Array.Resize(ref receivebuffer, n + datalen);
                    Array.Copy(rxBuffer, 0, receivebuffer, n, datalen);
                    n += datalen;
                    if (requestbuffer[1] == Protocol_Constants.id_steuereinheit && requestbuffer[2] == Protocol_Constants.id_deltaboard) {
                        if (requestbuffer[5] == Protocol_Constants.cmd_writeflash || requestbuffer[5] == Protocol_Constants.cmd_ctrl_rekonf_direct ||
                            requestbuffer[5] == Protocol_Constants.cmd_readflash) {
                            if (info)
                                Console.Write(".");
                        }
                    }
                }
                // Ends the progress-dot line for the flash requests.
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
        /// Byte-count mode into memory. The copy afterwards always covers the full numberOfBytes,
        /// including bytes never received, which stay zero. A failed receive returns false.
        /// </summary>
        public bool stream_getData_array(uint numberOfBytes, out byte[] byte_array) {
            FX3_Access_ms = false;
            FX3_Access2File = false;
            FX3_IO_bytes = numberOfBytes;
            FX3_Read_Array = new byte[numberOfBytes];
            byte_array = new byte[numberOfBytes];
            // Blocks until the stream stops; meanwhile handleRxData fills FX3_Read_Array.
            asyn_FX3(true);
            if (XferFailed)
                return false;
            try {
                Array.Copy(FX3_Read_Array, byte_array, numberOfBytes);
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Byte-count receive into a file. Returns false on a failed receive or a file error.
        /// </summary>
        public bool stream_getData_size(uint numberOfBytes, string filepath) {
            FX3_Access_ms = false;
            FX3_Access2File = true;
            FX3_IO_bytes = numberOfBytes;
            return fx3_saveData2File(filepath);
        }

        /// <summary>
        /// Time-limited receive into a file. Every packet received before the time is up is written
        /// whole.
        /// </summary>
        public bool stream_getData_ms(uint milliseconds, string filepath) {
            FX3_Access_ms = true;
            FX3_Access2File = true;
            FX3_IO_milliseconds = milliseconds;
            return fx3_saveData2File(filepath);
        }

        /// <summary>
        /// Byte-count send from memory. A numberOfBytes larger than byte_array makes the copy
        /// throw, so the call returns false before any transfer. The return value does not depend
        /// on the transfer itself.
        /// </summary>
        public bool stream_setData_array(uint numberOfBytes, byte[] byte_array) {
            FX3_Access_ms = false;
            FX3_Access2File = false;
            FX3_IO_bytes = numberOfBytes;
            FX3_Write_Array = new byte[numberOfBytes];
            try {
                Array.Copy(byte_array, FX3_Write_Array, numberOfBytes);
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
            // Blocks until the last byte is queued or the stream is stopped.
            asyn_FX3(false);
            return true;
        }

        /// <summary>
        /// Byte-count send from a file. It ends early at end of file.
        /// </summary>
        public bool stream_setData_size(uint numberOfBytes, string filepath) {
            FX3_Access_ms = false;
            FX3_Access2File = true;
            FX3_IO_bytes = numberOfBytes;
            return fx3_readFile2Data(filepath);
        }

        /// <summary>
        /// Time-limited send from a file. It also ends at end of file.
        /// </summary>
        public bool stream_setData_ms(uint milliseconds, string filepath) {
            FX3_Access_ms = true;
            FX3_Access2File = true;
            FX3_IO_milliseconds = milliseconds;
            return fx3_readFile2Data(filepath);
        }

        #endregion

        #region Hilfmethoden zur Verarbeitung von Daten in Datei und zum Ein- und Auslaufprotokoll der FX3 Datenschnittstelle

        private bool fx3_saveData2File(string filepath) {       // USB RX File
            try {
                // An existing file at filepath is replaced.
                if (File.Exists(filepath))
                    File.Delete(filepath);
                filestream = new FileStream(filepath, FileMode.Create, FileAccess.Write);
                filewriter = new BinaryWriter(filestream);
                // Blocks until the stream stops; meanwhile handleRxData writes through filewriter.
                asyn_FX3(true);

                // Closing the writer flushes its buffered bytes before the stream is closed.
                filewriter.Close();
                filestream.Close();
                // Success means that no receive failure was flagged during the stream.
                return !XferFailed;
            } catch (Exception) {
                // The file is released on failure too.
                if (filestream != null)
                    filestream.Close();
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// Packet is writen into file or byte_array, that is relied over the application programming interface of this C# dll 
        /// </summary>
        /// <param name="packet">byte array of data, that should be store at FX3 source filepath or byte_array</param>
        /// <param name="packetlength">length of packet data in byte</param>
        private void handleRxData(ref byte[] packet, int packetlength) {    // USB RX File
            try {
                // Time mode writes each packet whole, and only to a file; time mode into memory
                // stores nothing.
                if (FX3_Access_ms) {
                    if (FX3_Access2File)
                        filewriter.Write(packet, 0, packetlength);
                } else {
                    // In byte mode, XferBytes already includes this packet, so the packet starts
                    // at XferBytes - packetlength, and a packet that runs past FX3_IO_bytes is cut
                    // to the bytes still wanted. Example: with a limit of 100000 and 32768-byte
                    // transfers, XferBytes is 131072 after the fourth, so 32768 + 100000 - 131072
                    // = 1696 bytes are stored at offset 98304, ending exactly at 100000.
                    if (FX3_Access2File)
                        filewriter.Write(packet, 0, FX3_IO_bytes >= XferBytes ? packetlength : (int)(packetlength + FX3_IO_bytes - XferBytes));
                    else
                        Array.Copy(packet, 0, FX3_Read_Array, (int)XferBytes - packetlength, FX3_IO_bytes >= XferBytes ? packetlength : (int)(packetlength + FX3_IO_bytes - XferBytes));
                }
            } catch (Exception) {
                XferFailed = true;
                if (info)
                    Console.WriteLine("... command exception ...");
            }
        }

        private bool fx3_readFile2Data(string filepath) {   // USB TX File
            try {
                // A missing file fails before any transfer starts.
                if (!File.Exists(filepath))
                    return false;
                filestream = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                filereader = new BinaryReader(filestream);
                asyn_FX3(false);
                
                filereader.Close();
                filestream.Close();
                // Returns true once the stream ends, whatever the individual transfers did.
                return true;
            } catch (Exception) {
                // The file is released on failure too.
                if (filestream != null)
                    filestream.Close();
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// Packet data is generated from source file or from FX3_Write_Array and returned under packet and packetlength
        /// </summary>
        /// <param name="length">maximal length of packet to get the next tx data from source file or from FX3 write array</param>
        /// <param name="packet">packetdata which is generated and returned for the correct number of Transaction</param>
        /// <param name="packetlength">length of packetdata in byte</param>
        private void generateTxData(int length, out byte[] packet, out int packetlength) {
            packet = null;
            packetlength = 0;
            try {
                // Time mode from a file sends whatever the next read gives. At end of file,
                // FX3_IO_milliseconds becomes 0, so checkStopCondition ends the stream on its next
                // check.
                if (FX3_Access_ms) {
                    if (FX3_Access2File) {
                        packet = new byte[length];
                        packetlength = filereader.Read(packet, 0, packet.Length);
                        if (packetlength == 0) {
                            if (info)
                                Console.WriteLine("... end of source file ...");
                            FX3_IO_milliseconds = 0;
                        }
                    } else {
                        // Time mode from memory supplies no data, so the transfer is queued with
                        // length 0.
                        packet = null;
                        packetlength = 0;
                    }
                } else {
                    // In byte mode, XferBytes counts bytes already queued; once it reaches the
                    // limit, no packet is made and the length stays 0.
                    if (XferBytes >= FX3_IO_bytes)
                        return;
                    int l;
                    // The packet size is the smaller of the buffer size and the bytes left.
                    // Example: a limit of 40000 with 32768 already queued and a BufSize of 32768
                    // gives 7232.
                    if ((FX3_IO_bytes - XferBytes) >= length)
                        l = length;
                    else
                        l = (int)(FX3_IO_bytes - XferBytes);

                    packet = new byte[l];
                    if (FX3_Access2File) {
                        packetlength = filereader.Read(packet, 0, packet.Length);
                        if (packetlength == 0) {
                            if (info)
                                Console.WriteLine("... end of source file ...");
                            // End of file before the byte count is reached sets the limit to 0, so
                            // the stream stops at the next check.
                            FX3_IO_bytes = 0;
                        }
                    } else {
                        packetlength = l;
                        // The source offset is the count already queued, so the packets follow
                        // each other through FX3_Write_Array.
                        Array.Copy(FX3_Write_Array, (int)XferBytes, packet, 0, packet.Length);
                    }
                }
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
            }
        }

        /// <summary>
        /// Method to evaluate when Data Transfer with FX3 can be stoped.
        /// </summary>
        private bool checkStopCondition() {
            // Any one cause ends the stream: the stop flag, a failed receive, and then either the
            // time limit measured from t0 in time mode or the byte count otherwise.
            if (_stopXfer)
                return true;
            if (XferFailed)
                return true;

            if (FX3_Access_ms) {
                if ((DateTime.Now - t0).TotalMilliseconds >= FX3_IO_milliseconds)
                    return true;
            } else if (XferBytes >= FX3_IO_bytes) {
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asynchron Datentransfer zwischen FX3 und Datenquelle/-ziel
        /// </summary>
        /// <param name="RxNTx">Flag, um festzustellen, ob vom FX3 (true) oder zum FX3 (false) Daten transferiert werden.</param>
        public void asyn_FX3(bool RxNTx) {
            this.RxNTx = RxNTx;
            // The chosen endpoint sets all the sizes below and carries every transfer of the
            // stream.
            if (RxNTx)
                DataEP = DataEP_In;
            else
                DataEP = DataEP_Out;
            
            // Endpoints with 16384-byte packets use 2 packets per transfer and 32 queued
            // transfers, that is 32768 bytes each and 1 MiB pending. Other endpoints use 16
            // packets and 4 transfers; a 1024-byte endpoint gets 16384-byte transfers and 64 KiB
            // pending.
            if (DataEP.MaxPktSize == 16384) {
                PPX = 2;
                QueueSize = 32;
            } else {
                PPX = 16;
                QueueSize = 4;
            }

            // Größe des Datenpakets, welcher im Pipebuffer liegt
            BufSize = DataEP.MaxPktSize * PPX;
            // Gives the endpoint the transfer size that LockNLoad and XferData use.
            DataEP.XferSize = BufSize;

            // The slot arrays are only created here; LockNLoad fills, pins and releases them.
            byte[][] cBufs = new byte[QueueSize][];
            byte[][] xBufs = new byte[QueueSize][];
            byte[][] oLaps = new byte[QueueSize][];
            ISO_PKT_INFO[][] pktsInfo = new ISO_PKT_INFO[QueueSize][];
            GCHandle handleIsoPktInfos = GCHandle.Alloc(cBufs[0], GCHandleType.Pinned);
            GCHandle handlebuf = GCHandle.Alloc(xBufs[0], GCHandleType.Pinned);
            GCHandle handleOverlap = GCHandle.Alloc(oLaps[0], GCHandleType.Pinned);
            GCHandle handleControlBuffer = GCHandle.Alloc(pktsInfo[0], GCHandleType.Pinned);

            try {
                // Runs the whole stream and returns only after it has stopped. A
                // NullReferenceException thrown inside is swallowed here.
                LockNLoad(cBufs, xBufs, oLaps, pktsInfo);
            } catch (NullReferenceException e) {
                e.GetBaseException();
            }

            handleIsoPktInfos.Free();
            handlebuf.Free();
            handleOverlap.Free();
            handleControlBuffer.Free();
        }

        /// <summary>
        /// Reference:   http://www.cypress.com/?docID=41473
        /// Pre-setup of the buffers and the containers for ISO_packets
        /// </summary>
        /// <param name="cBufs">contains control buffer for asynchored usb data transfer</param>
        /// <param name="xBufs">contains data payload of asynchored usb data transfer</param>
        /// <param name="oLaps">contains overlapped buffer for asynchored usb data transfer</param>
        /// <param name="pktsInfo">contains information structure for ISO usb data transfer, here: not valid</param>
        public unsafe void LockNLoad(byte[][] cBufs, byte[][] xBufs, byte[][] oLaps, ISO_PKT_INFO[][] pktsInfo) {
            // One pin handle per slot and buffer kind. The buffers must stay pinned from
            // BeginDataXfer until the release below, since the driver works on their addresses.
            GCHandle[] pinnedControl = new GCHandle[QueueSize];
            GCHandle[] pinnedData = new GCHandle[QueueSize];
            GCHandle[] pinnedInfos = new GCHandle[QueueSize];
            GCHandle[] pinnedOvlp = new GCHandle[QueueSize];

            for (int j = 0; j < QueueSize; j++) {
                // Control buffer: 38 bytes, plus room for the data when the endpoint uses buffered
                // mode.
                cBufs[j] = new byte[38 + (DataEP.XferMode == XMODE.BUFFERED ? BufSize : 0)];
                xBufs[j] = new byte[BufSize];

                // The overlap buffer is at least as large as both OVERLAPPED and the library's
                // signal size.
                int sigSize = Math.Max((int)CyConst.OverlapSignalAllocSize, sizeof(OVERLAPPED));
                oLaps[j] = new byte[sigSize];
                pktsInfo[j] = new ISO_PKT_INFO[PPX];

                // Pin the arrays:
                pinnedControl[j] = GCHandle.Alloc(cBufs[j], GCHandleType.Pinned);
                pinnedData[j] = GCHandle.Alloc(xBufs[j], GCHandleType.Pinned);
                pinnedInfos[j] = GCHandle.Alloc(pktsInfo[j], GCHandleType.Pinned);
                pinnedOvlp[j] = GCHandle.Alloc(oLaps[j], GCHandleType.Pinned);

                // Setup overlap structure with Windows event:
                // The struct is read from the pinned bytes, given a new event, and written back.
                // The event must live in the pinned buffer the driver signals.
                OVERLAPPED ovLapStatus = (OVERLAPPED)Marshal.PtrToStructure(pinnedOvlp[j].AddrOfPinnedObject(), typeof(OVERLAPPED));

                ovLapStatus.hEvent = PInvoke.CreateEvent(0, 0, 0, 0);

                Marshal.StructureToPtr(ovLapStatus, pinnedOvlp[j].AddrOfPinnedObject(), true);

                int len;

                // Receive slots are queued for a full BufSize at once. Send slots are queued
                // empty, and XferData fills them on its first pass.
                if (RxNTx) {
                    len = BufSize;
                } else {
                    len = 0;
                }

                // Starts this slot's transfer, so QueueSize transfers are pending before XferData
                // begins waiting on them.
                DataEP.BeginDataXfer(ref cBufs[j], ref xBufs[j], ref len, ref oLaps[j]);
            }


            // Blocks for the whole stream.
            XferData(cBufs, xBufs, oLaps, pktsInfo, pinnedOvlp);

            // After the stream, each slot's event is closed and its pins are freed.
            for (int n = 0; n < QueueSize; n++) {
                OVERLAPPED ovLapStatus = (OVERLAPPED)Marshal.PtrToStructure(pinnedOvlp[n].AddrOfPinnedObject(), typeof(OVERLAPPED));
                PInvoke.CloseHandle(ovLapStatus.hEvent);  // Done with the hEvent. Close it!

                pinnedControl[n].Free();
                pinnedData[n].Free();
                pinnedInfos[n].Free();
                pinnedOvlp[n].Free();

                cBufs[n] = null;
                xBufs[n] = null;
                oLaps[n] = null;
            }
            GC.Collect();
        }

        public void XferData(byte[][] cBufs, byte[][] xBufs, byte[][] oLaps, ISO_PKT_INFO[][] pktsInfo, GCHandle[] handleOverlap) {
            // i walks the slots in the order they were queued and wraps at QueueSize, so
            // completions are taken in order: 0, 1, 2, 3, 0 with 4 slots.
            int i = 0;
            int len = 0;

            // The counters are reset here, so each stream starts from zero.
            XferBytes = 0;
            XferFailed = false;
            OVERLAPPED ovLapStatus = new OVERLAPPED();

            uint timeout;
            // A receive waits at most 500 ms for each transfer, and a send up to 100000 ms.
            if (RxNTx)
                timeout = 500;
            else
                timeout = 100000;
            t0 = DateTime.Now;

            while (!checkStopCondition()) {
                ovLapStatus = (OVERLAPPED)Marshal.PtrToStructure(handleOverlap[i].AddrOfPinnedObject(), typeof(OVERLAPPED));


                // On a timeout, the endpoint is aborted and the event is waited on again, so the
                // slot can be finished and queued anew.
                bool completed = DataEP.WaitForXfer(ovLapStatus.hEvent, timeout);
                if (!completed) {
                    DataEP.Abort();
                    PInvoke.WaitForSingleObject(ovLapStatus.hEvent, timeout);
                }

                // len receives the number of bytes this slot moved; only a receive counts them
                // here.
                if (DataEP.FinishDataXfer(ref cBufs[i], ref xBufs[i], ref len, ref oLaps[i])) {
                    if (RxNTx) {
                        XferBytes += len;
                        handleRxData(ref xBufs[i], len);
                    }
                } else if (completed && RxNTx) {
                    // A receive transfer that completed with an error, as when the board is gone,
                    // ends the stream. One that timed out is queued again.
                    XferFailed = true;
                }

                // Requeue: a receive asks for a full buffer, and a send gets the next packet, or
                // length 0 once the data runs out.
                if (RxNTx)
                    len = BufSize;
                else {
                    // The packet is copied into the pinned buffer, which the queued transfer uses.
                    byte[] packet;
                    generateTxData(BufSize, out packet, out len);
                    if (len > 0)
                        Array.Copy(packet, xBufs[i], len);
                }
                DataEP.BeginDataXfer(ref cBufs[i], ref xBufs[i], ref len, ref oLaps[i]);

                // A send counts bytes when they are queued, not when they complete, so the byte
                // limit is met as soon as the last packet is queued.
                if (!RxNTx)
                    XferBytes += len;

                i++;

                if (i == QueueSize)
                    i = 0;

                // Yields the thread between slots.
                System.Threading.Thread.Sleep(0);
            }
            // After the stop, a short pause, then Abort cancels the transfers still pending before
            // LockNLoad frees their buffers.
            System.Threading.Thread.Sleep(10);
            DataEP.Abort();
        }
        #endregion
    }
}
