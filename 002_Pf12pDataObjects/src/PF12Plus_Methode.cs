/*
 * Holds the settings of one method record as a bindable, serializable, cloneable object and turns
 * them into a semicolon-separated text command. Most setters store a value and call
 * NotifyPropertyChanged. Setters of values that feed the derived Name text also announce Name. Two
 * packed integers are kept in step with sets of boolean flags in both directions: Filter with nine
 * filter flags, and KorekturFlagValue with two correction flags. Each side writes the other's
 * backing fields directly, so the sync does not bounce back. GetUpdateCommand writes out the
 * record's fields apart from indx and the Unit object, and Clone copies values into a new instance
 * through the setters so the same sync runs on the copy.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

namespace Pf12pDataObjects
{
    //---------------------------------------------------------------------------------------------------------------------------------------------
    //----- BEGIN PF12Plus_Methode ----------------------------------------------------------------------------------------------------------------
    //---------------------------------------------------------------------------------------------------------------------------------------------
    [Serializable()]
    public class PF12Plus_Methode : PF12TestsBaseClass, ICloneable
    {
        /// <summary>
        /// Static, so one collection is shared by all instances, and replacing it through Units
        /// affects every object at once.
        /// </summary>
        private static ObservableCollection<PF12Plus_Unit> m_Units;
        public static ObservableCollection<PF12Plus_Unit> Units { get => m_Units; set => m_Units = value; }

        /// <summary>
        /// Writes backing fields directly, so no notifications fire and neither flag sync runs; the
        /// defaults already agree, since Filter 0 and KorekturFlagValue 0 match all their flags
        /// being false. With these values a fresh Name reads "-001--1 : 0 - 0" followed by two
        /// spaces, because Testnummer -1 pads to "-001", Stellen 0 gives whole numbers, and both
        /// Unit and Zitierform add nothing.
        /// </summary>
        public PF12Plus_Methode()
        {
            m_indx = int.MinValue;

            m_Testnummer = -1;
            m_Methode = -1;
            m_Revision = -1;
            m_ZitierformLocale = 0;
            m_Zitierform = "";
            m_NeedZero = true;
            m_Reaktionszeit = 0;
            m_OffsetIndx = 0;
            m_noOneTimeZero = true;
            m_Filter = 0;
            m_minVal = 0.0;
            m_maxVal = 0.0;
            m_E0 = 0.0;
            m_X4 = 0.0;
            m_X3 = 0.0;
            m_X2 = 0.0;
            m_X1 = 1.0;
            m_X0 = 0.0;
            m_Xln = 0.0;
            m_UnitIndx = -1;
            m_use20_80 = true;
            m_Stellen = 0;
        }
        //------ BEGIN properties ------------------------------------------------------------------
        public int indx
        {
            get { return m_indx; }
            set
            {
                m_indx = value;
                NotifyPropertyChanged("indx");
            }
        }

        /// <summary>
        /// Name is built from this value, so its change is announced too; Methode, Zitierform,
        /// minVal, maxVal, UnitIndx and Stellen do the same.
        /// </summary>
        public int Testnummer
        {
            get { return m_Testnummer; }
            set
            {
                m_Testnummer = value;
                NotifyPropertyChanged("Testnummer");
                NotifyPropertyChanged("Name");
            }
        }


        public int Methode
        {
            get { return m_Methode; }
            set
            {
                m_Methode = value;
                NotifyPropertyChanged("Methode");
                NotifyPropertyChanged("Name");
            }
        }


        public int Revision
        {
            get { return m_Revision; }
            set
            {
                m_Revision = value;
                NotifyPropertyChanged("Revision");
            }
        }

        public int? ZitierformLocale
        {
            get { return m_ZitierformLocale; }
            set
            {
                m_ZitierformLocale = value;
                NotifyPropertyChanged("ZitierformLocale");
            }
        }

        public string Zitierform
        {
            get { return m_Zitierform; }
            set
            {
                m_Zitierform = value;
                NotifyPropertyChanged("Zitierform");
                NotifyPropertyChanged("Name");
            }
        }
        public bool? NeedZero
        {
            get { return m_NeedZero; }
            set
            {
                m_NeedZero = value;
                NotifyPropertyChanged("NeedZero");
            }
        }
        public int? Reaktionszeit
        {
            get { return m_Reaktionszeit; }
            set
            {
                m_Reaktionszeit = value;
                NotifyPropertyChanged("Reaktionszeit");
            }
        }
        public int? OffsetIndx
        {
            get { return m_OffsetIndx; }
            set
            {
                m_OffsetIndx = value;
                NotifyPropertyChanged("OffsetIndx");
            }
        }
        public bool? noOneTimeZero
        {
            get { return m_noOneTimeZero; }
            set
            {
                m_noOneTimeZero = value;
                NotifyPropertyChanged("noOneTimeZero");
            }
        }
        /// <summary>
        /// Setting the packed value re-derives all nine filter flag fields from its bits through
        /// RefreshFilterBools.
        /// </summary>
        public int? Filter
        {
            get { return m_Filter; }
            set
            {
                m_Filter = value;
                NotifyPropertyChanged("Filter");
                RefreshFilterBools();
            }
        }

        public double? minVal
        {
            get { return m_minVal; }
            set
            {
                m_minVal = value;
                NotifyPropertyChanged("minVal");
                NotifyPropertyChanged("Name");
            }
        }
        public double? maxVal
        {
            get { return m_maxVal; }
            set
            {
                m_maxVal = value;
                NotifyPropertyChanged("maxVal");
                NotifyPropertyChanged("Name");
            }
        }
        public double? E0
        {
            get { return m_E0; }
            set
            {
                m_E0 = value;
                NotifyPropertyChanged("E0");
            }
        }
        public double? X4
        {
            get { return m_X4; }
            set
            {
                m_X4 = value;
                NotifyPropertyChanged("X4");
            }
        }
        public double? X3
        {
            get { return m_X3; }
            set
            {
                m_X3 = value;
                NotifyPropertyChanged("X3");
            }
        }
        public double? X2
        {
            get { return m_X2; }
            set
            {
                m_X2 = value;
                NotifyPropertyChanged("X2");
            }
        }
        public double? X1
        {
            get { return m_X1; }
            set
            {
                m_X1 = value;
                NotifyPropertyChanged("X1");
            }
        }
        public double? X0
        {
            get { return m_X0; }
            set
            {
                m_X0 = value;
                NotifyPropertyChanged("X0");
            }
        }
        public double? Xln
        {
            get { return m_Xln; }
            set
            {
                m_Xln = value;
                NotifyPropertyChanged("Xln");
            }
        }

        public int? UnitIndx
        {
            get { return m_UnitIndx; }
            set
            {
                m_UnitIndx = value;
                NotifyPropertyChanged("UnitIndx");
                NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// A null Unit leaves UnitIndx at its previous value, and setting UnitIndx alone never
        /// changes Unit, so the two can disagree until Unit is assigned again. For a non-null unit
        /// the Name notification comes from the UnitIndx setter.
        /// </summary>
        public PF12Plus_Unit Unit
        {
            get { return m_Unit; }
            set
            {
                m_Unit = value;
                if (m_Unit != null)
                    UnitIndx = m_Unit.indx;
                NotifyPropertyChanged("Unit");
            }
        }

        public bool? use20_80
        {
            get { return m_use20_80; }
            set
            {
                m_use20_80 = value;
                NotifyPropertyChanged("use20_80");
            }
        }
        public int? Stellen
        {
            get { return m_Stellen; }
            set
            {
                m_Stellen = value;
                NotifyPropertyChanged("Stellen");
                NotifyPropertyChanged("Name");
            }
        }
        
        /// <summary>
        /// Plain concatenation with no separator or padding: Testnummer 12 with Methode 3 gives
        /// "123", while Name pads the same Testnummer to "012".
        /// </summary>
        public string MethodNumber { get => Testnummer.ToString() + Methode.ToString(); }
        
        /// <summary>
        /// Each flag setter stores its bool and then rebuilds the packed Filter from all nine flags
        /// through RefreshFilterValue, which bypasses the Filter setter so the flags are not
        /// re-derived again.
        /// </summary>
        public bool Filter_345 { get => m_Filter_345; set{
                m_Filter_345 = value;
                NotifyPropertyChanged("Filter_345");
                RefreshFilterValue();
            } }
        
        public bool Filter_436 { get => m_Filter_436; set{
                m_Filter_436 = value;
                NotifyPropertyChanged("Filter_436");
                RefreshFilterValue();
            } }
        
        public bool Filter_470 { get => m_Filter_470; set{
                m_Filter_470 = value;
                NotifyPropertyChanged("Filter_470");
                RefreshFilterValue();
            } }
        
        public bool Filter_540 { get => m_Filter_540; set{
                m_Filter_540 = value;
                NotifyPropertyChanged("Filter_540");
                RefreshFilterValue();
            } }
        
        public bool Filter_585 { get => m_Filter_585; set{
                m_Filter_585 = value;
                NotifyPropertyChanged("Filter_585");
                RefreshFilterValue();
            } }
        
        public bool Filter_620 { get => m_Filter_620; set{
                m_Filter_620= value;
                NotifyPropertyChanged("Filter_620");
                RefreshFilterValue();
            } }
        
        public bool Filter_690 { get => m_Filter_690; set{
                m_Filter_690 = value;
                NotifyPropertyChanged("Filter_690");
                RefreshFilterValue();
            } }
        
        public bool Filter_Invers { get => m_Filter_Invers; set{
                m_Filter_Invers = value;
                NotifyPropertyChanged("Filter_Invers");
                RefreshFilterValue();
                } }
        public bool Filter_Spezial { get => m_Filter_Spezial; set {
                m_Filter_Spezial = value; 
                NotifyPropertyChanged("Filter_Spezial");
                RefreshFilterValue();
            }
        }

        /// <summary>
        /// This flag and KorrectionValueNull feed KorekturFlagValue as bits 1 and 2; setting either
        /// one rebuilds the whole packed value from just these two flags.
        /// </summary>
        public bool AllowKorrectionValue
        {
            get { return m_AllowKorrectionValue; }
            set
            {
                m_AllowKorrectionValue = value;
                NotifyPropertyChanged("AllowKorrectionValue");
                RefreshKorrectionValuesFlagsValue();
            }
        }

        public bool KorrectionValueNull
        {
            get { return m_KorrectionValueNull; }
            set
            {
                m_KorrectionValueNull = value;
                NotifyPropertyChanged("KorrectionValueNull");
                RefreshKorrectionValuesFlagsValue();
            }
        }

        /// <summary>
        /// Setting the packed value re-derives both correction flags: 3 sets both, 2 sets only
        /// KorrectionValueNull. Higher bits stay in the stored value until one of the two flag
        /// setters rebuilds it from the flags alone.
        /// </summary>
        public int KorekturFlagValue
        {
            get { return m_KorekturFlagValue; }
            set
            {
                m_KorekturFlagValue = value;
                NotifyPropertyChanged("KorekturFlagValue");
                RefreshKorrectionValuesBools();
            }
        }

        /// <summary>
        /// The number format gets Stellen zeros after the point, so Stellen 2 gives "0.00" and a
        /// minVal of 1.5 shows as "1.50". A null or non-positive Stellen leaves "0", which rounds
        /// to whole numbers. The separator follows the current culture, unlike in GetUpdateCommand.
        /// </summary>
        public string Name { get {
                string F = "0";
                if (m_Stellen > 0)
                {
                    F += ".";
                    for (int i = 0; i < m_Stellen; i++)
                        F += "0";
                }

                // Throws when minVal or maxVal is null; a null Unit shows no unit. The Testnummer
                // is zero-padded to three digits, so 5 shows as "005".
                return "" +
                    m_Testnummer.ToString("000") + "-" +
                    m_Methode.ToString() + " : " +
                    m_minVal.Value.ToString(F) +
                    " - " +
                    m_maxVal.Value.ToString(F) + " " +
                    Unit?.Unit + " " +
                    m_Zitierform;
            } }

        /// <summary>
        /// Plain int, not nullable; it is sent in GetUpdateCommand but is not part of Name.
        /// </summary>
        public int TestWl
        {
            get => m_TestWl;
            set
            {
                m_TestWl = value;
                NotifyPropertyChanged("TestWl");
            }
        }
        //------ END properties --------------------------------------------------------------------


        //------ BEGIN private ------------------------------------------------------------
        private void RefreshFilterValue()
        {
            // Packs the flags into Filter: the seven numbered flags take bits 1 to 64 in order,
            // Filter_Invers 256 and Filter_Spezial 512, and bit 128 is never set. For example,
            // Filter_345, Filter_470 and Filter_Invers give 1 + 4 + 256 = 261.
            int F = 0;
            if (Filter_345) F += 1;
            if (Filter_436) F += 2;
            if (Filter_470) F += 4;
            if (Filter_540) F += 8;
            if (Filter_585) F += 16;
            if (Filter_620) F += 32;
            if (Filter_690) F += 64;
            if (Filter_Invers) F += 256;
            if (Filter_Spezial) F += 512;
            // Written to the field, not through Filter, so RefreshFilterBools does not run again.
            m_Filter = F;
            // One notification with a null name replaces the separate Filter notification that the
            // bypassed setter would have raised.
            NotifyPropertyChanged(null);
        }
        /// <summary>
        /// Reverse of RefreshFilterValue: clears every flag, then sets those whose bit is present,
        /// so Filter 261 sets Filter_345, Filter_470 and Filter_Invers. Bit 128 and bits above 512
        /// match no flag, and they drop out of m_Filter the next time any flag setter runs.
        /// </summary>
        private void RefreshFilterBools()
        {
            // Fields rather than the flag setters are written, because each setter would call
            // RefreshFilterValue and rebuild Filter from a half-updated set of flags.
            m_Filter_345 = false;
            m_Filter_436 = false;
            m_Filter_470 = false;
            m_Filter_540 = false;
            m_Filter_585 = false;
            m_Filter_620 = false;
            m_Filter_690 = false;
            m_Filter_Invers = false;
            m_Filter_Spezial = false;

            // Filter is nullable; with a null Filter every masked comparison is false and all
            // flags stay cleared.
            if ((Filter & 1) == 1) m_Filter_345 = true;
            if ((Filter & 2) == 2) m_Filter_436 = true;
            if ((Filter & 4) == 4) m_Filter_470 = true;
            if ((Filter & 8) == 8) m_Filter_540 = true;
            if ((Filter & 16) == 16) m_Filter_585 = true;
            if ((Filter & 32) == 32) m_Filter_620 = true;
            if ((Filter & 64) == 64) m_Filter_690 = true;
            if ((Filter & 256) == 256) m_Filter_Invers = true;
            if ((Filter & 512) == 512) m_Filter_Spezial = true;

            NotifyPropertyChanged(null);
        }

        /// <summary>
        /// Packs AllowKorrectionValue as bit 1 and KorrectionValueNull as bit 2, so both set gives
        /// 3. The field is written directly so the flags are not re-derived.
        /// </summary>
        private void RefreshKorrectionValuesFlagsValue()
        {
            int F = 0;
            if (m_AllowKorrectionValue) F += 1;
            if (m_KorrectionValueNull) F += 2;
            m_KorekturFlagValue = F;
            NotifyPropertyChanged(null);
        }
        /// <summary>
        /// Unpacks bits 1 and 2 into the two flag fields, bypassing their setters for the same
        /// reason as RefreshFilterBools.
        /// </summary>
        private void RefreshKorrectionValuesBools()
        {
            m_AllowKorrectionValue = false;
            m_KorrectionValueNull = false;
            if ((m_KorekturFlagValue & 1) == 1) m_AllowKorrectionValue = true;
            if ((m_KorekturFlagValue & 2) == 2) m_KorrectionValueNull = true;

            NotifyPropertyChanged(null);
        }
        //------ END private ------------------------------------------------------------
        //------ BEGIN public -----------------------------------------------------------
        public string GetUpdateCommand()
        {
            System.Globalization.CultureInfo tmpCI = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The culture is switched so every double below is written with a '.' decimal
            // separator whatever the user's locale; the previous culture is restored at the end,
            // also when an exception is thrown in between.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                StringBuilder cmdStringBuilder = new StringBuilder();
                // The record is a fixed order of 24 fields joined by ';' with no trailing
                // separator, starting with the tag WTDTA. Nothing is escaped, so a ';' inside
                // Zitierform would shift every later field.
                cmdStringBuilder.Append("WTDTA;");
                // Same unpadded concatenation as MethodNumber, so Testnummer 12 and Methode 3 send
                // "123".
                cmdStringBuilder.Append(Testnummer.ToString() + Methode.ToString() + ";");
                cmdStringBuilder.Append(Revision.ToString() + ";");
                // A null nullable int here or in the other int? fields becomes an empty field,
                // since Nullable ToString returns an empty string when there is no value.
                cmdStringBuilder.Append(ZitierformLocale.ToString() + ";");
                // Surrounding whitespace is removed; a null Zitierform makes Trim throw.
                string zitierformTrim = Zitierform.Trim();
                cmdStringBuilder.Append(zitierformTrim + ";");
                // boolToPFText sends a null flag as "0", the same as false.
                cmdStringBuilder.Append(boolToPFText(NeedZero) + ";");
                cmdStringBuilder.Append(Reaktionszeit.ToString() + ";");
                cmdStringBuilder.Append(OffsetIndx.ToString() + ";");
                cmdStringBuilder.Append(boolToPFText(noOneTimeZero) + ";");
                cmdStringBuilder.Append(Filter.ToString() + ";");
                // The doubles are read through .Value, so a null range value, E0, coefficient or
                // Xln throws InvalidOperationException; the finally block still restores the
                // culture.
                cmdStringBuilder.Append(minVal.Value.ToString() + ";");
                cmdStringBuilder.Append(maxVal.Value.ToString() + ";");
                cmdStringBuilder.Append(E0.Value.ToString() + ";");
                cmdStringBuilder.Append(X4.Value.ToString() + ";");
                cmdStringBuilder.Append(X3.Value.ToString() + ";");
                cmdStringBuilder.Append(X2.Value.ToString() + ";");
                cmdStringBuilder.Append(X1.Value.ToString() + ";");
                cmdStringBuilder.Append(X0.Value.ToString() + ";");
                cmdStringBuilder.Append(Xln.Value.ToString() + ";");
                cmdStringBuilder.Append(UnitIndx.ToString() + ";");
                cmdStringBuilder.Append(boolToPFText(use20_80) + ";");
                cmdStringBuilder.Append(Stellen.ToString() + ";");
                // TestWl and KorekturFlagValue are plain ints, so these two fields are never
                // empty; the last field gets no following ';'.
                cmdStringBuilder.Append(TestWl + ";");
                cmdStringBuilder.Append(KorekturFlagValue);          

                return cmdStringBuilder.ToString();
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = tmpCI;
            }
        }

        /// <summary>
        /// Only true gives "1"; false and null both give "0".
        /// </summary>
        private string boolToPFText(bool? val)
        {
            if ((val != null) && ((bool)val))
                return "1";
            return "0";
        }
        //------ END public -------------------------------------------------------------


        //---------------------------------------------------
        //--- BEGIN private variables -----------------------
        //---------------------------------------------------
        private int m_indx;
        private int m_Testnummer;
        private int m_Methode;
        private int m_Revision;
        private int? m_ZitierformLocale;
        private string m_Zitierform;
        private bool? m_NeedZero;
        private int? m_Reaktionszeit;
        private int? m_OffsetIndx;
        private bool? m_noOneTimeZero;
        /// <summary>
        /// Packed filter bitmask, kept in step with the nine m_Filter_ flag fields below by
        /// RefreshFilterBools and RefreshFilterValue.
        /// </summary>
        private int? m_Filter;
        private double? m_minVal;
        private double? m_maxVal;
        private double? m_E0;
        private double? m_X4;
        private double? m_X3;
        private double? m_X2;
        private double? m_X1;
        private double? m_X0;
        private double? m_Xln;
        private int? m_UnitIndx;
        private bool? m_use20_80;
        private int? m_Stellen;
        private bool m_Filter_345;
        private bool m_Filter_436;
        private bool m_Filter_470;
        private bool m_Filter_540;
        private bool m_Filter_585;
        private bool m_Filter_620;
        private bool m_Filter_690;
        private bool m_Filter_Invers;
        private bool m_Filter_Spezial;
        private PF12Plus_Unit m_Unit;
        private bool m_AllowKorrectionValue;
        private bool m_KorrectionValueNull;
        /// <summary>
        /// Packed correction flags, with bits 1 and 2 mirroring the two fields above.
        /// </summary>
        private int m_KorekturFlagValue;
        private int m_TestWl;

        //---------------------------------------------------
        //--- END private variables -------------------------
        //---------------------------------------------------

        #region ICloneable Members

        public object Clone()
        {
            // Every value goes through its public setter, so the copy raises its own notifications
            // and rebuilds derived flag fields instead of copying them.
            PF12Plus_Methode tmpM = new PF12Plus_Methode();
            // The copy's indx is the negation of the source's: 7 becomes -7, while 0 stays 0.
            tmpM.indx = indx * -1;
            tmpM.Testnummer = m_Testnummer;
            tmpM.Methode = m_Methode;
            tmpM.Revision = m_Revision;
            tmpM.ZitierformLocale = m_ZitierformLocale;
            tmpM.Zitierform = m_Zitierform;
            tmpM.NeedZero = m_NeedZero;
            tmpM.Reaktionszeit = m_Reaktionszeit;
            tmpM.OffsetIndx = m_OffsetIndx;
            tmpM.noOneTimeZero = m_noOneTimeZero;
            // Assigning Filter also sets the nine filter flags from its bits, which is why the
            // flags themselves are not copied one by one.
            tmpM.Filter = m_Filter;
            tmpM.minVal = m_minVal;
            tmpM.maxVal = m_maxVal;
            tmpM.E0 = m_E0;
            tmpM.X4 = m_X4;
            tmpM.X3 = m_X3;
            tmpM.X2 = m_X2;
            tmpM.X1 = m_X1;
            tmpM.X0 = m_X0;
            tmpM.Xln = m_Xln;
            tmpM.UnitIndx = m_UnitIndx;
            tmpM.use20_80 = m_use20_80;
            tmpM.Stellen = m_Stellen;
            // Unit comes after UnitIndx, so a non-null Unit overwrites the UnitIndx just copied
            // with its own indx; with a null Unit the copied UnitIndx stays.
            tmpM.Unit = m_Unit;
            tmpM.AllowKorrectionValue = this.AllowKorrectionValue;
            tmpM.KorrectionValueNull = this.KorrectionValueNull;
            // The two flags set above each rebuilt the packed value from the flags alone.
            // Assigning KorekturFlagValue last restores the source's full value, including any
            // higher bits, and re-derives the flags from it.
            tmpM.KorekturFlagValue = this.KorekturFlagValue;
            tmpM.TestWl = this.TestWl;
            return tmpM;
        }

        #endregion ICloneable Members
    }
}
