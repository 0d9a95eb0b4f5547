// Stand-in for QuestPDF's document model (QuestPDF.Infrastructure, QuestPDF.Helpers): the document
// interface, colours, text style and the container that the fluent calls fill.
using System;
using System.Globalization;

namespace QuestPDF.Infrastructure
{
    public readonly struct Color
    {
        internal readonly byte R, G, B;

        internal Color(string hex)
        {
            int rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            R = (byte)(rgb >> 16);
            G = (byte)(rgb >> 8);
            B = (byte)rgb;
        }
    }

    public interface IDocument
    {
        DocumentMetadata GetMetadata();
        DocumentSettings GetSettings();
        void Compose(IDocumentContainer container);
    }

    public interface IDocumentContainer { }

    public interface IContainer { }

    public class DocumentMetadata
    {
        public static DocumentMetadata Default => new DocumentMetadata();
    }

    public class DocumentSettings
    {
        public static DocumentSettings Default => new DocumentSettings();
    }

    public class TextStyle
    {
        internal string fontFamily;
        internal float? size;
        internal bool? bold;
        internal bool? italic;
        internal Color? color;

        public TextStyle FontFamily(string value)
        {
            fontFamily = value;
            return this;
        }

        /// <summary>This style with the unset values taken from the parent.</summary>
        internal TextStyle Over(TextStyle parent) => new TextStyle
        {
            fontFamily = fontFamily ?? parent.fontFamily,
            size = size ?? parent.size,
            bold = bold ?? parent.bold,
            italic = italic ?? parent.italic,
            color = color ?? parent.color
        };
    }
}

namespace QuestPDF.Helpers
{
    using QuestPDF.Infrastructure;

    /// <summary>The named colours the report uses (Material palette values).</summary>
    public static class Colors
    {
        public static readonly Color White = new Color("#FFFFFF");

        public static class Grey
        {
            public static readonly Color Medium = new Color("#9E9E9E");
            public static readonly Color Darken2 = new Color("#616161");
        }
    }
}

namespace QuestPDF.Drawing
{
    /// <summary>Thrown when an element cannot be placed on a page.</summary>
    public class DocumentLayoutException : Exception
    {
        public DocumentLayoutException(string message) : base(message) { }
    }
}
