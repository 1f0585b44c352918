/*
 * Holds a loading flag, starting true, for data binding and raises PropertyChanged on each set.
 */
using System.ComponentModel;

using Xamarin.Forms;

namespace IxlaNia
{   
    class WebViewModel : INotifyPropertyChanged
    {
        bool _isLoading = true;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                _isLoading = value;
                // A null name tells listeners every property changed; it fires even when the value
                // is unchanged.
                OnPropertyChanged(null);
            }
        }             

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName = null)
        {
            // The local copy keeps the handler from turning null between check and call.
            PropertyChangedEventHandler changed = PropertyChanged;
            if (changed != null)
            {
                changed(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
