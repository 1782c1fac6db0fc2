using System;

namespace brDLL_FMCOMMS4
{
    /// <summary>
    /// The AD9364 front end, reached through the "user" unit of the board library.
    /// </summary>
    public class brFMCOMMS4
    {
        /// <summary>
        /// Sends connector index (RxA 0, RxB 1, TxA 2, TxB 3), frequency [Hz], bandwidth [Hz] and
        /// gain [dB] as little-endian doubles with command 0x01; the reply carries the reached
        /// values in the same order.
        /// </summary>
        public static bool setRFParameter(string source, string connector, double frequency, double bandwidth, double gain,
            ref double reached_frequency, ref double reached_bandwidth, ref double reached_gain, bool info)
        {
            byte[] attachment = new byte[25];
            attachment[0] = (byte)Array.IndexOf(new string[] { "RxA", "RxB", "TxA", "TxB" }, connector);
            BitConverter.GetBytes(frequency).CopyTo(attachment, 1);
            BitConverter.GetBytes(bandwidth).CopyTo(attachment, 9);
            BitConverter.GetBytes(gain).CopyTo(attachment, 17);

            byte[] feedback;
            if (!sysaLia.zaldeRel.ctrl_sendCommand(source, "user", 0x01, attachment, out feedback, info) || feedback.Length < 24)
                return false;
            reached_frequency = BitConverter.ToDouble(feedback, 0);
            reached_bandwidth = BitConverter.ToDouble(feedback, 8);
            reached_gain = BitConverter.ToDouble(feedback, 16);
            return true;
        }
    }
}
