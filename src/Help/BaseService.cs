/*
 * Base for services that notify bindings of property changes; OnPropertyChanged is public so
 * outside code can raise it too, and CallerMemberName supplies the caller's name when none is
 * passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RecoverySetup.Help
{
    public abstract class BaseService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
