/*
 * Abstract base that lets derived classes raise PropertyChanged by calling NotifyPropertyChanged
 * from their property setters.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Pf12pDataObjects {
    /// <summary>
    /// XmlInclude lets XmlSerializer handle PF12Plus_Methode objects wherever this base type is
    /// declared.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(PF12Plus_Methode))]
    public abstract class PF12TestsBaseClass: INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills pName with the calling property's name, so setters can call this
        /// without arguments.
        /// </summary>
        protected void NotifyPropertyChanged([CallerMemberName]string pName = "") {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(pName));
            }
        }
    }
}
