/*
 * An observable list of StreamingEntry items, so bound views follow adds and removes. AliasExist
 * is a case-sensitive alias lookup that returns false when the list is empty.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace obtaTra.GUIClasses
{
    public class StreamingEntrys : ObservableCollection<StreamingEntry>
    {
        public bool AliasExist(string Alias)
        {
            var result = this.FirstOrDefault(x => x.Alias == Alias);
        
            return result != null;
        }
    }
}
