/*
 * Describes one streaming source for binding: an address that must be an absolute URI, plus
 * free-text alias, album and genre, all held as dependency properties.
 */
using System;
using System.Windows;

namespace obtaTra.GUIClasses
{
    public class StreamingEntry : DependencyObject
    {
        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        /// <summary>
        /// IsValidURL is the validate-value callback, so assigning null, a relative path or a
        /// malformed string to Address throws ArgumentException instead of storing it; the
        /// two-argument constructor therefore fails on such an address.
        /// </summary>
        public static readonly DependencyProperty AddressProperty = DependencyProperty.Register("Address", typeof(string), typeof(StreamingEntry), new UIPropertyMetadata("http://no.address.net"), IsValidURL);
        public static bool IsValidURL(object value)
        {
            string myValue = value as string;
            if ((null == myValue) || (!Uri.IsWellFormedUriString(myValue, UriKind.Absolute)))
                return false;

            return true;
        }

        public string Alias
        {
            get { return (string)GetValue(AliasProperty); }
            set { SetValue(AliasProperty, value); }
        }
        /// <summary>
        /// Alias, Album and Genre accept any string and default to empty.
        /// </summary>
        public static readonly DependencyProperty AliasProperty = DependencyProperty.Register("Alias", typeof(string), typeof(StreamingEntry), new UIPropertyMetadata(""));
        public string Album
        {
            get { return (string)GetValue(AlbumProperty); }
            set { SetValue(AlbumProperty, value); }
        }
        public static readonly DependencyProperty AlbumProperty = DependencyProperty.Register("Album", typeof(string), typeof(StreamingEntry), new UIPropertyMetadata(""));
        public string Genre
        {
            get { return (string)GetValue(GenreProperty); }
            set { SetValue(GenreProperty, value); }
        }
        public static readonly DependencyProperty GenreProperty = DependencyProperty.Register("Genre", typeof(string), typeof(StreamingEntry), new UIPropertyMetadata(""));

        public StreamingEntry(string address, string alias)
        {
            Address = address;
            Alias = alias;
        }

        /// <summary>
        /// Leaves Address at its registered default and the text fields empty.
        /// </summary>
        public StreamingEntry()
        {

        }


    }
}
