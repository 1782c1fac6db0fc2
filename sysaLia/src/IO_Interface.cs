/*
 * Lists what each link must provide: opening, closing and firmware flashing, vendor requests, a
 * request and reply exchange, and streaming in either direction, either by byte count into an
 * array or a file, or by milliseconds into a file.
 */
namespace sysaLia {
    /// <summary>
    /// The link that carries the command frames and the stream: IO_Interface_USB, IO_Interface_LAN
    /// and IO_Interface_COM implement it.
    /// </summary>
    internal interface IO_Interface {
        string io_interface { get; set; }
        bool stopXfer { get; set; }

        bool OpenInterface();
        bool OpenGeneralInterface();
        bool CloseInterface();
        bool FlashFirmware(string filepath, string target);
        /// <summary>
        /// Results come back through out parameters and the bool reports success, so callers test
        /// it before using them.
        /// </summary>
        bool getInterfaceParameter(out string[] parameter);
        bool VendorRequest(byte command, byte direction, ushort i2c_slave_address, ushort i2c_memory_address, int len, byte[] data);
        bool ctrl_setProtocolCommand(byte[] requestbuffer, out byte[] receivebuffer);

        bool stream_getData_array(uint numberOfBytes, out byte[] byte_array);
        bool stream_getData_size(uint numberOfBytes, string filepath);
        bool stream_getData_ms(uint milliseconds, string filepath);
        bool stream_setData_array(uint numberOfBytes, byte[] byte_array);
        bool stream_setData_size(uint numberOfBytes, string filepath);
        bool stream_setData_ms(uint milliseconds, string filepath);
    }
}
