
/*
 * Holds a web stream's address and display alias together with tag-style metadata: album, artist,
 * title, genre, comment, year and a length. The constructor sets only the address and alias. The
 * other strings stay null and Length stays 0 until a caller assigns them through the public
 * setters.
 */
namespace dorvoVel.Core
{
	internal class WebStreamEntry
	{
		#region private fields

		string address;
		string alias;
		string album;
		string artist;
		string title;
		string genre;
		string comment;
		string year;
		double length;

		#endregion
		#region internal properties

		internal string Address
		{
			get { return address; }
			set { address = value; }
		}

		internal string Alias
		{
			get { return alias; }
			set { alias = value; }
		}

		internal string Album
		{
			get { return album; }
			set { album = value; }
		}

		internal string Artist
		{
			get { return artist; }
			set { artist = value; }
		}

		internal string Title
		{
			get { return title; }
			set { title = value; }
		}

		internal string Genre
		{
			get { return genre; }
			set { genre = value; }
		}

		internal string Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		internal string Year
		{
			get { return year; }
			set { year = value; }
		}

		internal double Length
		{
			get { return length; }
			set { length = value; }
		}

		#endregion
		#region internal startup & shutdown

		internal WebStreamEntry(string address, string alias)
		{
			Address = address;
			Alias = alias;
		}

		#endregion
	}
}
