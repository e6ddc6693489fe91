/*
 * Base for view models. SetProperty stores a new value only when Equals reports a difference, then
 * raises PropertyChanged with the calling property's name and returns whether anything changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RecoverySetup.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(
        [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value,
            [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
