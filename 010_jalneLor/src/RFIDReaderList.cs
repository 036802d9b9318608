/*
 * Observable list of readers, so bound WPF views refresh when readers are added or removed.
 */
using System.Collections.ObjectModel;

namespace jalneLor
{
    public class RFIDReaderList : ObservableCollection<RFIDReader>
    {
        public RFIDReaderList()
        {

        }

    }
}
