/*
 * Base class that gives view models INotifyPropertyChanged support, with helpers that raise a
 * change for one named property or for all of them at once.
 */
using System.ComponentModel;

namespace belreren.Notify
{
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        protected NotifyPropertyBase()
        {
           
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyRaised(string propertyName)
        {
            var handler = PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void FireChange()
        {
            var handler = PropertyChanged;

            // A null property name tells listeners that every property changed.
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(null));
        }



    }
}
