/*
 * Holds one numbered fixed text in one language and builds a semicolon-separated command string
 * from it. Each setter stores its value and raises PropertyChanged, passing the property's name as
 * a literal. GetPhotometerCommand and ToString read the fields directly.
 */
using System.Text;

namespace Pf12pDataObjects
{
	public class PF12Plus_FixedText: System.ComponentModel.INotifyPropertyChanged
	{
        #region *** Private fields ***
        /// <summary>
        /// Indx and TextNo start at -1 until set, so a command built before TextNo is assigned
        /// carries -1.
        /// </summary>
        int m_Indx = -1;
        int m_TextNo = -1;
        PF12Plus_Language m_Language;
        string m_Text;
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

        public int TextNo
        {
            get
            {
                return m_TextNo;
            }

            set
            {
                m_TextNo = value;

				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("TextNo"));
			}
        }
        public PF12Plus_Language Language
        {
            get
            {
                return m_Language;
            }

            set
            {
                m_Language = value;

				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Language"));
			}
        }

        public string Text
        {
            get
            {
                return m_Text;
            }

            set
            {
                m_Text = value;
				if (PropertyChanged != null)
					PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Text"));
			}
        }

        #endregion

        /// <summary>
        /// Produces "SFTX;&lt;TextNo&gt;;&lt;LocaleNo&gt;;&lt;Text&gt;", for example
        /// "SFTX;12;3;Hello" for text 12 in locale 3. Language must be set, because its LocaleNo is
        /// read. A null Text appends nothing and leaves the command ending in a semicolon.
        /// </summary>
        public string GetPhotometerCommand()
        {
            StringBuilder cmd = new StringBuilder();
            cmd.Append("SFTX;");
            cmd.Append(m_TextNo);
            cmd.Append(";");
            cmd.Append(m_Language.LocaleNo);
            cmd.Append(";");
            cmd.Append(m_Text);
            return cmd.ToString();
        }

        public override string ToString()
        {
            // Uses the language's own ToString, so text 12 in locale 3 named English with text
            // Hello reads "12 : 03 : English : Hello".
            return m_TextNo.ToString() + " : " + Language.ToString() + " : " + m_Text;
        }
        
    }
}
