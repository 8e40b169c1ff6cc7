using System;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Pf12pDataObjects {
    /// <summary>
    /// eine Einheit im Photometer
    /// </summary>
    [Serializable]
    public class PF12Plus_Unit: INotifyPropertyChanged, IEquatable<PF12Plus_Unit> {
        /// <summary>
        /// Position im Photometer
        /// </summary>
        private int m_indx;
        /// <summary>
        /// Bezeichnung der Einheit
        /// </summary>
        private string m_Unit;

        /// <summary>
        /// Kommunikationsindex
        /// </summary>
        public int indx {
            get {
                return m_indx;
            }
            set {
                m_indx = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("indx"));
                }
            }
        }
        /// <summary>
        /// Einheit im Photometer
        /// </summary>
        public string Unit {
            get {
                return m_Unit;
            }
            set {
                m_Unit = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Unit"));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// erstellt ein Kommando zur Einheit im Photometer
        /// </summary>
        /// <returns></returns>
        public string GetPhotometerCommand() {
            StringBuilder buf = new StringBuilder();
            // Example: indx 4 and Unit " mg/l " give "WUN;4;mg/l". Unit must not be null, since it
            // is trimmed.
            buf.Append("WUN;");
            buf.Append(this.m_indx);
            buf.Append(";");
            buf.Append(this.m_Unit.Trim());
            return buf.ToString();
        }
        public override string ToString() {
            // Returns Unit untrimmed, which may be null.
            return Unit;
        }
        public bool Equals(PF12Plus_Unit other) {
            // Only indx counts, so two units at the same index are equal even with different text;
            // other must not be null.
            return indx.Equals(other.indx);
        } // Equals
    } // cls PF12Plus_Einheiten
} // ns Pf12pDataObjects
