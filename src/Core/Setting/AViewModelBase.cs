/*
 * Base for view models that raises INotifyPropertyChanged.PropertyChanged for one property, either
 * by a plain invoke or through ExtLib's InvokeExt extension.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ExtLib.PropertyChanged;

namespace Core.Setting
{
    public abstract class AViewModelBase : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        protected void OnPropertyChangedExt([CallerMemberName] string propertyName = "")
        {
            // Copying the event to a local keeps the null check and the call on the same delegate
            // even if a handler is removed in between.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler.InvokeExt(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
