using System.Collections.Generic;
using System.Linq;

namespace System.IO.Ports
{
    /// <summary>
    /// Serial port helpers used by PF12Plus_DeviceInfo.FindPF12Plus.
    /// </summary>
    public static class MnExtendedSerialPort
    {
        /// <summary>
        /// The serial port names of this machine, without those named in exclusions.
        /// </summary>
        public static IEnumerable<string> GetSelectedComPorts(List<string> exclusions)
        {
            return SerialPort.GetPortNames().Where(port => !exclusions.Contains(port));
        }
    }
}
