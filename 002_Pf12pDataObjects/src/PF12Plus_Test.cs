using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Pf12pDataObjects {
    /// <summary>
    /// Definition eines PF12Plus Tests
    /// <para>STTU - SetTestTableUpload</para>
    /// <para>SMNU - SetTestMenu</para>
    /// <para>SMET - SetMethode</para>
    /// <para>LAMET - LaTestMethode</para>
    /// <para>LBMET - LisTestMethode</para>
    /// <para>LAMNU - LaTestMenu</para>
    /// <para>SATU - SetTestTableAnnounce</para>
    /// </summary>
    public class PF12Plus_Test: INotifyPropertyChanged, IEquatable<PF12Plus_Test>, ICloneable {
        /// <summary>
        /// Shared by every test: localeName and ToString look names up in this one language, so
        /// changing it changes the display of all tests at once.
        /// </summary>
        private static PF12Plus_Language m_aktLanguage;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName]string pName = "") {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(pName));
            }
        } // OnPropertyChanged
        private int m_Indx = -1;
        private int m_Number = -1;
        private int m_Parent = -1;
        private int m_Target = -1;
        private int m_TestType = -1;
        private bool m_isValid;
        private DateTime m_ChangeDate;
        private string m_ChangeUser;
        private DateTime m_AuditDate;
        private string m_AuditUser;
        /// <summary>
        /// Starts as "!" and stays so until AuditUser is set to a non-blank name.
        /// </summary>
        private string m_AuditState = "!";

        /// <summary>
        /// die im Gebrauch befindliche Sprache
        /// </summary>
        public static PF12Plus_Language AktLanguage { get => m_aktLanguage; set => m_aktLanguage = value; }
        /// <summary>
        /// der Datenbankindex im Photometer
        /// </summary>
        public int Indx { get => m_Indx; set {
                m_Indx = value;
                OnPropertyChanged();
            } }
        /// <summary>
        /// die Testnummer des potentiellen Parent im Menu
        /// </summary>
        public int Parent {
            get => m_Parent;
            set {
                m_Parent = value;
                // Parent, Target and TestType are sent in SMNU, so changing them clears IsValid;
                // Number and Indx do not.
                IsValid = false;
                OnPropertyChanged(); }
        }
        /// <summary>
        /// die Testnummer des Target im Menu, falls direkt aufrufbar
        /// </summary>
        public int Target {
            get => m_Target;
            set {
                m_Target = value;
                IsValid = false;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Testart im Photometer als int
        /// </summary>
        public int TestType {
            get => m_TestType;
            set { m_TestType = value;
                IsValid = false;
            OnPropertyChanged();
            } }
        /// <summary>
        /// die Testnummer, über die das Gerät identifiziert
        /// </summary>
        public int Number {
            get => m_Number;
            set {
                m_Number = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gültigkeitskennzeichen. setze false nach einer Änderung
        /// </summary>
        public bool IsValid { get => m_isValid; set { m_isValid = value; OnPropertyChanged(); } }
        /// <summary>
        /// die Liste der Photometermethoden
        /// </summary>
        public ObservableCollection<PF12Plus_Methode> Methods { get => m_Methods; set {
                m_Methods = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Liste der Testnamen
        /// </summary>
        public ObservableCollection<PF12Plus_testName> Names { get => m_Names; private set {
                m_Names = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Datum der letzten Änderung
        /// </summary>
        public DateTime ChangeDate { get => m_ChangeDate; set {
                m_ChangeDate = value;
                // Writes the field, not IsValid, so only a ChangeDate notification is raised and
                // no IsValid notification.
                m_isValid = false;
                OnPropertyChanged();
            } }
        /// <summary>
        /// Name des letzten Ändernden
        /// </summary>
        public string ChangeUser {
            get => m_ChangeUser;
            set {
                m_ChangeUser = value;
                m_isValid = false;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Datum der letzten Bestätigung
        /// </summary>
        public DateTime AuditDate { get => m_AuditDate; set {
                m_AuditDate = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Name des letzten Bestätigenden
        /// </summary>
        public string AuditUser { get => m_AuditUser;
            set {
                m_AuditUser = value;
                AuditState = "!";
                // The value must not be null, since Trim would throw; a name of only spaces keeps
                // the state at "!".
                if ( m_AuditUser.Trim() != "") {
                    AuditState = "";
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Bestätigungstatus. bleibt ! - dann ist der Name zu setzen
        /// </summary>
        public string AuditState {
           get => m_AuditState;
            private set {
                m_AuditState = value;
                OnPropertyChanged();
            }
            }
        /// <summary>
        /// Liste der Testnamen
        /// </summary>
        private ObservableCollection<PF12Plus_testName> m_Names;
        /// <summary>
        /// Liste der Testmethoden
        /// </summary>
        private ObservableCollection<PF12Plus_Methode> m_Methods;

        /// <summary>
        /// initialisiert einen neuen Test
        /// </summary>
        public PF12Plus_Test() {
            // Names has a private setter, so this is the only place the collection is created;
            // callers can only change its contents.
            Names = new ObservableCollection<PF12Plus_testName>();
            Methods = new ObservableCollection<PF12Plus_Methode>();
        }
        /// <summary>
        /// Vergleicht den Test mit einem anderen
        /// </summary>
        /// <param name="other">anderer Test</param>
        /// <returns>True - wenn beide gleich sind - nach Testnummer</returns>
        public bool Equals(PF12Plus_Test other) {
            // Only Number counts, so two tests with the same number are equal whatever their names
            // or methods; other must not be null. PF12Plus_testName.Equals relies on this.
            return Number.Equals(other.Number);
        }
        /// <summary>
        /// Name des Tests im PF12Plus - zeigt den 'ersten Namen' an
        /// </summary>
        public string Name { get => ToString(); }
        /// <summary>
        /// der Name in der Sprache, die als 'Default' hinterlegt wurde.
        /// <para>wenn es diesen nicht gibt wird eine leere Zeichenfolge zurückgegeben</para>
        /// </summary>
        public string localeName {
            get {
                // Names are matched on language and test number only, so an empty probe in
                // AktLanguage locates the existing entry for that language; the probe belongs to a
                // stand-in test with the same number, so it does not add itself to Names.
                PF12Plus_testName nameToFind = new PF12Plus_testName(-1,
                    new PF12Plus_Test() { Number = Number }, "", AktLanguage);
                int indxOfFound = m_Names.IndexOf(nameToFind);
                if(indxOfFound > -1) {
                    return m_Names[indxOfFound].Name;
                }
                return "";
            }
            set {
                PF12Plus_testName nameToFind = new PF12Plus_testName(-1,
                    new PF12Plus_Test() { Number = Number }, "", AktLanguage);
                int indxOfFound = m_Names.IndexOf(nameToFind);
                if(indxOfFound == -1) {
                    // fehlt noch: the new name adds itself to Names
                    new PF12Plus_testName(-1, this, value, AktLanguage);
                } else {
                    m_Names[indxOfFound].Name = value;
                }
                // Name is derived from ToString, which uses the same entry, so both notifications
                // are raised.
                if(PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("localeName"));
                }
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Name"));
                }
            }
        }
        /// <summary>
        /// überschreibt die ToString-Methode
        /// </summary>
        /// <returns>den ersten Sprach-Testnamen</returns>
        public override string ToString() {
            if(m_Names.Count > 0) {
                PF12Plus_testName nameToFind = new PF12Plus_testName(-1,
                    new PF12Plus_Test() { Number = Number }, "", AktLanguage);
                int indxOfFound = m_Names.IndexOf(nameToFind);
                if(indxOfFound > -1) {
                    return m_Names[indxOfFound].ToString();
                }
                return m_Names[0].ToString();
            } else {
                // With no names the test shows e.g. "TestNo: 12".
                return  "TestNo: " + Number.ToString();
            }
        }
        /// <summary>
        /// liefert eine Liste anzuhängender Kommandos zur Herstellung eines Testdatensatzes
        /// </summary>
        /// <returns></returns>
        public List<string> GetUpdateCommands() {
            // Order matters: STTU first and SATU last wrap the menu entry, the extra names and the
            // methods for the same number.
            List<string> result = new List<string>();
            // Returns null, not an empty list, because SMNU needs a first name; callers must check
            // for null.
            if(m_Names.Count == 0) {
                // invalid
                return null;
            }
            // disable for update
            result.Add("STTU;" + m_Number.ToString());
            // first Names is default
            StringBuilder buf = new StringBuilder();
            // SMNU puts the first local entry, LAMNU the others
            buf.Append("SMNU;");
            // Field order is number, parent, test type, target, name; TestType comes before
            // Target. E.g. number 12, parent 3, type 1, target -1, name "Chlor" gives
            // "SMNU;12;3;1;-1;Chlor".
            buf.Append(m_Number);
            buf.Append(";");
            buf.Append(m_Parent);
            buf.Append(";");
            buf.Append(m_TestType);
            buf.Append(";");
            buf.Append(m_Target);
            buf.Append(";");
            buf.Append(m_Names[0].Name);
            result.Add(buf.ToString());
            // Starts at 1 because the first entry in Names already went out in SMNU without a
            // language; every further name carries its LocaleNo.
            for(int i = 1; i < m_Names.Count; i++) {
                buf.Clear();
                buf.Append("LAMNU;");
                buf.Append(m_Number);
                buf.Append(";");
                buf.Append(m_Names[i].Language.LocaleNo);
                buf.Append(";");
                buf.Append(m_Names[i].Name);
                result.Add(buf.ToString());
            }
            buf.Clear();
            // One command per method, in collection order.
            foreach(PF12Plus_Methode m in m_Methods) {
                result.Add(m.GetUpdateCommand());
            }
            // enable
            result.Add("SATU;" + m_Number.ToString());
            return result;
        }
        /// <summary>
        /// Kopierer in einen neuen Tests
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            PF12Plus_Test result = new PF12Plus_Test();
            foreach(PF12Plus_testName name in m_Names) {
                PF12Plus_testName cloned = name.Clone() as PF12Plus_testName;
                // Copied after cloning because the name constructor always sets IsValid to false.
                cloned.IsValid = name.IsValid;
                result.Names.Add(cloned);
            }
            // The copy's Indx is negated, e.g. 5 becomes -5.
            result.Indx = -this.Indx;
            // Methods and change and audit data are not copied, and setting Parent, Target and
            // TestType leaves the copy with IsValid false.
            result.Number = this.Number;
            result.Parent = this.Parent;
            result.Target = this.Target;
            result.TestType = this.TestType;
            return result;
        }
    } // PF12Plus_Test
} // ns Pf12pDataObjects
