/*
 * Observable list of AudioFile that keeps each entry's TheIndex equal to its 1-based position.
 */
using System.Collections.ObjectModel;

namespace obtaTra.GUIClasses
{
    public class AudioFiles : ObservableCollection<AudioFile>
    {
        public AudioFiles() : base() {

        }

        public void AddFile(AudioFile af)
        {
            this.Add(af);
            UpdateIndex();
        }

        /// <summary>
        /// Renumbers 1..n and returns the summed Time; for example, Times 60, 90 and 30 give
        /// indices 1, 2, 3 and a total of 180.
        /// </summary>
        public double UpdateIndex()
        {
            int i = 1;
            double sum = 0;
            foreach (AudioFile f in this)
            {
                f.TheIndex = i++;
                sum += f.Time;
            }
            return sum;
        }

    }
}
