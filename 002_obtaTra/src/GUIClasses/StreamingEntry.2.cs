/*
 * A playlist item made of a stream address and a display alias. It raises PropertyChanged on each
 * assignment so bound views refresh. The constructor assigns through the properties, so the events
 * fire before anyone can have subscribed.
 */
using System.ComponentModel;

namespace obtaTra.GUIClasses
{
    public class StreamingEntry : INotifyPropertyChanged
    {
        private string alias = "";
        public string Alias
        {
            get { return alias; }
            set
            {
                alias = value;
                OnPropertyChanged("Alias");
            }
        }

        private string address = "";
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                OnPropertyChanged("Address");
            }
        }

        public StreamingEntry(string Address, string Alias)
        {
            this.Address = Address;
            this.Alias = Alias;
        }
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local before the null check, so an unsubscribe in between
            // cannot cause a call on null.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
