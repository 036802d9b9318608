/*
 * Reads and writes a project file as gzip-compressed XML with an "obteLor" root, and holds the
 * project-level metadata shown in the editor. Load and Save each have a file overload that handles
 * compression and backups, and an XmlDocument overload that builds or reads the tree. Both pass
 * the root element on to Controller.Instance for the rest of the content. ProjectState tracks
 * Closed, Loaded or Modified. Close, New and both Load overloads reset the controller through
 * Close before filling in new values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml;

namespace dorvoVel.Core
{
	internal class Project
	{
		#region private fields

		ProjectState state;
		string name;
		string author;
		string description;
		string date;
		string version;
		string company;
		int fps;
		bool connectionDesign;

		#endregion
		#region internal properties

		internal ProjectState ProjectState
		{
			get { return state; }
			set { state = value; }
		}

		internal bool IsModified
		{
			get { return this.ProjectState == ProjectState.Modified; }
			// The value passed in is ignored, so any assignment marks the project as Modified.
			private set { this.ProjectState = ProjectState.Modified; }
		}

		internal string PrjName
		{
			get { return name; }
			private set { name = value; }
		}

		internal string PrjAuthor
		{
			get { return author; }
			set { author = value; }
		}

		internal string PrjDescription
		{
			get { return description; }
			set { description = value; }
		}

		internal string PrjDate
		{
			get { return date; }
			private set { date = value; }
		}

		internal string PrjVersion
		{
			get { return version; }
			set { version = value; }
		}

		internal string PrjCompany
		{
			get { return company; }
			set { company = value; }
		}

		internal int PrjFPS
		{
			get { return fps; }
			set { fps = value; }
		}

		internal bool PrjConnectionDesign
		{
			get { return connectionDesign; }
			set { connectionDesign = value; }
		}

		#endregion
		#region public startup & shutdown

		internal Project()
		{
			// Setting Closed first means the Close call inside New skips
			// Controller.Instance.NewProject during construction.
			this.ProjectState = ProjectState.Closed;
			New();
		}

		#endregion
		#region internal methods

		internal void Close()
		{
			if (this.ProjectState != Core.ProjectState.Closed)
			{
				// The controller is reset only when a project is open, so repeated Close calls do
				// nothing.
				Controller.Instance.NewProject();
				this.ProjectState = ProjectState.Closed;
			}
		}

		internal void New()
		{
			Close();
			this.PrjName = "Untitled";
			this.PrjAuthor = string.Empty;
			this.PrjDescription = string.Empty;
			this.PrjVersion = "1.0";
			this.PrjCompany = string.Empty;
			this.PrjFPS = 25;
			this.PrjConnectionDesign = false;
			this.ProjectState = ProjectState.Loaded;
		}

		internal void Load(string FileName)
		{
			if (string.IsNullOrEmpty(FileName))
				throw new InvalidOperationException("no file name given");

			XmlDocument PrjDoc = new XmlDocument();

			using (FileStream fs = File.OpenRead(FileName))
			{
				// try to read the project file in gzip compressed format
				try
				{
					GZipStream zs = new GZipStream(fs, CompressionMode.Decompress);
					// GZipStream throws InvalidDataException on a header that is not gzip, which
					// sends plain XML files to the fallback below.
					PrjDoc.Load(zs);
				}
				// if it is not gzip compressed, it's an old project
				catch (InvalidDataException)
				{
					// The failed gzip attempt has already read from the stream, so it is rewound
					// before the file is parsed as plain XML.
					fs.Position = 0;
					PrjDoc.Load(fs);
				}
			}

			// The project name comes from the file name, not from the XML. For example
			// "C:\show\demo.prj" gives "demo".
			this.PrjName = System.IO.Path.GetFileNameWithoutExtension(FileName);
			Load(PrjDoc);
		}

		internal void Load(XmlDocument PrjDoc)
		{
			Close();
			// Only the root element name is checked here. Any other structure is left to
			// GetXmlBranch and the controller.
			if (PrjDoc["obteLor"] == null) throw new FileFormatException("invalid project file");

			XmlElement ProjectInfo = PrjDoc.DocumentElement.GetXmlBranch("ProjectInfo", false);
			XmlElement SystemInfo = PrjDoc.DocumentElement.GetXmlBranch("SystemInfo", false);

			this.LoadProjectInfo(ProjectInfo);
			this.LoadSystemInfo(SystemInfo);
			Controller.Instance.Load(PrjDoc.DocumentElement);

			this.ProjectState = ProjectState.Loaded;
		}

		private void LoadProjectInfo(XmlElement ProjectInfo)
		{
			XmlElement Element;

			// Each missing element falls back to a default: empty text, FPS 25 and
			// ConnectionDesign false, the same values New uses except Version and Date.
			Element = ProjectInfo["Author"]; this.PrjAuthor = Element != null ? Element.InnerText : string.Empty;
			Element = ProjectInfo["Description"]; this.PrjDescription = Element != null ? Element.InnerText : string.Empty;
			Element = ProjectInfo["Date"]; this.PrjDate = Element != null ? Element.InnerText : string.Empty;
			Element = ProjectInfo["Version"]; this.PrjVersion = Element != null ? Element.InnerText : string.Empty;
			Element = ProjectInfo["Company"]; this.PrjCompany = Element != null ? Element.InnerText : string.Empty;

			Element = ProjectInfo["FPS"]; this.PrjFPS = Element != null ? XmlConvert.ToInt32(Element.InnerText) : 25;

			// XmlConvert.ToBoolean accepts only lowercase "true" or "false" (or "1" and "0"), so
			// the text is lowercased first so that "True" is accepted too.
			Element = ProjectInfo["ConnectionDesign"]; this.PrjConnectionDesign = Element != null ? XmlConvert.ToBoolean(Element.InnerText.ToLowerInvariant()) : false;
		}

		private void LoadSystemInfo(XmlElement SystemInfo)
		{

		}

		internal void Save(string FileName)
		{
			if (string.IsNullOrEmpty(FileName))
				throw new InvalidOperationException("no file name given");

			XmlDocument PrjDoc = new XmlDocument();

			this.PrjName = System.IO.Path.GetFileNameWithoutExtension(FileName);
			// The whole XML tree is built in memory before the file on disk is touched.
			Save(PrjDoc);

			if (File.Exists(FileName))
			{
				// backup old project-file
				string Path = System.IO.Path.GetDirectoryName(FileName);
				if (!Directory.Exists(Path)) Directory.CreateDirectory(Path);

				string FName = System.IO.Path.GetFileName(FileName);
				// Backups sit next to the file as "name;N". For example "demo.prj;3".
				string[] TheFiles = Directory.GetFiles(Path, FName + ";*");

				int MinBak = 0;
				int MaxBak = 0;
				int FilesCount = 0;
				Regex VersionFilter = new Regex(@".*;\d*$");
				for (int i = 0; i < TheFiles.Length; i++)
				{
					if (VersionFilter.IsMatch(TheFiles[i]))
					{
						// The number after the last ';' is parsed. The lowest and highest numbers
						// are tracked, with 0 used as "not yet set".
						int CurVersion = int.Parse(TheFiles[i].Remove(0, TheFiles[i].LastIndexOf(';') + 1));
						MinBak = MinBak == 0 ? CurVersion : Math.Min(MinBak, CurVersion);
						MaxBak = MaxBak == 0 ? CurVersion : Math.Max(MaxBak, CurVersion);
						FilesCount++;
					}
				}

				int CurBak = MinBak;
				// Backups are deleted from the lowest number upward until four remain. For
				// example, with demo.prj;1 to demo.prj;5 present, ;1 is deleted and the current
				// file then becomes ;6, which leaves five backups. Gaps in the numbering are
				// skipped because of the File.Exists check.
				while (FilesCount >= 5)
				{
					string BakFile = System.IO.Path.Combine(Path, FName + ";" + XmlConvert.ToString(CurBak));
					if (File.Exists(BakFile))
					{
						File.Delete(BakFile);
						FilesCount--;
					}
					CurBak++;
				}

				File.Move(FileName, System.IO.Path.Combine(Path, FName + ";" + XmlConvert.ToString(MaxBak + 1)));
			}

			string DirPath = System.IO.Path.GetDirectoryName(FileName);
			if (!Directory.Exists(DirPath)) Directory.CreateDirectory(DirPath);

			// The project is always written gzip-compressed. Disposing the GZipStream first
			// flushes the compressed data before the FileStream closes.
			using (FileStream fs = File.Create(FileName))
			{
				using (GZipStream zs = new GZipStream(fs, CompressionMode.Compress))
				{
					PrjDoc.Save(zs);
				}
			}

			this.ProjectState = ProjectState.Loaded;
		}

		internal void Save(XmlDocument PrjDoc)
		{
			// The document is cleared and rebuilt from scratch, so anything already in a passed-in
			// document is lost.
			PrjDoc.RemoveAll();
			PrjDoc.AppendChild(PrjDoc.CreateXmlDeclaration("1.0", "utf-8", "yes"));
			PrjDoc.AppendChild(PrjDoc.CreateComment(" lordaRix obteLor v2 project "));
			PrjDoc.AppendChild(PrjDoc.CreateElement("obteLor"));

			XmlElement ProjectInfo = PrjDoc.DocumentElement.GetXmlBranch("ProjectInfo", true);
			XmlElement SystemInfo = PrjDoc.DocumentElement.GetXmlBranch("SystemInfo", true);

			this.SaveProjectInfo(ProjectInfo);
			this.SaveSystemInfo(SystemInfo);
			Controller.Instance.Save(PrjDoc.DocumentElement);

			// The state goes back to Loaded once the tree is built, even when the caller has not
			// written it to disk.
			this.ProjectState = ProjectState.Loaded;
		}

		private void SaveProjectInfo(XmlElement ProjectInfo)
		{
			XmlDocument PrjDoc = ProjectInfo.OwnerDocument;
			XmlElement Element;
			ProjectInfo.RemoveAll();

			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("Author")); Element.InnerText = this.PrjAuthor;
			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("Description")); Element.InnerText = this.PrjDescription;

			// The save time is written in invariant-culture format and also stored in PrjDate, so
			// the date shown in memory matches the file.
			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("Date")); Element.InnerText = (this.PrjDate = DateTime.Now.ToString(CultureInfo.InvariantCulture));

			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("Version")); Element.InnerText = this.PrjVersion;
			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("Company")); Element.InnerText = this.PrjCompany;

			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("FPS")); Element.InnerText = this.PrjFPS.ToString();

			// XmlConvert writes lowercase "true" or "false", which LoadProjectInfo reads back.
			ProjectInfo.AppendChild(Element = PrjDoc.CreateElement("ConnectionDesign")); Element.InnerText = XmlConvert.ToString(this.PrjConnectionDesign);
		}

		private void SaveSystemInfo(XmlElement SystemInfo)
		{
			SystemInfo.RemoveAll();
		}

		#endregion
	}
}
