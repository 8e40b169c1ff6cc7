/*
 * Describes one language by index, locale number and locale text, and each setter raises
 * PropertyChanged with the property's name. Equality and hashing both rest on LocaleNo alone. Two
 * instances with the same number therefore match in hash-based collections even when their names
 * or indexes differ.
 */
using System;

namespace Pf12pDataObjects
{
    [Serializable]
    public class PF12Plus_Language : System.ComponentModel.INotifyPropertyChanged, IEquatable<PF12Plus_Language>
    {
        #region *** Private fields ***
        /// <summary>
        /// Unlike PF12Plus_FixedText, Indx has no -1 start and defaults to 0.
        /// </summary>
        private int m_Indx;
        private int m_localeNo;
        private string m_localeText;
        #endregion

        #region *** INotifyPropertyChanged ***

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region *** Properties ***


        public int Indx
        {
            get
            {
                return m_Indx;
            }

            set
            {
                m_Indx = value;

				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Indx"));
			}
        }
        public string LocaleText
        {
            get
            {
                return m_localeText;
            }

            set
            {
                m_localeText = value;

				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LocaleText"));
			}
        }

        public int LocaleNo
        {
            get
            {
                return m_localeNo;
            }

            set
            {
                m_localeNo = value;

				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("LocaleNo"));
			}
        }

        #endregion

        #region *** IEquatable ***
        /// <summary>
        /// Compares LocaleNo
        /// </summary>
		public bool Equals(PF12Plus_Language other)
        {
            // Indx and LocaleText play no part in the comparison. other must not be null, since
            // its LocaleNo is read.
            return this.LocaleNo.Equals(other.LocaleNo); 
        }

        /// <summary>
        /// Follows Equals, so equal languages share a hash code in hash sets and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return LocaleNo.GetHashCode();
        }

		#endregion


		public override string ToString()
        {
            // "00" pads to at least two digits, so LocaleNo 3 gives "03 : English", while 123
            // stays "123".
            return LocaleNo.ToString("00") + " : " + LocaleText;
        }

        
    }
}
