/*
 * Base for bindable objects; OnPropertyChanged raises PropertyChanged only when there is a
 * subscriber and the name is not blank.
 */
using System.ComponentModel;

namespace BandWidth
{
    public abstract class ObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so the check and the call use one delegate.
            var handler = PropertyChanged;
            if (handler == null)
                return;
            if (string.IsNullOrWhiteSpace(propertyName))
                return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
