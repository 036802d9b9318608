/*
 * Holds a dynamic-panning setup: a time origin and duration, view size, background file, zoom
 * factors, and named speakers and sources. The speakers and sources change position through
 * time-keyed keyframes. Save writes the whole state as one XML string and Load parses such a
 * string back, clearing the current state before refilling it, so the two must agree on element
 * and attribute names. Sources refer to speakers only by name through their Speakers list, not by
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    public class DynamicPanningConfig
    {
        public TimeSpan MTCStartTime { get; set; }
        public TimeSpan PanningDuration { get; set; }
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public string BackgroundImage { get; set; }
        public double Zoom { get; set; }
        public double SpeakerZoom { get; set; }

        /// <summary>
        /// Keyed by speaker name; Load adds with Dictionary.Add, so two speakers with the same name
        /// in the XML throw.
        /// </summary>
        public Dictionary<string, Speaker> Speakers { get; private set; }
        /// <summary>
        /// Keyed by the source name at the time of adding; changing Source.Name later does not
        /// change its key.
        /// </summary>
        public Dictionary<string, Source> Sources { get; private set; }


        public int NumOfUsedSpeakers
        {
            get { return Speakers.Count; }
        }
        public int NumOfUsedSources
        {
            get { return Sources.Count; }
        }

        public DynamicPanningConfig()
        {
            Speakers = new Dictionary<string, Speaker>();
            Sources = new Dictionary<string, Source>();
        }

        public string Save()
        {
            // XStreamingElement defers the LINQ queries over Speakers, Sources and their keyframes
            // until ToString below, so the collections are read at that moment. XAttribute formats
            // TimeSpan and double values with XmlConvert, for example one and a half minutes as
            // PT1M30S, which the casts in Load read back independent of culture. A null background
            // image is written as an empty FileName because XAttribute rejects null values.
            XStreamingElement dpconfig =
                        new XStreamingElement("DynamicPanningConfig",
                            new XElement("MTCStart",
                                new XAttribute("Time", MTCStartTime)),
                            new XElement("PanningDuration",
                                new XAttribute("Time", PanningDuration)),
                            new XElement("Size",
                                new XAttribute("x", SizeX),
                                new XAttribute("y", SizeY)),
                            new XElement("BackgroundImage",
                                new XAttribute("FileName", BackgroundImage ?? String.Empty)),
                            new XElement("Zoom",
                                new XAttribute("View", Zoom)),
                            new XStreamingElement("Speakers",
                                new XAttribute("Zoom", SpeakerZoom),
                                from Speaker in Speakers.Values
                                select new XElement("Speaker",
                                        new XAttribute("Name", Speaker.Name),
                                        new XAttribute("x", Speaker.x),
                                        new XAttribute("y", Speaker.y),
                                        new XAttribute("v", Speaker.Volume),
                                        new XStreamingElement("KeyFrames",
                                            from KeyFrame in Speaker.KeyFrames.Values
                                            select new XElement("KeyFrame",
                                                new XAttribute("Name", KeyFrame.Name),
                                                new XAttribute("Time", KeyFrame.t),
                                                new XAttribute("x", KeyFrame.x),
                                                new XAttribute("y", KeyFrame.y),
                                                new XAttribute("v", KeyFrame.Volume))))),
                            new XStreamingElement("Sources",
                                from Source in Sources.Values
                                select new XElement("Source",
                                        new XAttribute("Name", Source.Name),
                                        new XAttribute("x", Source.x),
                                        new XAttribute("y", Source.y),
                                        new XAttribute("r", Source.Range),
                                        new XStreamingElement("Speakers",
                                            from Speaker in Source.Speakers
                                            select new XElement("Speaker",
                                                new XAttribute("Name", Speaker))),
                                        new XStreamingElement("KeyFrames",
                                            from KeyFrame in Source.KeyFrames.Values
                                            select new XElement("KeyFrame",
                                                new XAttribute("Name", KeyFrame.Name),
                                                new XAttribute("Time", KeyFrame.t),
                                                new XAttribute("x", KeyFrame.x),
                                                new XAttribute("y", KeyFrame.y),
                                                new XAttribute("r", KeyFrame.Range))))));
            return dpconfig.ToString();
        }

        /// <summary>
        /// Leaves the object untouched when the text is not well-formed XML. Once parsing succeeds
        /// every field is reset before reading, so an exception from a missing required element or
        /// attribute leaves only what was read up to that point.
        /// </summary>
        public void Load(string sXml)
        {
            XElement dpconfig;

            try
            {
                dpconfig = XElement.Parse(sXml);
            }
            catch
            {
                return;
            }

            // These defaults stay in effect when the optional BackgroundImage, Zoom or Speakers
            // Zoom entries are absent.
            MTCStartTime = TimeSpan.Zero;
            PanningDuration = TimeSpan.Zero;
            SizeX = SizeY = 0.0;
            BackgroundImage = String.Empty;
            Zoom = 1.0;
            SpeakerZoom = 1.0;
            Speakers.Clear();
            Sources.Clear();

            // MTCStart, PanningDuration and Size are required: with the element or attribute
            // missing, the Attribute call or the explicit cast throws.
            MTCStartTime = (TimeSpan)dpconfig.Element("MTCStart").Attribute("Time");
            PanningDuration = (TimeSpan)dpconfig.Element("PanningDuration").Attribute("Time");
            SizeX = (double)dpconfig.Element("Size").Attribute("x");
            SizeY = (double)dpconfig.Element("Size").Attribute("y");
            XElement Elem = dpconfig.Element("BackgroundImage");
            if (Elem != null)
                BackgroundImage = Elem.Attribute("FileName").Value;
            Elem = dpconfig.Element("Zoom");
            if (Elem != null)
                Zoom = (double)Elem.Attribute("View");
            Elem = dpconfig.Element("Speakers");
            if (Elem != null && Elem.Attribute("Zoom") != null)
                SpeakerZoom = (double)Elem.Attribute("Zoom");

            // Speaker name, x, y and v are required here, and each speaker needs a KeyFrames
            // element even if it is empty.
            foreach (XElement Speaker in Elem.Elements("Speaker"))
            {
                Speaker nSpeaker = new Speaker(Speaker.Attribute("Name").Value)
                {
                    x = (double)Speaker.Attribute("x"),
                    y = (double)Speaker.Attribute("y"),
                    Volume = (double)Speaker.Attribute("v")
                };

                foreach (XElement KeyFrame in Speaker.Element("KeyFrames").Elements("KeyFrame"))
                {
                    // A keyframe without a v attribute gets volume 0 through the nullable cast.
                    // Keyframes are keyed by time, so two with the same Time in one speaker throw,
                    // and the list keeps them sorted by time.
                    SpeakerKeyFrame NewKeyFrame = new SpeakerKeyFrame()
                    {
                        t = (TimeSpan)KeyFrame.Attribute("Time"),
                        x = (double)KeyFrame.Attribute("x"),
                        y = (double)KeyFrame.Attribute("y"),
                        Volume = (double?)KeyFrame.Attribute("v") ?? 0.0
                    };
                    nSpeaker.KeyFrames.Add(NewKeyFrame.t, NewKeyFrame);
                }
                Speakers.Add(nSpeaker.Name, nSpeaker);
            }

            // Each source needs Speakers and KeyFrames child elements. Its speaker names are
            // copied as written and are not checked against the Speakers dictionary.
            foreach (XElement Source in dpconfig.Element("Sources").Elements("Source"))
            {
                Source nSource = new Source(Source.Attribute("Name").Value);

                foreach (XElement Speaker in Source.Element("Speakers").Elements("Speaker"))
                    nSource.Speakers.Add(Speaker.Attribute("Name").Value);

                nSource.x = (double)Source.Attribute("x");
                nSource.y = (double)Source.Attribute("y");
                nSource.Range = (double)Source.Attribute("r");

                foreach (XElement KeyFrame in Source.Element("KeyFrames").Elements("KeyFrame"))
                {
                    // Unlike speaker volume, the source keyframe range r is required.
                    SourceKeyFrame NewKeyFrame = new SourceKeyFrame()
                    {
                        t = (TimeSpan)KeyFrame.Attribute("Time"),
                        x = (double)KeyFrame.Attribute("x"),
                        y = (double)KeyFrame.Attribute("y"),
                        Range = (double)KeyFrame.Attribute("r")
                    };
                    nSource.KeyFrames.Add(NewKeyFrame.t, NewKeyFrame);
                }
                Sources.Add(nSource.Name, nSource);
            }
        }
    }

    /// <summary>
    /// Common part of a keyframe: the time t it applies at and an x, y position. Name reads as an
    /// empty string when never set, which keeps Save from passing null to XAttribute.
    /// </summary>
    public abstract class KeyFrame
    {
        string name;
        public string Name { get { return name ?? String.Empty; } private set { name = value; } }
        public TimeSpan t { get; set; }
        public double x { get; set; }
        public double y { get; set; }
    }

    public class SpeakerKeyFrame : KeyFrame
    {
        public double Volume { get; set; }
    }
    public class SourceKeyFrame : KeyFrame
    {
        public double Range { get; set; }
    }

    /// <summary>
    /// A loudspeaker with a fixed name, a base position and volume, and its keyframes ordered by
    /// time.
    /// </summary>
    public class Speaker
    {
        public string Name { get; private set; }
        public double x { get; set; }
        public double y { get; set; }
        public double Volume { get; set; }
        public SortedList<TimeSpan, SpeakerKeyFrame> KeyFrames { get; private set; }


        public override string ToString()
        {
            return Name;
        }
        public Speaker(string Name)
        {
            this.Name = Name;
            KeyFrames = new SortedList<TimeSpan, SpeakerKeyFrame>();
        }
    }
    /// <summary>
    /// A sound source with a position and range, the names of speakers assigned to it, and its
    /// keyframes ordered by time.
    /// </summary>
    public class Source
    {
        public string Name { get; set; }
        public double x { get; set; }
        public double y { get; set; }
        public double Range { get; set; }
        public List<string> Speakers { get; private set; }
        public SortedList<TimeSpan, SourceKeyFrame> KeyFrames { get; private set; }

        public override string ToString()
        {
            return Name;
        }
        public Source(string Name)
        {
            this.Name = Name;
            Speakers = new List<string>();
            KeyFrames = new SortedList<TimeSpan, SourceKeyFrame>();
        }
    }
}
