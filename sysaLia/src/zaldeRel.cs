using System;
using System.Linq;
using System.Threading;
using System.IO;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using CyUSB;                                                        // needed for enumerating USB devices

/** \addtogroup zaldeRel_lib BaseDLL
* @{
* sysaLia contains primary deltaboard function like sending specific commands to the deltaboard or 
* read/write data streams.\n 
* Once an instance of the base class is created various functions for different topics will be provided.\n 
* If an action is not specific to the current instance sysaLia provides static function alternatives \n
* where all dependencies like the io interface (com or usb) must be provided a a reference to a zaldeRel instance. 
* (e.g. check usb ports, read ethernet parameters, etc.) */ 
namespace sysaLia
{
    /** \brief Primary base class for deltaboard connection and transfer interfaces provided by sysaLia */
    public class zaldeRel
    {
        /** private member which relates to the selected io interface (com or usb port) */
        private Protocol_Interface prot_if;         
        /** private member which indicates weather the selected io interface is already opened or not */
        private bool if_open;
        /** public member which indicates and enables various info logs to provide information for debugging */
        public bool info;

        /** private member which indicates weather the read_thread was already started to continuously read down link data */
        private bool read_started;
        /** private member which indicates weather the write_thread was already started to continuously write up link data */
        private bool write_started;

        /** private member read_thread which is spawned and destroyed during streaming to continuously read down link data */
        private Thread read_thread;
        /** private member write_thread which is spawned and destroyed during streaming to continuously write up link data */
        private Thread write_thread;
        /** primitive function to get internal the target reference ID */
        private static byte getID(string name)
        {
            // The names are matched exactly, so the match is case sensitive. Any other string
            // yields 0, which every caller treats as an invalid target.
            if (name.Equals("user")) { return Protocol_Constants.id_nutzer_fpga; }
            if (name.Equals("conn")) { return Protocol_Constants.id_konnektor; }
            if (name.Equals("ctrl")) { return Protocol_Constants.id_steuereinheit; }
            if (name.Equals("data_io")) { return Protocol_Constants.id_daten_io; }
            return 0;
        }

        /** 
        * \brief Constructor of zaldeRel class generating internal objects and variables. \n 
        * If info is true the Constructor will output info messages via console.
        */
        public zaldeRel(string io_interface, bool info)
        {
            // Constructing does not open the interface. OpenInterface must succeed first, or every
            // ctrl_ and stream_ call returns false.
            prot_if = new Protocol_Interface(io_interface, info);
            this.info = info;
        }

        /**
        * \brief Platform independent function which opens the io interface for follow up data transfer.
        * @return boolean indicates function success
        */
        public bool OpenInterface()
        {
            // if_open holds whether the interface is open, and every instance method uses it as
            // its precondition.
            if_open = prot_if.io_if.OpenInterface();
            return if_open;
        }

        /** 
        * \brief Platform independent function which closes the io interface after data transfer.
        * @return boolean indicates function success
        */
        public bool CloseInterface()
        {
            // The stop flag is raised before closing so that any streaming thread started by
            // stream_readData_start or stream_writeData_start leaves its loop. The short sleep
            // gives it time to notice before the interface goes away.
            prot_if.io_if.stopXfer = true;          // to be really sure; this is done even if no streaming process was running before
            Thread.Sleep(10);
            if_open = !prot_if.io_if.CloseInterface();
            return !if_open;
        }


        /** 
        * \brief Platform independent function which generates a heartbeat and return the information if the according target is reachable.
        * \param target must be one of {"user", "conn", "ctrl"} 
        * @return boolean indicates function success
        */
        public bool ctrl_heartbeat(string target)
        {
            // Target validation comes before the open check, so an unknown name is always reported
            // on the console, even when info is false.
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.sendHeartbeat(trg_id);
        }

