using System;
using Microsoft.Xna.Framework;

namespace Daldevio.Engine.Resources
{
    /// <summary>
    /// Identifies the origin and license of a piece of content.
    /// </summary>
    public sealed class ContentAttribution
    {
        /// <summary>
        /// The title of this content.
        /// </summary>
        public string Title;

        /// <summary>
        /// The author of this content.
        /// </summary>
        public string Author;

        /// <summary>
        /// The license under which this content is licensed.
        /// </summary>
        public string License;

        /// <summary>
        /// The copyright notice of this content.
        /// </summary>
        public string Copyright;

        /// <summary>
        /// The URL at which this content was or may be obtained.
        /// </summary>
        public string SourceUri;

        /// <summary>
        /// Additional notes about the content.
        /// </summary>
        public string Notes;

        /// <summary>
        /// A description of the content.
        /// </summary>
        public string Description;

        /// <summary>
        /// The path to the content (relative to Resources directory), including file extension.
        /// </summary>
        public string Path;

        /// <summary>
        /// The markup language in which the content was written: HTML, Plain Text, or Markdown
        /// </summary>
        public sbyte NotesMarkupLanguage;

        /// <summary>
        /// The date and time at which this content was last modified.
        /// </summary>
        public DateTime LastModified;

        /// <summary>
        /// Tags to associate and categorize the content with.
        /// </summary>
        public string[] Tags;

        /// <summary>
        /// Plain text containing backslashes.
        /// </summary>
        public string PlainTextWithBackslashes;

        /// <summary>
        /// Rich text containing backslashes.
        /// </summary>
        public string RichTextWithBackslashes;

        /// <summary>
        /// Leaves every field at its default: the strings and Tags are null, NotesMarkupLanguage is
        /// 0 and LastModified is DateTime.MinValue, so readers must handle unset values.
        /// </summary>
        public ContentAttribution() { }
    }

    /// <summary>
    /// Pairs an instrument name with the tags that categorize it; both stay null until assigned.
    /// </summary>
    public sealed class ContentInstrument
    {
        public string Name;
        public string[] Tags;

        public ContentInstrument() { }
    }

    /// <summary>
    /// Holds the attribution and instrument lists together. Both arrays start null rather than
    /// empty, so check them before iterating.
    /// </summary>
    public sealed class ContentAttributions
    {
        public ContentAttribution[] Attributions;
        public ContentInstrument[] Instruments;

        public ContentAttributions() { }
    }
}
