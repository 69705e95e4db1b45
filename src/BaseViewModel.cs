/*
 * Lets subclass setters raise PropertyChanged through NotifyPropertyChanged, whose name defaults
 * to the calling member.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zalvalor
{
    /// <summary>
    /// Raises PropertyChanged for the setters of its subclasses.
    /// </summary>
    class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            // The local copy keeps a concurrent unsubscribe from nulling the handler between the
            // check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
