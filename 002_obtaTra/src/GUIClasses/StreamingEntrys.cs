/*
 * Observable list of streaming entries with a plain append and an alias lookup.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace obtaTra.GUIClasses
{
    public class StreamingEntrys : ObservableCollection<StreamingEntry>
    {
        public StreamingEntrys() : base(){}

        public void GenerateDemoData()
        {
            // Adds five fixed sample entries; two of them share one address, so addresses need not
            // be unique in this list.
            this.Add(new StreamingEntry("http://123122123.de", "1"));
            this.Add(new StreamingEntry("http://1231233.de", " Prog 2"));
            this.Add(new StreamingEntry("http://123123123.de", "Ablabla"));
            this.Add(new StreamingEntry("http://1231234423.de", "Prog 4"));
            this.Add(new StreamingEntry("http://123123123.de", "jajaj"));

        }

        public void AddEntry(StreamingEntry se)
        {
            this.Add(se);
        }

        /// <summary>
        /// Uses an ordinal, case-sensitive match; AddEntry does not call it, so duplicate aliases
        /// can be added unless this is checked first.
        /// </summary>
        public bool AliasExist(string alias)
        {
            if (this.FirstOrDefault(s => s.Alias == alias) != null)
                return true;
            return false;
        }
    }
}
