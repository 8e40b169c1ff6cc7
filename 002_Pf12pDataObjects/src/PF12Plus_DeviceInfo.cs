/*
 * Holds the identity of one PF12+ device found on a serial port, and scans the machine's ports to
 * build a list of such devices. Each settable property stores its value and raises PropertyChanged
 * through NotifyPropertyChanged, which receives the caller's property name, so bound views follow
 * updates. FindPF12Plus reads a semicolon-separated PortExclusion app setting and walks the ports
 * chosen with it. On each port and at each baud rate it sends one request byte, waits, reads the
 * buffered reply and parses it into a new instance. Version, test flag and serial number come from
 * that reply, and FirmwareSymbol and ToString format them for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Pf12pDataObjects
{
	public class PF12Plus_DeviceInfo : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constants
        /// <summary>
        /// Framing characters that FindPF12Plus strips from a reply before splitting it into
        /// messages.
        /// </summary>
        private const string c_SOH = "\u0001";
        private const string c_STX = "\u0002";
        private const string c_ETX = "\u0003";

        #endregion

        #region Fields

        bool m_isTest;

        #endregion

        #region Event Notification
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills pName with the calling setter's property name, so each setter
        /// raises the event for itself without passing a string.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName] string pName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(pName));
        }

        #endregion

        #region *** Private fields ***
        /// <summary>
        /// Version fields start at -1, so an instance not filled from a reply shows "-1.-1.-1 (-1)"
        /// as FirmwareSymbol.
        /// </summary>
        int m_Major = -1;
        int m_Minor = -1;
        int m_Build = -1;
        int m_MethodSetVersion = -1;

        string m_ComPort = "";
        int m_DevSn;
        bool m_IsUpdateEnabled = true;

        string m_MessageSend = "";
        string m_MessageRec = "";
        string m_Message = "";
        int m_ResetConf;
        object m_Parent;
        #endregion
        
        #region *** Properties ***

        #region *** bool ***
        public bool IsUpdateEnabled
        {
            get { return m_IsUpdateEnabled; }
            set
            {
                m_IsUpdateEnabled = value;
                NotifyPropertyChanged();
            }
        }

        public int DevSn
        {
            get { return m_DevSn; }
            set
            {
                m_DevSn = value;
                NotifyPropertyChanged();
            }
        }

        public bool IsTest
        {
            get => m_isTest;
            set
            {
                m_isTest = value;
                NotifyPropertyChanged();
            }
        }

        #endregion
        #region *** int ***

        public int Major
        {
            get { return m_Major; }
            set
            {
                m_Major = value;
                NotifyPropertyChanged();
            }
        }

        public int Minor
        {
            get { return m_Minor; }
            set
            {
                m_Minor = value;
                NotifyPropertyChanged();
            }
        }

        public int Build
        {
            get { return m_Build; }
            set
            {
                m_Build = value;
                NotifyPropertyChanged();
            }
        }

        public int MethodSetVersion
        {
            get { return m_MethodSetVersion; }
            set
            {
                m_MethodSetVersion = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read from Major, Minor, Build, MethodSetVersion and IsTest. It raises
        /// no change event of its own, so listeners see it change only through those properties.
        /// For example, 1, 2, 30, method set 5 and IsTest true give "1.2.30 (5) T".
        /// </summary>
        public string FirmwareSymbol
        {
            get
            {
                string tm = Major.ToString() + "." + Minor.ToString() + "." + Build.ToString() + " (" + MethodSetVersion.ToString() + ")";
                if (IsTest)
                    tm += " T";
                return tm;
            }
        }

        #endregion
        #region *** string ***



        public string ComPort
        {
            get { return m_ComPort; }
            set
            {
                m_ComPort = value;
                NotifyPropertyChanged();
            }
        }


        #endregion

        public int ResetConf
        {
            get => m_ResetConf;
            set {
                m_ResetConf = value; 
                NotifyPropertyChanged();
            }
        }

        float m_PercentSend;
        public float PercentSend 
        {
            get => m_PercentSend;
            set {
                m_PercentSend = value;
                NotifyPropertyChanged();
            }
        }

        public object Parent 
        { 
            get => m_Parent;
            set {
                m_Parent = value; 
                NotifyPropertyChanged();
            } 
        }



         public string MessageSend
        {
            get { return m_MessageSend; }
            set { m_MessageSend = value;
                NotifyPropertyChanged();
            }
        }

        public string MessageRec
        {
            get { return m_MessageRec; }
            set { m_MessageRec = value;
                NotifyPropertyChanged();
            }
        }
        public string Message
        {
            get { return m_Message; }
            set { m_Message = value;
                NotifyPropertyChanged();
            }
        }


        #endregion

        public override string ToString()
        {
            // D4 pads the serial number to at least four digits, so DevSn 42 gives "SN:
            // NPF12P0042" on the first line, with the firmware symbol on the second.
            return string.Format("SN: NPF12P{0:D4}\r\nFW: {1}", DevSn, FirmwareSymbol);
        }

        /// <summary>
        /// Returns one entry per port that answered with a PF12+ message. Ports that give no such
        /// reply at either rate are left out, and an empty collection comes back when none answer.
        /// Each port is opened and closed here and disposed when its using block ends.
        /// </summary>
        public static ObservableCollection<PF12Plus_DeviceInfo> FindPF12Plus()
        {
            // Rates are tried in this order, and the first rate that yields a device ends the
            // search on that port, so 19200 is tried only when 115200 gives none.
            int[] bauds = new int[] { 115200, 19200 };//setzt die Baudraten-Liste fest.

            ObservableCollection<PF12Plus_DeviceInfo> list = new ObservableCollection<PF12Plus_DeviceInfo>();

            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            List<string> portExclusions = new List<string>();

            // Without the setting the exclusion list stays empty. With it, a value such as
            // "COM1;;COM3" gives COM1 and COM3, since empty entries are dropped.
            if (configuration != null && configuration.AppSettings.Settings.AllKeys.Contains("PortExclusion"))
            {
                portExclusions = configuration.AppSettings.Settings["PortExclusion"].Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            // The exclusion list is handed to GetSelectedComPorts, which supplies the port names
            // to probe.
            foreach (string item in System.IO.Ports.MnExtendedSerialPort.GetSelectedComPorts(portExclusions))
            {
                

                using (System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort())
                {
                    PF12Plus_DeviceInfo device = null;

                    //**************
                    port.PortName = item;
                    port.DataBits = 8;
                    port.Parity = System.IO.Ports.Parity.None;
                    port.ReceivedBytesThreshold = 1000;
                    //************** 

                    foreach (int baud in bauds)
                    {
                        // The rate is set while the port is closed. Each attempt closes the port
                        // afterwards, so it is reopened below for the next rate.
                        port.BaudRate = baud;

                        try
                        {
                            byte[] producttpye_and_version = new Byte[] { 0x07 };

                            if (!port.IsOpen) port.Open();

                            port.Write(producttpye_and_version, 0, 1);
                            System.Threading.Thread.Sleep(50); //wartet 50ms bis das device reagiert

                            StringBuilder builder = new StringBuilder();
                            // Gathers only the bytes already buffered after the wait. The loop
                            // stops as soon as the buffer is empty, so bytes that arrive later are
                            // not part of this reply.
                            while (port.BytesToRead > 0)
                                builder.Append(port.ReadExisting());

                            #region *** dissect message ***
                            if (builder.Length > 0)
                            {
                                builder.Replace(c_SOH, "");
                                builder.Replace(c_STX, "");
                                builder.Replace(c_ETX, "");

                                // Once framing is stripped, the reply is cut at each 0x17
                                // character into messages. Each message is cut into
                                // semicolon-separated fields, and the first field selects the
                                // case.
                                foreach (string message in builder.ToString().Split(new char[] { '\x17' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    string[] pars = message.Split(new char[] { ';' });

                                    switch (pars[0])
                                    {
                                        case "PF12+":
                                            // Fields 1 to 4 are parsed as numbers, and field 5
                                            // sets IsTest only when it trims to "1". Field 6 is
                                            // not read, and field 7 gives MethodSetVersion. For
                                            // example, "PF12+;1;2;30;0;1;x;5" yields version
                                            // 1.2.30, ResetConf 0, test mode and method set 5. A
                                            // missing field or a non-numeric value throws and
                                            // sends control to the catch block.
                                            if (device == null) device = new PF12Plus_DeviceInfo();
                                            device.ComPort = item;
                                            device.Major = int.Parse(pars[1]);
                                            device.Minor = int.Parse(pars[2]);
                                            device.Build = int.Parse(pars[3]);
                                            device.ResetConf = int.Parse(pars[4]);
                                            if (pars[5].Trim() == "1") device.IsTest = true;
                                            device.MethodSetVersion = int.Parse(pars[7]);

                                            break;

                                        case "OB":
                                            // list is assigned at the start and not reassigned, so
                                            // continue is taken and the message is skipped without
                                            // touching device.
                                            if (list != null) continue;
                                            else
                                            {
                                                break;
                                            }

                                        case "MB":
                                            // The serial number is kept only if a PF12+ message
                                            // earlier in the same reply created the device; an MB
                                            // message that comes before it is ignored.
                                            if (device != null)
                                            {
                                                device.DevSn = int.Parse(pars[1]);
                                            }
                                            break;


                                    }
                                }
                            }
                            #endregion
                            // Closed before the result is checked, so the next rate always starts
                            // from a closed port.
                            port.Close();

                            if (device != null)
                            {
                                list.Add(device);
                                // A found device ends the baud loop, so each port adds at most one
                                // entry.
                                break;
                            }

                        }
                        catch
                        {
                            // Any failure, such as a busy port or a malformed reply, closes the
                            // port, drops the device read so far and moves on to the next baud
                            // rate.
                            port.Close();
                            device = null;
                        }
                    }
                }
            }

            return list;
        }
    }
}