        /** 
        * \brief Platform independent function which sets the two direct io pins to the FPGA for basic debug reasons.\n
        * Any vector will be set that way that the debug vector translates to a pin toggling \n
        * required endian and order: "msb::0b0000000:io1:io0":lsb \n
        * @return boolean indicates function success
        */
        public bool ctrl_setDebugIOs(byte io_vector)
        {
          try
          {
            // Only the top two bits are rejected here; for example 0x40 or 0x80 fails, while 0x03
            // passes, and so does 0x3C, because bits 2 to 5 are not checked.
            if ((io_vector & 0xC0) != 0x00) { if(prot_if.info) { Console.WriteLine("... incorrect io vector ..."); } return false; }
            if (!if_open) { if(prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.setDebugIOs(io_vector);    
          }
          catch (Exception e)
          {
            // Any exception from the protocol layer is reported only as false. Details are
            // dropped, and printed only when info is set.
            if (prot_if.info) { Console.WriteLine("... command exception ..."); }
            return false;
          }
        }

        /** 
        * \brief Platform independent function which routes the single wire deltaboard UART to any target (USB can not be routed).\n
        * \param target must be one of {"ctrl", "user"} 
        * @return boolean indicates function success
        */
        public bool ctrl_route_UART(string target)
        {
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.routeUART(trg_id);
        }

        /** 
        * \brief Platform independent function which sets the ethernet parameter used in the firmware.\n
        * Parameter are stored into the flash and itt takes an additional stm32 USER event to re-read parameter !\n
        * \param mac must match the format "xx:xx:xx:xx:xx:xx",ip must match the format "xxx.xxx.xxx.xxx",
        * \param sub must match the format "xxx.xxx.xxx.xxx" and gwip must match the format  "xxx.xxx.xxx.xxx"
        * @return boolean indicates function success
        */
        public bool ctrl_saveEthernetParameter(string mac, string ip, string subnet, string gateway)
        {
        try {
            string file = "tempfile.bin";

            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }

            // check if correctly formated
            IPAddress ip_parser;
            // TryParse also accepts short forms. For example "10" parses as an address but splits
            // into one part, so the length checks after Split are what enforce four dotted fields.
            // ip_parser itself is discarded.
            if (!IPAddress.TryParse(ip, out ip_parser) || 
                !IPAddress.TryParse(subnet, out ip_parser) || 
                !IPAddress.TryParse(gateway, out ip_parser))
            { if(prot_if.info) { Console.WriteLine("... ip format; use xx.xx.xx.xx ..."); } return false; }
            // The pattern is not anchored at the start, so extra leading text can still match. The
            // Split count below is what enforces exactly six groups.
            if (!Regex.IsMatch(mac, @"(([a-f]|[0-9]|[A-F]){2}\:){5}([a-f]|[0-9]|[A-F]){2}\b"))
            { if (prot_if.info) { Console.WriteLine("... mac format; use xx:xx:xx:xx:xx:xx ..."); } return false; }

            // pepare data stream for flash
            using (var br = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                // split strings to byte arrays
                string[] mac_array = mac.Split(':');
                // Each group is later read as base 16 by Convert.ToByte. A group that is not valid
                // hex throws, and the outer catch turns that into false.
                if (mac_array.Length != 6) { if (prot_if.info) { Console.WriteLine("... mac address parse error ..."); } return false; }
                string[] ip_array = ip.Split('.');
                if (ip_array.Length != 4) { if (prot_if.info) { Console.WriteLine("... ip address parse error ..."); } return false; }
                string[] subnet_array = subnet.Split('.');
                if (subnet_array.Length != 4) { if (prot_if.info) { Console.WriteLine("... subnet mask address parse error ..."); } return false; }
                string[] gateway_array = gateway.Split('.');
                if (gateway_array.Length != 4) { if (prot_if.info) { Console.WriteLine("... gateway address parse error ..."); } return false; }

                // convert string to bytes
                for (int i=0; i<6; i++) { br.Write(Convert.ToByte(mac_array[i],16)); }
                // The flash record layout is 6 MAC bytes, then 4 IP, 4 subnet and 4 gateway bytes,
                // 18 bytes in all, in this exact order. The load functions read back the same
                // order.
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(ip_array[i]));  }
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(subnet_array[i])); }
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(gateway_array[i])); }
                // The writer must be closed before the flash write below opens the same file.
                // Otherwise buffered bytes may not have reached the disk yet.
                br.Close();
            }

            // write data to flash memory (startadress can not be changed; its an int number not a byte array for convenience)
            if (!ctrl_writeFlashData("ctrl", Protocol_Constants.flash_addr_ethernet_parameter, file)) { return false; }
            // The temporary file has a fixed name in the working directory, and the load functions
            // use the same name. Two calls running at once would overwrite each other's data.
            if (File.Exists(file)) { File.Delete(file); }

            // Writing the flash alone does not change the running settings. This reload makes the
            // firmware pick up the new values.
            return prot_if.reloadEthernetParameter();   // triggers intern parameter reload without rebooting the firmware
        }
        catch (Exception e)
        {
            // Exceptions from file IO, Byte.Parse or Convert.ToByte all end here as false.
            if (prot_if.info) { Console.WriteLine("... command exception ..."); }
            return false;
        }
      }

        /** 
        * \brief Platform independent function which reads the ethernet parameter used in the firmware.\n
        * \param[out] mac, address which will be formated as "xx:xx:xx:xx:xx:xx",
        * \param[out] ip, address which will be formated as "xxx.xxx.xxx.xxx",
        * \param[out] subnet mask, address which will be formated as "xxx.xxx.xxx.xxx"
        * \param[out] gateway ip, address which will be formated as "xxx.xxx.xxx.xxx"
        * @return boolean indicates function success
        */
        public bool ctrl_loadEthernetParameter(out string mac, out string ip, out string subnet, out string  gateway)
        {
            // init output
            string file = "tempfile.bin";
            mac = "";
            ip = "";
            subnet = "";
            gateway = "";

            try {
                // flash-interface: read parameter from flash 
                if (!ctrl_readFlashData("ctrl", Protocol_Constants.flash_addr_ethernet_parameter, 22, file)) { return false; }

                // pepare data stream to output strings
                using (var br = new BinaryReader(File.Open(file, FileMode.Open)))
                {
                    // C# evaluates operands left to right, so the bytes come out in stored order.
                    // PadLeft keeps two digits per byte; for example 0x0A becomes "a" and then
                    // "0a". Hex digits come out in lower case.
                    mac     = Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + 
                              Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0');
                    // The address bytes are printed in decimal, for example 192 gives "192". No
                    // padding is applied.
                    ip      = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    subnet  = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    gateway = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    br.Close();
                }
                // The file is deleted only on the success path. An exception while reading leaves
                // it on disk.
                if (File.Exists(file)) { File.Delete(file); }

                return true;
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
      }

        /**
        * \brief Platform independent function which stores an individual bitfile into the flash memory.
        * \param target must be one of {"user", "ctrl"}, filepath must be a complete path to a binary file to be transfered            
        * @return boolean indicates function success
        */
        public bool ctrl_saveBitfile(string target, string filepath)
        {
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            // The first argument here is the control unit, not the target ID. The firmware decides
            // which target's flash receives the file.
            return prot_if.writeFlashMemory(Protocol_Constants.id_steuereinheit, trg_id, 0, filepath);     // write to flash commnad (fw will automatically route to flash memory of the target)
        }

        /**
        * \brief Platform independent function which writes an individual bitfile via selectMap or FlashAS to target FPGA.
        * \param target must be one of {"user", "ctrl", "data"}, filepath must be a complete path to a binary file to be transfered            
        * @return boolean indicates function success
        */
        public bool ctrl_progBitfile(string target, string filepath)
        {
          try
          {
            // Target "data_io" (ID 3) can only be programmed over a COM port. This is checked
            // before the general ID check, so the COM rule applies first.
            if (!prot_if.io_if.io_interface.StartsWith("COM") && getID(target) == Protocol_Constants.id_daten_io) { 
                if (prot_if.info) { Console.WriteLine("... io interface configuration only by COM Port ..."); } return false; 
           }

            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.ReKonf_File(trg_id, filepath);            // write to fpga via programming-if with file
          }
          catch (Exception e)
          {
            if (prot_if.info) { Console.WriteLine("... command exception ..."); }
            return false;
          }
        }

        /** 
        * \brief Platform independent function which triggers the firmware to write a fpga with a bitfile stored in the local flash memory.\n
        * \param target must be one of {"user", "ctrl", "data"} 
        * @return boolean indicates function success
        */
        public bool ctrl_reloadBitfile(string target)
        {
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.ReKonf_Flash(trg_id);            // write to fpga via programming-if from flash memory
        }

        /** 
        * \brief Platform independent function which sends generic protocol to specified target.\n 
        * \param target, attachment, and feedback must be byte arrays !\n
        * \param target must be one of {"user", "conn", "ctrl"}, feedback (8bit payload) will be provided if return value is true 
        * @return boolean indicates function success
        */
        public bool ctrl_sendCommand(string target, byte command, byte[] attachment, out byte[] feedback)
        {
            // init output
            feedback = new byte[0]{ };
            // A null attachment is sent as an empty payload, so protocol_template never receives
            // null.
            if (attachment == null) { attachment = new byte[0] { }; }

            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.protocol_template(trg_id, command, attachment, out feedback);
        }


        /** 
        * \brief Platform independent function which starts reading down stream data continuously.\n 
        * \param filepath file path where received data shouls be written into.\n
        * filepath can be empty "" so that data will not be saved into file.\n
        * Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * @return boolean indicates function success
        */
        public bool stream_readData_start(string filepath)
        {
            // Continuous streaming is only offered on USB. Any interface name starting with "COM"
            // is refused.
            if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
            }
            // The flag blocks a second reader thread on the same interface. It is only cleared by
            // stream_readData_stop, not when the thread ends by itself.
            if (this.read_started) { if (prot_if.info) { Console.WriteLine("... process already started ..."); } return false; }
            if (if_open)
            {
                // Both stream directions share this one stop flag. Starting a stream clears a stop
                // left by an earlier one, and stopping either stream stops both.
                prot_if.io_if.stopXfer = false;
                //Use a lambda expression to start read task as a background thread
                this.read_thread = new Thread(() => prot_if.io_if.stream_getData_ms(uint.MaxValue, filepath));
                this.read_thread.Start();

                this.read_started = true;
                return true;
            }
            else
            {
                if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which stops reading down stream data.\n 
        * @return boolean indicates function success
        */
        public bool stream_readData_stop()
        {
            if (!this.read_started) { if (prot_if.info) { Console.WriteLine("... process not yet started ..."); } return false; }
            if (if_open)
            {
                // The thread is not joined. Raising the flag and waiting 10 ms is all the stop
                // does, so the worker may still be finishing when this returns true.
                prot_if.io_if.stopXfer = true;
                this.read_started = false;
                // This short wait is all the stop waits; the thread may still be finishing
                // afterwards.
                Thread.Sleep(10);
                return true;
            }
            else
            {
                if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which starts writing up stream data continuously.\n 
        * \param filepath file path where received data shouls be read from. Please make sure a file exists !\n
        * Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * @return boolean indicates function success
        */
        public bool stream_writeData_start(string filepath)
        {
            if (prot_if.io_if.io_interface.StartsWith("COM")) {
                if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
            }
            // The flag blocks a second writer thread. It is only cleared by stream_writeData_stop.
            if (this.write_started) { if (prot_if.info) { Console.WriteLine("... process already started ..."); } return false; }
            if (if_open)
            {
                prot_if.io_if.stopXfer = false;
                //Use a lambda expression to start write task as a background thread
                this.write_thread = new Thread(() => prot_if.io_if.stream_setData_ms(uint.MaxValue, filepath));
                this.write_thread.Start();

                this.write_started = true;
                return true;
            }
            else
            {
                if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which stops writing up stream data.\n 
        * @return boolean indicates function success
        */
        public bool stream_writeData_stop()
        {
            if (!this.write_started) { if(prot_if.info) { Console.WriteLine("... process not yet started ..."); } return false; }
            if (if_open)
            {
                // This also ends a running read stream, because both directions poll the same
                // stopXfer flag.
                prot_if.io_if.stopXfer = true;
                this.write_started = false;
                Thread.Sleep(10);
                return true;
            }
            else
            {
                if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which reads down stream data and returns a byte array (definetly not developer frindely).\n 
        * \param numberOfBytes must match the length of the array to be read. Data is received without frame encoding. Mean data rates of 15MB/s can be achieved.\n
        * @return boolean indicates function success
        */
        public bool stream_readData_array(uint numberOfBytes, out byte[] value_array)
        {
            // On every failure path the caller receives null, not an empty array.
            value_array = null;
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                if (!if_open) { if(prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                else
                {
                    return prot_if.io_if.stream_getData_array(numberOfBytes, out value_array);
                }
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which reads down stream data and writes it into a file.\n 
        * Received data is raw data and not frame encoded. Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * \param numberOfBytes must match the length of the array to be read.\n 
        * filepath file path where received data shouls be written into.\n
        * @return boolean indicates function success
        */
        public bool stream_readData_size(uint numberOfBytes, string filepath)
        {
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                return prot_if.io_if.stream_getData_size(numberOfBytes, filepath);
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /**
        * \brief Platform independent function which reads down stream data and writes it into a file.\n
        * Received data is raw data and not frame encoded. Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * \param milliseconds is the number of ms from start to stop of reading process.\n
        * filepath file path where received data should be written into.\n
        * @return boolean indicates function success
        */
        public bool stream_readData_ms(uint milliseconds, string filepath)
        {
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                if (!if_open) { if(prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                return prot_if.io_if.stream_getData_ms(milliseconds, filepath);
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
      }

        /** 
        * \brief Platform independent function which writes up stream data with the payload of a byte array.\n 
        * \param numberOfBytes must match the length of the array to be write.\n
        * Data is transmitted without frame encoding. Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * @return boolean indicates function success
        */
        public bool stream_writeData_array(uint numberOfBytes, byte[] value_array)
        {
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                return prot_if.io_if.stream_setData_array(numberOfBytes, value_array);
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Platform independent function which writes up stream data with the payload of a byte array.\n 
        * \param numberOfBytes must match the length of the array to be read.\n
        * Received files is raw data and not frame encoded. Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * @return boolean indicates function success
        */
        public bool stream_writeData_size(uint numberOfBytes, string filepath)
        {
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                return prot_if.io_if.stream_setData_size(numberOfBytes, filepath);
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /**
        * \brief Platform independent function which writes up stream data with the payload of a byte array.\n
        * \param milliseconds is the number of ms from start to stop of reading process.\n
        * filepath file path where data to be written will be taken from.\n
        * Data is transmitted without frame encoding. Mean write rate is about 15MB/s with frame sizes around 50kB.\n
        * @return boolean indicates function success
        */
        public bool stream_writeData_ms(uint milliseconds, string filepath)
        {
            try {
                if (prot_if.io_if.io_interface.StartsWith("COM")) { 
                    if (prot_if.info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
                }
                if (!if_open) { if(prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
                return prot_if.io_if.stream_setData_ms(milliseconds, filepath);
            }
            catch (Exception e)
            {
                if (prot_if.info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Private function to read external flash data to a file.\n
        * \param target (to be revised) and length, and startadress (does not have to be 4 byte aligned).
        * @return boolean indicates function success
        */
        private bool ctrl_readFlashData(string target, int startaddress, int length, string filepath)
        {
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.readFlashMemory(trg_id, 0, startaddress, length, filepath);
        }

        /** \brief Private function to write external flash data from a file.\n
        * \param target (to be revised) and flash startadress (does not have to be 4 byte aligned).
        * @return boolean indicates function success
        */
        private bool ctrl_writeFlashData(string target, int startaddress, string filepath)
        {
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            if (!if_open) { if (prot_if.info) { Console.WriteLine("... interface not yet opened ..."); } return false; }
            return prot_if.writeFlashMemory(trg_id, 0, startaddress, filepath);
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_findDeltaboardUSBDevices which doesn't need a class instance.
        */
        public static bool ctrl_findDeltaboardUSBDevices( out byte[] usb_ports, bool info)
        {
        // init return
        usb_ports = new byte[0]{ };
        // The device scan runs in two passes. The first counts matching devices to size the
        // result, and the second fills it.
        int dev_found = 0;
        try {
            // enumerate
            USBDeviceList usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB);
            
            // count deltaboard
            for (int devices = 0; devices < usbDevices.Count; devices++) 
            {
                // A board matches only when vendor ID, product ID, manufacturer string and product
                // name prefix all agree. Any other device on the bus is ignored.
                if ((Protocol_Constants.cyboot_VID == usbDevices[devices].VendorID) && (Protocol_Constants.cyboot_PID == usbDevices[devices].ProductID)
                && usbDevices[devices].Manufacturer.Equals("TorroVia") && usbDevices[devices].Product.StartsWith("DeltaBoard")) { dev_found++; }
            }

            // list deltaboard
            if(dev_found > 0) {                
                usb_ports = new byte[dev_found];
                // The counter is reused as the write index for the second pass.
                dev_found = 0;
                for (int devices = 0; devices < usbDevices.Count; devices++) 
                {
                if ((Protocol_Constants.cyboot_VID == usbDevices[devices].VendorID) && (Protocol_Constants.cyboot_PID == usbDevices[devices].ProductID)
                && usbDevices[devices].Manufacturer.Equals("TorroVia") && usbDevices[devices].Product.StartsWith("DeltaBoard")) {
                        // What is returned is the USB bus address of each matching device, not its
                        // index in the device list.
                        usb_ports[dev_found] = usbDevices[devices].USBAddress;
                        dev_found++; }
                }
            } return true;
        }
        catch (Exception e)
        {
            if (info) { Console.WriteLine("... command exception ..."); }
            return false;
        }
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_heartbeat which doesn't need a class instance.
        */
        public static bool ctrl_heartbeat(string io_interface, string target, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            // Each static call builds, opens and closes its own connection, so it must not run on
            // an interface a zaldeRel instance already holds open.
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.sendHeartbeat(trg_id);
            // If closing fails, the command result is discarded and false is returned, even when
            // the command succeeded.
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_setDebugIOs which doesn't need a class instance.
        */
        public static bool ctrl_setDebugIOs(string io_interface, byte io_vector, bool info)
        {
        try
        {
            // Same top-two-bit rule as the instance version; bits 2 to 5 are not checked.
            if ((io_vector & 0xC0) != 0x00) { if (info) { Console.WriteLine("... incorrect io vector ..."); } return false; }
            bool ret;
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.setDebugIOs(io_vector);    
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }
        catch (Exception e)
        {
            if (info) { Console.WriteLine("... command exception ..."); }
            return false;
        }
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_route_UART which doesn't need a class instance.
        */
        public static bool ctrl_route_UART(string io_interface, string target, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.routeUART(trg_id);
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_saveEthernetParameter which doesn't need a class instance.
        */
        public static bool ctrl_saveEthernetParameter(string io_interface, string mac, string ip, string subnet, string gateway, bool info)
        {
        try {
            bool ret;
            string file = "tempfile.bin";

            // check if correctly formated
            IPAddress ip_parser;
            if (!IPAddress.TryParse(ip, out ip_parser) || 
                !IPAddress.TryParse(subnet, out ip_parser) || 
                !IPAddress.TryParse(gateway, out ip_parser))
            { if(info) { Console.WriteLine("... ip format; use xx.xx.xx.xx ..."); } return false; }
            if (!Regex.IsMatch(mac, @"(([a-f]|[0-9]|[A-F]){2}\:){5}([a-f]|[0-9]|[A-F]){2}\b"))
            { if (info) { Console.WriteLine("... mac format; use xx:xx:xx:xx:xx:xx ..."); } return false; } 

            // pepare data stream for flash
            using (var br = new BinaryWriter(File.Open(file, FileMode.Create)))
            {
                // split strings to byte arrays
                string[] mac_array = mac.Split(':');
                if (mac_array.Length != 6) { if (info) { Console.WriteLine("... mac address parse error ..."); } return false; }
                string[] ip_array = ip.Split('.');
                if (ip_array.Length != 4) { if (info) { Console.WriteLine("... ip address parse error ..."); } return false; }
                string[] subnet_array = subnet.Split('.');
                if (subnet_array.Length != 4) { if (info) { Console.WriteLine("... subnet mask address parse error ..."); } return false; }
                string[] gateway_array = gateway.Split('.');
                if (gateway_array.Length != 4) { if (info) { Console.WriteLine("... gateway address parse error ..."); } return false; }

                // convert string to bytes
                for (int i=0; i<6; i++) { br.Write(Convert.ToByte(mac_array[i],16)); }
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(ip_array[i]));  }
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(subnet_array[i])); }
                for (int i=0; i<4; i++) { br.Write(Byte.Parse(gateway_array[i])); }
                br.Close();
            }

            // write data to flash memory (startadress can not be changed; its an int number not a byte array for convenience)
            if (!ctrl_writeFlashData(io_interface, "ctrl", Protocol_Constants.flash_addr_ethernet_parameter, file, info)) { return false; }
            // The file is removed only after a successful flash write. An earlier return leaves it
            // in place.
            if (File.Exists(file)) { File.Delete(file); }

            // A fresh connection is needed here because the flash write above has already closed
            // its own.
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.reloadEthernetParameter();        // triggers intern parameter reload without rebooting the firmware
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }
        catch (Exception e)
        { 
            if (info) { Console.WriteLine("... command exception ..."); }
            return false;
        }
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_loadEthernetParameter which doesn't need a class instance.
        */
        public static bool ctrl_loadEthernetParameter(string io_interface, out string mac, out string ip, out string subnet, out string gateway, bool info)
        {
            // init output
            string file = "tempfile.bin";
            mac = "";
            ip = "";
            subnet = "";
            gateway = "";

            try {
                // flash-interface: read parameter from flash 
                if (!ctrl_readFlashData(io_interface, "ctrl", Protocol_Constants.flash_addr_ethernet_parameter, 22, file, info)) { return false; }

                // pepare data stream to output strings
                using (var br = new BinaryReader(File.Open(file, FileMode.Open)))
                {
                    // Same byte order and two-digit hex padding as the instance version.
                    mac     = Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + 
                              Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0') + ":" + Convert.ToString(br.ReadByte(),16).PadLeft(2,'0');
                    ip      = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    subnet  = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    gateway = br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString() + "." + br.ReadByte().ToString();
                    br.Close();
                }
                // As in the instance version, the file is deleted only on the success path.
                if (File.Exists(file)) { File.Delete(file); }

                return true;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
      }

        /** 
        * \brief Static alternative to public function \ref ctrl_saveBitfile which doesn't need a class instance.
        */
        public static bool ctrl_saveBitfile(string io_interface, string target, string filepath, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.writeFlashMemory(Protocol_Constants.id_steuereinheit, trg_id, 0, filepath); // write to flash commnad (fw will automatically route to flash memory of the target)
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_progBitfile which doesn't need a class instance.
        */
        public static bool ctrl_progBitfile(string io_interface, string target, string filepath, bool info)
        {
        try {
            // The io_interface string itself is tested here, since no instance exists.
            if (!io_interface.StartsWith("COM") && getID(target) == Protocol_Constants.id_daten_io) {
                if (info) { Console.WriteLine("... io interface configuration only by COM Port ..."); } return false;
            }
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }                
            ret = prot_if.ReKonf_File(trg_id, filepath);             // write to fpga via programming-if with file
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }
        catch (Exception e)
        {
            if (info) { Console.WriteLine("... command exception ..."); }
            return false;
        }
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_reloadBitfile which doesn't need a class instance.
        */
        public static bool ctrl_reloadBitfile(string io_interface, string target, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.ReKonf_Flash(trg_id);             // write to fpga via programming-if from flash memory
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        /** 
        * \brief Static alternative to public function \ref ctrl_sendCommand which doesn't need a class instance.
        */
        public static bool ctrl_sendCommand(string io_interface, string target, byte command, byte[] attachment, out byte[] feedback, bool info)
        {
            // init output
            feedback = new byte[0]{ };
            // As in the instance version, a null attachment becomes an empty payload.
            if (attachment == null) { attachment = new byte[0] { }; }

            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.protocol_template(trg_id, command, attachment, out feedback);
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        // be careful with byte stream functions since they are not protected by any stream IDs !
        /** 
        * \brief Static alternative to public function \ref stream_getData_array which doesn't need a class instance.
        */
        public static bool stream_readData_array(string stream_interface, uint numberOfBytes, out byte[] value_array, bool info)
        {
            value_array = null;
            try {
                // Streaming on COM is refused before any connection is opened.
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_getData_array(numberOfBytes, out value_array);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Static alternative to public function \ref stream_getData_size which doesn't need a class instance.
        */
        public static bool stream_readData_size(string stream_interface, uint numberOfBytes, string filepath, bool info)
        {
            try {
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;   
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_getData_size(numberOfBytes, filepath);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Static alternative to public function \ref stream_getData_ms which doesn't need a class instance.
        */
        public static bool stream_readData_ms(string stream_interface, uint milliseconds, string filepath, bool info)
        {
            try {
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_getData_ms(milliseconds, filepath);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }


        /** 
        * \brief Static alternative to public function \ref stream_setData_array which doesn't need a class instance.
        */
        public static bool stream_writeData_array(string stream_interface, uint numberOfBytes, byte[] value_array, bool info)
        {
            try {
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false; 
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_setData_array(numberOfBytes, value_array);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Static alternative to public function \ref stream_setData_size which doesn't need a class instance.
        */
        public static bool stream_writeData_size(string stream_interface, uint numberOfBytes, string filepath, bool info)
        {
            try {
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_setData_size(numberOfBytes, filepath);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Static alternative to public function \ref stream_setData_ms which doesn't need a class instance.
        */
        public static bool stream_writeData_ms(string stream_interface, uint milliseconds, string filepath, bool info)
        {
            try {
                if (stream_interface.StartsWith("COM")) { 
                    if (info) { Console.WriteLine("... COM port stream is not supported ..."); } return false;
                }
                bool ret;
                Protocol_Interface prot_if = new Protocol_Interface(stream_interface, info);
                if (!prot_if.io_if.OpenInterface()) { return false; }
                ret = prot_if.io_if.stream_setData_ms(milliseconds, filepath);
                if (!prot_if.io_if.CloseInterface()) { return false; }
                return ret;
            }
            catch (Exception e)
            {
                if (info) { Console.WriteLine("... command exception ..."); }
                return false;
            }
        }

        /** 
        * \brief Static alternative to private function \ref ctrl_readFlashData which doesn't need a class instance.
        */
        private static bool ctrl_readFlashData(string io_interface, string target, int startaddress, int length, string filepath, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            // Opening can fail if another holder already has the port. In that case nothing is
            // read and false is returned.
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.readFlashMemory(trg_id, 0, startaddress, length, filepath);
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }

        /** 
        * \brief Static alternative to private function \ref ctrl_writeFlashData which doesn't need a class instance.
        */
        private static bool ctrl_writeFlashData(string io_interface, string target, int startaddress, string filepath, bool info)
        {
            bool ret;
            byte trg_id = getID(target);
            if (trg_id == 0) { Console.WriteLine("... wrong target ID ..."); return false; }
            Protocol_Interface prot_if = new Protocol_Interface(io_interface, info);
            // The connection is opened just for this write and closed right after it.
            if (!prot_if.io_if.OpenInterface()) { return false; }
            ret = prot_if.writeFlashMemory(trg_id, 0, startaddress, filepath);
            if (!prot_if.io_if.CloseInterface()) { return false; }
            return ret;
        }
    }
}
