using System;
using System.IO;

namespace sysaLia {
    /// <summary>
    /// Builds the command frames, sends them over the link chosen by the interface name and checks
    /// the replies. Request and reply: 0xAB, unit, id_deltaboard, id_pc, link, command, payload
    /// length (4 bytes little-endian), 0xBA, then the payload.
    /// </summary>
    internal class Protocol_Interface {
        public IO_Interface io_if;
        public bool info;
        private byte link;

        /// <summary>
        /// "COM..." takes the serial port, "usb..." the USB board, and any other name is an IP
        /// address.
        /// </summary>
        public Protocol_Interface(string io_interface, bool info) {
            this.info = info;
            if (io_interface.StartsWith("COM")) {
                io_if = new IO_Interface_COM(io_interface, info);
                link = Protocol_Constants.id_uart;
            } else if (io_interface.StartsWith("usb")) {
                io_if = new IO_Interface_USB(io_interface, info);
                link = Protocol_Constants.id_usb;
            } else {
                io_if = new IO_Interface_LAN(io_interface, info);
                link = Protocol_Constants.id_ethernet;
            }
        }

        public bool sendHeartbeat(byte unit) {
            byte[] feedback;
            return protocol_template(unit, Protocol_Constants.cmd_heartbeat, new byte[0], out feedback);
        }

        public bool setDebugIOs(byte io_vector) {
            byte[] feedback;
            return protocol_template(Protocol_Constants.id_steuereinheit, Protocol_Constants.cmd_ctrl_setios, new byte[] { io_vector }, out feedback);
        }

        public bool routeUART(byte target) {
            byte[] feedback;
            return protocol_template(Protocol_Constants.id_steuereinheit, Protocol_Constants.cmd_ctrl_routeuart, new byte[] { target }, out feedback);
        }

        public bool reloadEthernetParameter() {
            byte[] feedback;
            return protocol_template(Protocol_Constants.id_daten_io, Protocol_Constants.cmd_io_reload_lan, new byte[0], out feedback);
        }

        /// <summary>
        /// Payload: flash id, start address (4 bytes little-endian), then the file's bytes.
        /// </summary>
        public bool writeFlashMemory(byte unit, byte flash, int address, string file) {
            byte[] feedback;
            byte[] attachment;
            byte[] head = new byte[5];
            head[0] = flash;
            BitConverter.GetBytes(address).CopyTo(head, 1);
            if (!fileAttachment(head, file, out attachment))
                return false;
            return protocol_template(unit, Protocol_Constants.cmd_writeflash, attachment, out feedback);
        }

        /// <summary>
        /// Payload: flash id, start address and length (4 bytes little-endian each). The bytes read
        /// are written into file.
        /// </summary>
        public bool readFlashMemory(byte unit, byte flash, int address, int length, string file) {
            byte[] feedback;
            byte[] attachment = new byte[9];
            attachment[0] = flash;
            BitConverter.GetBytes(address).CopyTo(attachment, 1);
            BitConverter.GetBytes(length).CopyTo(attachment, 5);
            if (!protocol_template(unit, Protocol_Constants.cmd_readflash, attachment, out feedback))
                return false;
            try {
                File.WriteAllBytes(file, feedback);
                return true;
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... command exception ...");
                return false;
            }
        }

        /// <summary>
        /// Programs the target FPGA directly with the file: target id, then the file's bytes.
        /// </summary>
        public bool ReKonf_File(byte target, string file) {
            byte[] feedback;
            byte[] attachment;
            if (!fileAttachment(new byte[] { target }, file, out attachment))
                return false;
            return protocol_template(Protocol_Constants.id_steuereinheit, Protocol_Constants.cmd_ctrl_rekonf_direct, attachment, out feedback);
        }

        /// <summary>
        /// Programs the target FPGA with the bitfile in its flash.
        /// </summary>
        public bool ReKonf_Flash(byte target) {
            byte[] feedback;
            return protocol_template(Protocol_Constants.id_steuereinheit, Protocol_Constants.cmd_ctrl_rekonf_flash, new byte[] { target }, out feedback);
        }

        /// <summary>
        /// Sends one frame and returns true when the reply carries the same command in byte 5;
        /// feedback is the reply payload.
        /// </summary>
        public bool protocol_template(byte unit, byte command, byte[] attachment, out byte[] feedback) {
            feedback = new byte[0];
            byte[] request = new byte[11 + attachment.Length];
            request[0] = 0xAB;
            request[1] = unit;
            request[2] = Protocol_Constants.id_deltaboard;
            request[3] = Protocol_Constants.id_pc;
            request[4] = link;
            request[5] = command;
            BitConverter.GetBytes(attachment.Length).CopyTo(request, 6);
            request[10] = 0xBA;
            attachment.CopyTo(request, 11);

            byte[] reply;
            if (!io_if.ctrl_setProtocolCommand(request, out reply))
                return false;
            if (reply.Length < 11 || reply[5] != command) {
                if (info)
                    Console.WriteLine("... command refused ...");
                return false;
            }
            feedback = new byte[reply.Length - 11];
            Array.Copy(reply, 11, feedback, 0, feedback.Length);
            return true;
        }

        /// <summary>
        /// The attachment is head followed by the file's bytes.
        /// </summary>
        private bool fileAttachment(byte[] head, string file, out byte[] attachment) {
            attachment = null;
            try {
                byte[] data = File.ReadAllBytes(file);
                attachment = new byte[head.Length + data.Length];
                head.CopyTo(attachment, 0);
                data.CopyTo(attachment, head.Length);
                return true;
            } catch (Exception) {
                if (info)
                    Console.WriteLine("... file could not be read ...");
                return false;
            }
        }
    }
}
