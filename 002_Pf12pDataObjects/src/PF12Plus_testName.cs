using System;
using System.ComponentModel;
using System.Linq;

namespace Pf12pDataObjects {
    /// <summary>
    /// Testname PF12Plus in einer Sprache
    /// </summary>
    public class PF12Plus_testName: INotifyPropertyChanged, IEquatable<PF12Plus_testName>, ICloneable {
        /// <summary>
        /// die Sprache der Bezeichnung. PF12Plus ist unicode-fähig
        /// </summary>
        private PF12Plus_Language m_Lang;
        /// <summary>
        /// Die Bezeichnung des Tests im gewählten Lang
        /// </summary>
        private string m_Name = string.Empty;
        /// <summary>
        /// zugehöriger Test
        /// </summary>
        private PF12Plus_Test m_Test;
        /// <summary>
        /// interner Index
        /// </summary>
        private int m_indx = -1;
        private bool m_isValid;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// erstellt einen neuen Testnamen
        /// </summary>
        /// <param name="indx">Indx im PF12Plus (-1 ist neu)</param>
        /// <param name="test">zugehöriger Test</param>
        /// <param name="name">Testname</param>
        /// <param name="lang">verwendete Sprache</param>
        public PF12Plus_testName(int indx, PF12Plus_Test test,  string name, PF12Plus_Language lang) {
            // test must not be null. The name adds itself to the test's Names only when no entry
            // with the same language is present yet.
            this.Test = test;
            this.Language = lang;
            this.Name = name;
            this.Indx = indx;
            // Contains uses Equals, which compares language and test, so a second name in an
            // existing language is not added and the list keeps the older entry.
            if(!Test.Names.Contains(this)) {
                Test.Names.Add(this);
            }
            // Set last, after Name has already cleared it, so a new name is always invalid.
            IsValid = false;
        } // ctor
        /// <summary>
        /// Indexeigenschaft (für Übertragung)
        /// </summary>
        public int Indx {
            get {
                return m_indx;
            }
            set {
                m_indx = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Indx"));
                }
            }
        }
        /// <summary>
        /// Testname in der gültigen Sprache
        /// </summary>
        public string Name {
            get {
                return m_Name;
            }
            set {
                m_Name = value;
                // Only this name is marked invalid; the owning test's IsValid stays as it is.
                IsValid = false;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Name"));
                }
            }
        }
        /// <summary>
        /// der Test
        /// </summary>
        public PF12Plus_Test Test {
            get {
                return m_Test;
            }
            private set {
                m_Test = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Test"));
                }
            }
        }
        /// <summary>
        /// die Sprache des Tests
        /// </summary>
        public PF12Plus_Language Language {
            get {
                return m_Lang;
            }
            private set {
                m_Lang = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("Language"));
                }
            }
        }
        /// <summary>
        /// Sind die eigenschaften gültig?
        /// </summary>
        /// <remarks>Denken Sie daran, d asbeim Parent ebenfalls zu ändern!</remarks>
        public bool IsValid { get => m_isValid;
            set {
                m_isValid = value;
                if(PropertyChanged != null) {
                    PropertyChanged(this, 
                        new PropertyChangedEventArgs("IsValid"));
                }
            } }
        /// <summary>
        /// gibt einen String zurück
        /// </summary>
        /// <returns>testnummer + Testname</returns>
        public override string ToString() {
            string result = "";
            if(Test != null) {
                // The number is padded to three digits: test 7 named "Chlor" gives "007 : Chlor",
                // and 1234 stays "1234".
                result += Test.Number.ToString("000")+ " : ";
            }
            return result + Name;
        } // ToString
        /// <summary>
        /// vergleicht die TestnameDefinitionen
        /// </summary>
        /// <param name="other">andere Definition</param>
        /// <returns>True, wenn Sprache und Test gleich sind</returns>
        public bool Equals(PF12Plus_testName other) {
            // Indx and Name are ignored. Neither other nor either Language may be null.
            return (other.Language.Equals(this.Language) && 
                Test.Equals(other.Test));
        } // Equals
        /// <summary>
        /// Klonen von Testnamen
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            // Keeps Indx and Test; being equal to the original, the copy is not added to the
            // test's Names again.
            return new PF12Plus_testName(Indx, Test, Name,Language);
        }
    } // cls TestName
} // ns Pf12pDataObjects
