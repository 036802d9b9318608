/*
 * Holds a timed panning setup and converts it to and from an XML string. Named speakers and
 * sources sit on an area of width and height SizeX by SizeY, and each carries its own keyframes
 * keyed by time. Save builds the XML from the current dictionaries and Load parses that same
 * layout back, replacing whatever the dictionaries held. Sources name their speakers as plain
 * strings, not as Speaker objects, so renaming or removing a speaker leaves those names unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace dorvoVel.Core
{
    /// <summary>
    /// Root of the model: the start time, the duration and the area size, plus speakers and sources
    /// stored by their Name.
    /// </summary>
    internal class DynamicPanningConfig
    {
        internal TimeSpan StartTime
        {
            get;
            set;
        }
        internal TimeSpan Duration
        {
            get;
            set;
        }
        internal double SizeX
        {
            get;
            set;
        }
        internal double SizeY
        {
            get;
            set;
        }

        /// <summary>
        /// Derived from the dictionary on each read, so it cannot drift from the actual content.
        /// </summary>
        internal int NumOfUsedSpeakers
        {
            get { return this.Speakers.Count; }
        }
        /// <summary>
        /// The setter is private so the dictionary instance is never replaced; Load clears and
        /// refills this same object.
        /// </summary>
        internal Dictionary<string, Speaker> Speakers
        {
            get;
            private set;
        }

        internal int NumOfUsedSources
        {
            get { return this.Sources.Count; }
        }
        internal Dictionary<string, Source> Sources
        {
            get;
            private set;
        }

        internal DynamicPanningConfig()
        {
            this.Speakers = new Dictionary<string, Speaker>();
            this.Sources = new Dictionary<string, Source>();
        }

        #region Public Methods

        /// <summary>
        /// XStreamingElement runs its LINQ queries only when ToString is called, so the
        /// dictionaries are read at that moment. TimeSpan and double attributes are written through
        /// XmlConvert, for example 90 seconds becomes PT1M30S, which the casts in Load read back
        /// without depending on the culture.
        /// </summary>
        internal string Save()
        {
            return new XStreamingElement("DynamicPanningConfig",
                new XElement("MTCStart", new XAttribute("Time", this.StartTime)),
                new XElement("PanningDuration", new XAttribute("Time", this.Duration)),
                new XElement("Size",
                    new XAttribute("x", this.SizeX),
                    new XAttribute("y", this.SizeY)
                    ),
                new XStreamingElement("Speakers",
                    from Speaker in this.Speakers.Values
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
                                        new XAttribute("v", KeyFrame.Volume)
                                    )
                            )
                        )
                ),
                new XStreamingElement("Sources",
                    from Source in this.Sources.Values
                    select new XElement("Source",
                            new XAttribute("Name", Source.Name),
                            new XAttribute("x", Source.x),
                            new XAttribute("y", Source.y),
                            new XAttribute("r", Source.Range),
                            new XStreamingElement("Speakers",
                                from Speaker in Source.Speakers
                                select new XElement("Speaker",
                                        new XAttribute("Name", Speaker)
                                    )
                            ),
                            new XStreamingElement("KeyFrames",
                                from KeyFrame in Source.KeyFrames.Values
                                select new XElement("KeyFrame",
                                        new XAttribute("Name", KeyFrame.Name),
                                        new XAttribute("Time", KeyFrame.t),
                                        new XAttribute("x", KeyFrame.x),
                                        new XAttribute("y", KeyFrame.y),
                                        new XAttribute("r", KeyFrame.Range)
                                    )
                            )
                        )
                )
            ).ToString();
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Expects the exact layout Save writes. A missing element gives null from Element and then
        /// a NullReferenceException, and a missing attribute cast to double or TimeSpan throws
        /// ArgumentNullException. A failure after the Clear calls leaves the config partly filled.
        /// </summary>
        internal void Load(string sXml)
        {
            // Parsing happens before anything is cleared, so input that is not well-formed XML
            // leaves the previous contents intact.
            XElement xml = XElement.Parse(sXml);

            // Clearing first makes a second Load replace the earlier data rather than merge with
            // it.
            this.Speakers.Clear();
            this.Sources.Clear();

            this.StartTime = (TimeSpan)xml.Element("MTCStart").Attribute("Time");
            this.Duration = (TimeSpan)xml.Element("PanningDuration").Attribute("Time");

            this.SizeX = (double)xml.Element("Size").Attribute("x");
            this.SizeY = (double)xml.Element("Size").Attribute("y");

            foreach (XElement SpeakerItem in xml.Element("Speakers").Elements("Speaker"))
            {
                Speaker Speaker = new Speaker(SpeakerItem.Attribute("Name").Value);
                Speaker.x = (double)SpeakerItem.Attribute("x");
                Speaker.y = (double)SpeakerItem.Attribute("y");
                Speaker.Volume = (double)SpeakerItem.Attribute("v");

                foreach (XElement SpeakerKeyFrameItem in SpeakerItem.Element("KeyFrames").Elements("KeyFrame"))
                {
                    SpeakerKeyFrame SpeakerKeyFrame = new SpeakerKeyFrame();
                    SpeakerKeyFrame.t = (TimeSpan)SpeakerKeyFrameItem.Attribute("Time");
                    SpeakerKeyFrame.x = (double)SpeakerKeyFrameItem.Attribute("x");
                    SpeakerKeyFrame.y = (double)SpeakerKeyFrameItem.Attribute("y");
                    SpeakerKeyFrame.Volume = (double)SpeakerKeyFrameItem.Attribute("v");
                    // SortedList.Add throws on a duplicate key, so two keyframes with the same
                    // Time under one speaker abort the load.
                    Speaker.KeyFrames.Add(SpeakerKeyFrame.t, SpeakerKeyFrame);
                }
                // Dictionary.Add throws on a repeated speaker Name, so names must be unique within
                // the file.
                this.Speakers.Add(Speaker.Name, Speaker);
            }
            foreach (XElement SourceItem in xml.Element("Sources").Elements("Source"))
            {
                Source Source = new Source(SourceItem.Attribute("Name").Value);
                // Speaker names are kept in file order, and repeats are accepted because the
                // target is a List.
                foreach (XElement SpeakerItem in SourceItem.Element("Speakers").Elements("Speaker"))
                {
                    Source.Speakers.Add(SpeakerItem.Attribute("Name").Value);
                }
                Source.x = (double)SourceItem.Attribute("x");
                Source.y = (double)SourceItem.Attribute("y");
                Source.Range = (double)SourceItem.Attribute("r");

                // Keyframe Name attributes are not read here; only Time, position and range are
                // restored.
                foreach (XElement SourceKeyFrameItem in SourceItem.Element("KeyFrames").Elements("KeyFrame"))
                {
                    SourceKeyFrame SourceKeyFrame = new SourceKeyFrame();
                    SourceKeyFrame.t = (TimeSpan)SourceKeyFrameItem.Attribute("Time");
                    SourceKeyFrame.x = (double)SourceKeyFrameItem.Attribute("x");
                    SourceKeyFrame.y = (double)SourceKeyFrameItem.Attribute("y");
                    SourceKeyFrame.Range = (double)SourceKeyFrameItem.Attribute("r");
                    
                    // Keyed by time like speaker keyframes, so a duplicate Time throws and entries
                    // end up sorted whatever their order in the file.
                    Source.KeyFrames.Add(SourceKeyFrame.t, SourceKeyFrame);
                }
                // A repeated source Name throws here, after the Source has already been fully
                // built.
                this.Sources.Add(Source.Name, Source);
            }
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Shared time and position data for both keyframe kinds; the subclasses add the value that
    /// varies over time.
    /// </summary>
    internal abstract class KeyFrame
    {
        private string name;
        internal string Name
        {
            get
            {
                // Falls back to an empty string so Save can always build a Name attribute, because
                // XAttribute rejects a null value.
                return this.name ?? string.Empty;
            }
            private set
            {
                this.name = value;
            }
        }
        internal TimeSpan t
        {
            get;
            set;
        }
        internal double x
        {
            get;
            set;
        }
        internal double y
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Keyframe for a speaker, adding the volume written as the v attribute.
    /// </summary>
    internal class SpeakerKeyFrame : KeyFrame
    {
        internal double Volume
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Keyframe for a source, adding the range written as the r attribute.
    /// </summary>
    internal class SourceKeyFrame : KeyFrame
    {
        internal double Range
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A named speaker with a base position and volume, plus keyframes that Save writes after those
    /// base values.
    /// </summary>
    internal class Speaker
    {
        internal string Name
        {
            get;
            private set;
        }
        internal double x
        {
            get;
            set;
        }
        internal double y
        {
            get;
            set;
        }
        internal double Volume
        {
            get;
            set;
        }
        /// <summary>
        /// Ordered by time, so Save writes keyframes in ascending time order even if they were
        /// added out of order.
        /// </summary>
        internal SortedList<TimeSpan, SpeakerKeyFrame> KeyFrames
        {
            get;
            private set;
        }
        /// <summary>
        /// The name is fixed at construction; callers set position and volume afterwards.
        /// </summary>
        internal Speaker(string Name)
        {
            this.Name = Name;
            this.KeyFrames = new SortedList<TimeSpan, SpeakerKeyFrame>();
        }
    }

    /// <summary>
    /// A named source with a position and range, the names of the speakers it uses, and its own
    /// keyframes.
    /// </summary>
    internal class Source
    {
        internal string Name
        {
            get;
            private set;
        }
        internal double x
        {
            get;
            set;
        }
        internal double y
        {
            get;
            set;
        }
        internal double Range
        {
            get;
            set;
        }
        /// <summary>
        /// Holds speaker names only; the link to an entry in DynamicPanningConfig.Speakers is by
        /// matching string.
        /// </summary>
        internal List<string> Speakers
        {
            get;
            private set;
        }
        internal SortedList<TimeSpan, SourceKeyFrame> KeyFrames
        {
            get;
            private set;
        }
        /// <summary>
        /// Starts with empty speaker and keyframe collections so callers can Add to them at once.
        /// </summary>
        internal Source(string Name)
        {
            this.Name = Name;
            this.Speakers = new List<string>();
            this.KeyFrames = new SortedList<TimeSpan, SourceKeyFrame>();
        }
    }
}
