// Stand-in for Cypress's CyUSB library (Windows-only, not served by NuGet): only the types and
// members that sysaLia's IO_Interface_USB and zaldeRel call. No USB is used. When the environment
// setting USB_BOARD_HOST names a host, the device list holds one board whose control endpoints
// (0x02 out, 0x82 in) carry their bytes over TCP port 24943 of that host and whose data endpoints
// (0x04 out, 0x86 in) over TCP port 24942, one stream connection per transfer run (it ends at
// Abort). Unset, the list is empty, as with no board plugged in. Vendor requests and firmware
// downloads reach no board here and fail.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace CyUSB {
    public static class CyConst {
        public const byte DEVICES_CYUSB = 0x01;
        public const byte TGT_DEVICE = 0x00;
        public const byte REQ_VENDOR = 0x40;
        public const int OverlapSignalAllocSize = 8;
    }

    public enum XMODE { BUFFERED, DIRECT }

    public enum FX3_FWDWNLOAD_MEDIA_TYPE { RAM }

    public enum FX3_FWDWNLOAD_ERROR_CODE { SUCCESS, FAILED }

    [StructLayout(LayoutKind.Sequential)]
    public struct OVERLAPPED {
        public IntPtr hEvent;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ISO_PKT_INFO {
    }

    /// <summary>
    /// The event calls that the transfer queue waits on, kept as wait handles under a number.
    /// </summary>
    public static class PInvoke {
        static readonly Dictionary<IntPtr, AutoResetEvent> events = new Dictionary<IntPtr, AutoResetEvent>();
        static int next;

        public static IntPtr CreateEvent(uint lpEventAttributes, uint bManualReset, uint bInitialState, uint lpName) {
            lock (events) {
                IntPtr handle = new IntPtr(++next);
                events[handle] = new AutoResetEvent(bInitialState != 0);
                return handle;
            }
        }

        public static uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds) {
            AutoResetEvent e = Event(hHandle);
            return e != null && e.WaitOne((int)Math.Min(dwMilliseconds, int.MaxValue)) ? 0u : 0x102u;
        }

        public static bool CloseHandle(IntPtr hObject) {
            lock (events) {
                AutoResetEvent e;
                if (!events.TryGetValue(hObject, out e))
                    return false;
                events.Remove(hObject);
                e.Close();
                return true;
            }
        }

        internal static AutoResetEvent Event(IntPtr handle) {
            lock (events) {
                AutoResetEvent e;
                return events.TryGetValue(handle, out e) ? e : null;
            }
        }
    }

    /// <summary>
    /// One TCP connection shared by an endpoint pair, opened on first use.
    /// </summary>
    internal class TcpPipe {
        readonly string host;
        readonly int port;
        TcpClient client;

        public TcpPipe(string host, int port) {
            this.host = host;
            this.port = port;
        }

        public NetworkStream Stream(uint timeout) {
            if (client == null) {
                client = new TcpClient();
                client.Connect(host, port);
            }
            client.ReceiveTimeout = (int)timeout;
            client.SendTimeout = (int)timeout;
            return client.GetStream();
        }

        public void Close() {
            if (client != null)
                client.Close();
            client = null;
        }
    }

    public class CyUSBEndPoint {
        readonly TcpPipe pipe;
        readonly bool bIn;

        public uint TimeOut = 10000;
        public int MaxPktSize = 1024;
        public int XferSize;
        public XMODE XferMode = XMODE.DIRECT;

        internal CyUSBEndPoint(TcpPipe pipe, byte address) {
            this.pipe = pipe;
            bIn = (address & 0x80) != 0;
        }

        /// <summary>
        /// IN: reads up to len bytes, at least one, and sets len to the count. OUT: sends len bytes.
        /// False when the link fails or nothing arrives within TimeOut.
        /// </summary>
        public bool XferData(ref byte[] buf, ref int len) {
            try {
                NetworkStream stream = pipe.Stream(TimeOut);
                if (bIn) {
                    len = stream.Read(buf, 0, Math.Min(len, buf.Length));
                    return len > 0;
                }
                if (len > 0)
                    stream.Write(buf, 0, len);
                return true;
            } catch (Exception) {
                len = 0;
                return false;
            }
        }

        /// <summary>
        /// Carries out the transfer at once: IN fills xBuf, OUT sends len bytes of it. The result
        /// (count and success) is kept in the control buffer, and the event named in the
        /// overlapped buffer is signalled.
        /// </summary>
        public bool BeginDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int len, ref byte[] ov) {
            int count = len;
            bool ok = XferData(ref buffer, ref count);
            BitConverter.GetBytes(ok ? count : 0).CopyTo(singleXfer, 0);
            singleXfer[4] = (byte)(ok ? 1 : 0);
            GCHandle pinned = GCHandle.Alloc(ov, GCHandleType.Pinned);
            OVERLAPPED status = (OVERLAPPED)Marshal.PtrToStructure(pinned.AddrOfPinnedObject(), typeof(OVERLAPPED));
            pinned.Free();
            AutoResetEvent e = PInvoke.Event(status.hEvent);
            if (e != null)
                e.Set();
            return ok;
        }

        public bool WaitForXfer(IntPtr ovlapEvent, uint tOut) {
            return PInvoke.WaitForSingleObject(ovlapEvent, tOut) == 0;
        }

        public bool FinishDataXfer(ref byte[] singleXfer, ref byte[] buffer, ref int len, ref byte[] ov) {
            len = BitConverter.ToInt32(singleXfer, 0);
            return singleXfer[4] == 1;
        }

        /// <summary>
        /// No transfer is left pending, so this ends the connection of the transfer run.
        /// </summary>
        public void Abort() {
            pipe.Close();
        }
    }

    public class CyControlEndPoint {
        public byte Target;
        public byte ReqType;
        public ushort Value;
        public ushort Index;
        public byte Direction;
        public byte ReqCode;

        public bool XferData(ref byte[] buf, ref int len) {
            len = 0;
            return false;
        }
    }

    public class USBDevice : IDisposable {
        public ushort VendorID;
        public ushort ProductID;
        public string Manufacturer = "";
        public string Product = "";
        public byte USBAddress;

        public virtual void Dispose() {
        }
    }

    public class CyUSBDevice : USBDevice {
        readonly TcpPipe ctrl, data;
        public CyControlEndPoint ControlEndPt = new CyControlEndPoint();

        internal CyUSBDevice(string host) {
            ctrl = new TcpPipe(host, 24943);
            data = new TcpPipe(host, 24942);
        }

        public CyUSBEndPoint EndPointOf(byte addr) {
            if (addr == 0x02 || addr == 0x82)
                return new CyUSBEndPoint(ctrl, addr);
            if (addr == 0x04 || addr == 0x86)
                return new CyUSBEndPoint(data, addr);
            return null;
        }

        public override void Dispose() {
            ctrl.Close();
            data.Close();
        }
    }

    public class CyFX3Device : CyUSBDevice {
        internal CyFX3Device(string host) : base(host) {
            VendorID = 0x04B4;
            ProductID = 0x00F3;
            Manufacturer = "TorroVia";
            Product = "DeltaBoard";
            USBAddress = 1;
        }

        public FX3_FWDWNLOAD_ERROR_CODE DownloadFw(string fwFile, FX3_FWDWNLOAD_MEDIA_TYPE enMediaType) {
            return FX3_FWDWNLOAD_ERROR_CODE.FAILED;
        }
    }

    public class USBDeviceList : IDisposable {
        readonly List<USBDevice> devices = new List<USBDevice>();

        public USBDeviceList(byte deviceMask) {
            string host = Environment.GetEnvironmentVariable("USB_BOARD_HOST");
            if (!string.IsNullOrEmpty(host))
                devices.Add(new CyFX3Device(host));
        }

        public int Count {
            get { return devices.Count; }
        }

        public USBDevice this[int index] {
            get { return devices[index]; }
        }

        public void Dispose() {
            foreach (USBDevice device in devices)
                device.Dispose();
        }
    }
}
