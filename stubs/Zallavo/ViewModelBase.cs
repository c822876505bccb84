// Stand-in for the UI framework's view model base (ZallavoFramework.Core.Common.ViewModelBase).
using System.ComponentModel;

namespace ZallavoFramework.Core.Common
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
