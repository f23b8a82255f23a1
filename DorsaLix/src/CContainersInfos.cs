/*
 * Wraps the collection of container view models. PropertyChanged fires for "Containers" only when
 * the whole collection is replaced, while additions and removals are reported by the
 * ObservableCollection itself.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;

namespace DorsaLix
{
    public class CContainersInfos : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<CContainerInfos> _containers;

        [DataMember]
        public ObservableCollection<CContainerInfos> Containers
        {
            get { return _containers; }
            set { _containers = value; RaisePropertyChanged("Containers"); }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The local copy of the event keeps an unsubscribe that happens between the check and the
        /// call from causing a null invocation.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
