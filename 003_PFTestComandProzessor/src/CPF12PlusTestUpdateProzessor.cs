using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Pf12pDataObjects;
using System.Text;
using System.Reflection;
using System.Configuration;

namespace PFTestComandProzessor
  {
  public class CPF12PlusTestUpdateProzessor : INotifyPropertyChanged
    {

    private const string c_STX = "\x0002"; // STX ASCII - Start of Text Code
    private const string c_ETX = "\x0003"; // ETX ASCII - End of Text
    private const int c_PortSpeed = 115200;

    // ******************************************************************************** //
    // Private Variablen
    // ******************************************************************************** //
    private SerialPort m_comPort;
    private StringBuilder m_sbInData = new StringBuilder();
    private Queue<string> m_sendQueue = new Queue<string>();
    private string m_LastCommand = string.Empty;
    private bool m_isReady = true;
    private int m_DataCount;
    private DateTime m_StartTime;
    private PF12Plus_DeviceInfo m_aktDevice = null;
    private string[] kurzl = { "bum", "reset", "stv", "wun", "sftx", "satu", "sttu", "smnu", "lamnu", "wtdta", "rum" };
    private readonly string m_COMLogPath = string.Empty;

    // ******************************************************************************** //
    // Öffentliche Ereignisse
    // ******************************************************************************** //
    /// <summary>
    /// Event für das Melden, dass der letzte Befehl vom Gerät empfangen wurde. Das bedeutet das Approval ist auch angekommen.
    /// </summary>
    public event EventHandler TestsSendingAccomplished;
    // ******************************************************************************** //
    // Öffentliche Eigenschaften
    // ******************************************************************************** //
    public event PropertyChangedEventHandler PropertyChanged;
    protected void NotifyPropertyChanged([CallerMemberName] string pName = "")
      {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(pName));
      }

    // ******************************************************************************** //
    // Konstruktoren
    // ******************************************************************************** //
    public CPF12PlusTestUpdateProzessor()
      {
      m_comPort = new SerialPort();
      m_comPort.DataReceived += m_comPort_DataReceived;
      m_comPort.ErrorReceived += m_comPort_ErrorReceived;

      Configuration config=ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      bool IsCOMDebugger = config.AppSettings.Settings["COMDebugger"].Value.ToLower() == "true";
      if (IsCOMDebugger)
        {
        m_COMLogPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location ) + "\\..\\..\\..\\COM_Communication.log";
        if (File.Exists(m_COMLogPath))
          {
          // The default button is No, so pressing Enter keeps the existing log.
          DialogResult res = MessageBox.Show("Soll der Inhalt des COM-Loggers '" + Environment.NewLine + m_COMLogPath + "' geleert werden?", "COM-Logger leeren", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
          if (res == DialogResult.Yes)
            File.WriteAllText(m_COMLogPath, string.Empty);
          }
        else
          File.Create(m_COMLogPath).Close();
        }
      }

    /// <summary>
    /// Raised on the port's event thread, where a throw would end the process, so the device
    /// shows the error instead.
    /// </summary>
    private void m_comPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
      {
      m_aktDevice.Message = "COM-Error, restart Application!";
      }

    /// <summary>
    /// Reads one frame. STX discards anything collected so far, and ETX hands the text to
    /// AnalyseData and returns. Bytes after ETX stay in the port buffer.
    /// </summary>
    private void m_comPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
      {
      while (m_comPort.IsOpen && m_comPort.BytesToRead > 0)
        {
        int InByte = m_comPort.ReadByte();
        switch (InByte)
          {
          case 0x02: // STX-Zeichen gefunden -> Zwischenspeicher löschen
            {
            m_sbInData.Clear();
            break;
            }
          case 0x03: // ETX-Zeichen gefunden => String verschicken
            {
            AnalyseData(m_sbInData.ToString());
            return;
            }
          default:
            {
            m_sbInData.Append((char)InByte);
            break;
            }
          }
        }
      }

    #region Properties

    /// <summary>
    /// Gibt an, ob der Prozessor bereit ist, d.h. kein Versand mehr läuft.
    /// </summary>
    public bool IsReady
      {
      get { return m_isReady; }
      private set
        {
        m_isReady = value;
        NotifyPropertyChanged("IsReady");
        }
      }
    #endregion

    #region Public Methods
    /// <summary>
    /// Sendet die Tests and den Protozessor
    /// </summary>
    /// <param name="commands"></param>
    /// <param name="Device"></param>
    public void SendDataToPF(List<string> commands, PF12Plus_DeviceInfo Device)
      {
      Device.Message = "";
      // Writes the field directly, so no IsReady change is notified when a run starts.
      m_isReady = false;
      m_DataCount = commands.Count();
      m_aktDevice = Device;
      m_aktDevice.IsUpdateEnabled = false;

      // Command an die Queue übergeben
      m_sendQueue.Clear();
      // Before queuing, '@' is replaced by control character 14 and '€' by control character 15.
      foreach (string cmd in commands)
        {
        // Jetzt die Steuerzeichen ersetzen
        m_sendQueue.Enqueue(cmd.Replace("@", ((char)14).ToString()).Replace("€", ((char)15).ToString()));
        }

      // With an empty command list, this completes at once without opening the port.
      SendNextCommand();
      }

    /// <summary>
    /// Appends one line to the COM log when COMDebugger is on.
    /// </summary>
    private void LogCom(PFComDirection direction, string text)
      {
      if (m_COMLogPath != string.Empty)
        File.AppendAllText(m_COMLogPath, direction + ": " + text + Environment.NewLine);
      }

    private void AnalyseData(string InText)
      {
      m_aktDevice.MessageRec = InText;
      LogCom(PFComDirection.Received, InText);

      // Split always returns at least one element, so antwort[0] exists even for an empty reply.
      string[] antwort = InText.Split(';');
      // A reply counts as an acknowledgement only if its first field is one of the kurzl tokens.
      // Any other reply leaves m_LastCommand set, so SendNextCommand writes the same command
      // again.
      if (kurzl.Contains(antwort[0]))
        {
        // The acknowledged command has already left the queue, so this is the acknowledged share.
        // For example, with 10 commands and 7 still queued: (10 - 7) / 10 = 0.3.
        m_aktDevice.PercentSend = ((float)(m_DataCount-m_sendQueue.Count) / (float)m_DataCount);
        #region Prüfung ob Übertragung beendet/erfolgreich
        // Raised only on the acknowledgement of the last command. The SendNextCommand call below
        // then closes the port and marks the run finished.
        if (m_sendQueue.Count == 0 && TestsSendingAccomplished != null)
          TestsSendingAccomplished(this, new EventArgs());
        #endregion Prüfung ob Übertragung beendet/erfolgreich

        m_LastCommand = string.Empty;

        }
      SendNextCommand();
      }

    private void SendNextCommand()
      {
      // Wenn die Queue auf dem Pc abgearbeitet ist:
      if (m_sendQueue.Count == 0 && m_LastCommand == string.Empty)
        {
        TimeSpan t = DateTime.Now.Subtract(m_StartTime);
        // Port schließen
        if (m_comPort.IsOpen)
          m_comPort.Close();
        m_aktDevice.PercentSend = 0;
        m_aktDevice.Message = "Fertig! " + t.ToString();
        m_aktDevice.IsUpdateEnabled = true;
        IsReady = true;
        }
      else
        {
        // A new command is dequeued only after the previous one was acknowledged. Otherwise
        // m_LastCommand is resent unchanged. The queue cannot be empty here, because that case
        // takes the first branch.
        if (m_LastCommand == string.Empty)
          {
          // Wenn, noch Befehle zum Versenden von oben kommen
          // Letzen Befehl holen und wegschreiben
          m_LastCommand = m_sendQueue.Dequeue();
          }

        if (m_LastCommand != string.Empty)
          {
          // Nur wenn einen Befehl da ist, das wegschreiben!
          if (!m_comPort.IsOpen && m_aktDevice.ComPort != string.Empty)
            {
            m_comPort.PortName = m_aktDevice.ComPort;
            m_comPort.BaudRate = c_PortSpeed;
            m_comPort.DataBits = 8;
            m_comPort.StopBits = StopBits.One;
            m_comPort.Parity = Parity.None;
            // Port öffnen wenn noch nicht
            m_comPort.Open();
            // Zeit speichern
            m_StartTime = DateTime.Now;
            }
          // Send Data
          // Logged before the write: the reply may be handled on the port's event thread at once.
          LogCom(PFComDirection.Send, m_LastCommand);
          m_comPort.Write(c_STX + m_LastCommand + c_ETX);
          m_aktDevice.MessageSend = m_LastCommand;
          m_aktDevice.MessageRec = "";
          }
        }
      }

    #endregion
    }
  }
