/*
 * Holds the byte values for the board protocol and the USB link. Header IDs and command codes are
 * compared with request bytes 1, 2 and 5 to decide on progress output. Endpoint addresses and
 * vendor request codes are used when opening the device and writing the EEPROM, and
 * tx_ctrl_packetsize sets the size of the request pieces.
 */
namespace sysaLia {
    class Protocol_Constants {
        #region Protokoll Header ID
        public const byte id_pc = 0x01;
        public const byte id_deltaboard = 0x02;

        public const byte id_usb = 0x01;
        public const byte id_ethernet = 0x02;
        public const byte id_uart = 0x03;

        public const byte id_nutzer_fpga = 0x01;
        public const byte id_steuereinheit = 0x02;
        public const byte id_daten_io = 0x03;
        public const byte id_konnektor = 0x04;

        public const byte id_debug_programmer = 0xFF;
        #endregion

        #region Protokoll - Kommandos
        //Basis Kommandos
        public const byte cmd_heartbeat = 0xFF;
        public const byte cmd_debuginfo = 0xFE;
        public const byte cmd_debugreset = 0xFD;
        public const byte cmd_readflash = 0xFC;
        public const byte cmd_writeflash = 0xFB;

        //ControlCommands
        public const byte cmd_ctrl_rekonf_flash = 0x01;
        public const byte cmd_ctrl_rekonf_direct = 0x02;
        public const byte cmd_ctrl_setios = 0x03;
        public const byte cmd_ctrl_routeuart = 0x04;

        //IO Schnittstellenkommandos
        public const byte cmd_io_reload_lan = 0x01;

        #endregion

        /// <summary>
        /// Largest piece of a control request sent at once, and the size of the full reads of a
        /// reply on the USB path.
        /// </summary>
        public const int tx_ctrl_packetsize = 1024;

        #region Library specific Constants
        /// <summary>
        /// Both open methods and the USB board search match devices on this VID/PID pair.
        /// </summary>
        public const int cyboot_VID = 0x04B4;                                               // EZ700 Bootloader VID 
        public const int cyboot_PID = 0x00F3;                                               // EZ700 Bootloader PID 

        /// <summary>
        /// 0x82 and 0x86 have bit 7 set, which in USB marks an IN endpoint (device to host); 0x02
        /// and 0x04 are OUT endpoints.
        /// </summary>
        public const byte CtrlEP_Out_Nr = 0x02;
        public const byte CtrlEP_In_Nr = 0x82;
        public const byte DataEP_Out_Nr = 0x04;
        public const byte DataEP_In_Nr = 0x86;

        public const byte READ_FIRMWARE_VERSION = 0x10;
        public const byte WRITE_I2C_EEPROM = 0x1B;
        public const byte RESET_DEVICE = 0x20;
        #endregion
        public const int flash_addr_ethernet_parameter = 0x00540000;

    }
}
