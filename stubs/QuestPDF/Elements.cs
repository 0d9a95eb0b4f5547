// Stand-in for QuestPDF's layout: each element measures itself in the space it is given and draws
// itself into the rectangle it is placed in. Text is measured with the PDF fonts.
using System;
using System.Collections.Generic;
using System.IO;
using PdfSharpCore.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    /// <summary>
    /// Each element first measures itself against the space it is offered and later draws into the
    /// rectangle it is placed in. Containers hand one child a reduced, shifted or limited space,
    /// while Column, Row, Table and Layers arrange several children. Measuring and drawing are
    /// separate passes, so many elements measure their children again while drawing. Space with no
    /// bound is passed as float.MaxValue, and some elements test for values above float.MaxValue /
    /// 2 to fall back to their natural size. A text's style is merged over the style passed down,
    /// and its font comes from PdfSharpCore's measuring context.
    /// </summary>
    internal struct Size
    {
        public float Width;
        public float Height;

        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    internal sealed class DrawContext
    {
        public XGraphics Graphics;
        public int PageNumber;
    }

    internal abstract class Element
    {
        public abstract Size Measure(Size available, TextStyle style);

        public abstract void Draw(DrawContext context, XRect area, TextStyle style);

        protected static XColor ToXColor(Color c) => XColor.FromArgb(c.R, c.G, c.B);
    }

    /// <summary>A slot holding one child; the fluent calls fill it.</summary>
    internal class Container : Element, IContainer
    {
        public Element Child;

        public override Size Measure(Size available, TextStyle style) => Child?.Measure(available, style) ?? new Size(0, 0);

        public override void Draw(DrawContext context, XRect area, TextStyle style) => Child?.Draw(context, area, style);
    }

    internal sealed class Padding : Container
    {
        public float Left, Top, Right, Bottom;

        public override Size Measure(Size available, TextStyle style)
        {
            Size inner = base.Measure(new Size(Math.Max(0, available.Width - Left - Right), Math.Max(0, available.Height - Top - Bottom)), style);
            return new Size(inner.Width + Left + Right, inner.Height + Top + Bottom);
        }

        public override void Draw(DrawContext context, XRect area, TextStyle style) =>
            base.Draw(context, new XRect(area.X + Left, area.Y + Top, Math.Max(0, area.Width - Left - Right), Math.Max(0, area.Height - Top - Bottom)), style);
    }

    /// <summary>Width and height limits: fixed, at least or at most.</summary>
    internal sealed class Constrained : Container
    {
        public float? MinWidth, MaxWidth, MinHeight, MaxHeight;

        public override Size Measure(Size available, TextStyle style)
        {
            Size limit = new Size(Math.Min(available.Width, MaxWidth ?? float.MaxValue), Math.Min(available.Height, MaxHeight ?? float.MaxValue));
            Size inner = base.Measure(limit, style);
            return new Size(
                Math.Min(limit.Width, Math.Max(inner.Width, MinWidth ?? 0)),
                Math.Min(limit.Height, Math.Max(inner.Height, MinHeight ?? 0)));
        }
    }

    internal sealed class ExtendVertical : Container
    {
        public override Size Measure(Size available, TextStyle style) =>
            new Size(base.Measure(available, style).Width, available.Height < float.MaxValue / 2 ? available.Height : base.Measure(available, style).Height);
    }

    /// <summary>Places the child at its measured size on the aligned axis.</summary>
    internal sealed class Alignment : Container
    {
        public float? Horizontal;
        public float? Vertical;

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            Size size = base.Measure(new Size((float)area.Width, (float)area.Height), style);
            double width = Horizontal.HasValue ? Math.Min(size.Width, area.Width) : area.Width;
            double height = Vertical.HasValue ? Math.Min(size.Height, area.Height) : area.Height;
            double x = area.X + (area.Width - width) * (Horizontal ?? 0);
            double y = area.Y + (area.Height - height) * (Vertical ?? 0);
            base.Draw(context, new XRect(x, y, width, height), style);
        }
    }

    internal sealed class Translate : Container
    {
        public float X, Y;

        public override void Draw(DrawContext context, XRect area, TextStyle style) =>
            base.Draw(context, new XRect(area.X + X, area.Y + Y, area.Width, area.Height), style);
    }

    internal sealed class Background : Container
    {
        public Color Color;

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            context.Graphics.DrawRectangle(new XSolidBrush(ToXColor(Color)), area);
            base.Draw(context, area, style);
        }
    }

    internal sealed class Border : Container
    {
        public float Thickness;
        public Color Color = new Color("#000000");

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            base.Draw(context, area, style);
            context.Graphics.DrawRectangle(new XPen(ToXColor(Color), Thickness), area);
        }
    }

    internal sealed class Column : Element
    {
        public readonly List<Container> Items = new List<Container>();
        public float Spacing;

        public override Size Measure(Size available, TextStyle style)
        {
            float width = 0, height = 0;
            foreach (Container item in Items)
            {
                Size size = item.Measure(new Size(available.Width, Math.Max(0, available.Height - height)), style);
                width = Math.Max(width, size.Width);
                height += size.Height + Spacing;
            }
            return new Size(width, Math.Max(0, height - (Items.Count > 0 ? Spacing : 0)));
        }

        /// <summary>
        /// A column nested inside another element is drawn in one piece from the top of its area
        /// and never continues on a later page, unlike QuestPDF's column, which pages its items.
        /// Only a column placed directly as a page's content is split, and then only between items.
        /// </summary>
        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            double y = area.Y;
            foreach (Container item in Items)
            {
                Size size = item.Measure(new Size((float)area.Width, (float)Math.Max(0, area.Bottom - y)), style);
                item.Draw(context, new XRect(area.X, y, area.Width, size.Height), style);
                y += size.Height + Spacing;
            }
        }
    }

    internal sealed class Row : Element
    {
        public enum Kind { Relative, Constant, Auto }

        public readonly List<(Kind kind, float value, Container item)> Items = new List<(Kind, float, Container)>();
        public float Spacing;

        private float[] Widths(float available, TextStyle style)
        {
            float[] widths = new float[Items.Count];
            float fixedWidth = Spacing * Math.Max(0, Items.Count - 1), relative = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                (Kind kind, float value, Container item) = Items[i];
                if (kind == Kind.Constant) widths[i] = value;
                else if (kind == Kind.Auto) widths[i] = item.Measure(new Size(float.MaxValue, float.MaxValue), style).Width;
                else relative += value;
                if (kind != Kind.Relative) fixedWidth += widths[i];
            }
            float share = relative > 0 ? Math.Max(0, available - fixedWidth) / relative : 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].kind == Kind.Relative) widths[i] = Items[i].value * share;
            }
            return widths;
        }

        public override Size Measure(Size available, TextStyle style)
        {
            float[] widths = Widths(available.Width, style);
            float width = Spacing * Math.Max(0, Items.Count - 1), height = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                width += widths[i];
                height = Math.Max(height, Items[i].item.Measure(new Size(widths[i], available.Height), style).Height);
            }
            return new Size(Math.Min(width, available.Width), height);
        }

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            float[] widths = Widths((float)area.Width, style);
            double x = area.X;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].item.Draw(context, new XRect(x, area.Y, widths[i], area.Height), style);
                x += widths[i] + Spacing;
            }
        }
    }

    internal sealed class Table : Element
    {
        public readonly List<float> Columns = new List<float>();
        public readonly List<Container> Cells = new List<Container>();

        private IEnumerable<(int row, int column)> Places()
        {
            for (int i = 0; i < Cells.Count; i++) yield return (i / Columns.Count, i % Columns.Count);
        }

        private float[] RowHeights(float width, TextStyle style, out float[] columnWidths)
        {
            float total = 0;
            foreach (float c in Columns) total += c;
            columnWidths = Columns.ConvertAll(c => width * c / total).ToArray();
            float[] heights = new float[(Cells.Count + Columns.Count - 1) / Columns.Count];
            foreach ((int row, int column) in Places())
            {
                Container cell = Cells[row * Columns.Count + column];
                heights[row] = Math.Max(heights[row], cell.Measure(new Size(columnWidths[column], float.MaxValue), style).Height);
            }
            return heights;
        }

        public override Size Measure(Size available, TextStyle style)
        {
            float height = 0;
            foreach (float h in RowHeights(available.Width, style, out _)) height += h;
            return new Size(available.Width, height);
        }

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            float[] heights = RowHeights((float)area.Width, style, out float[] widths);
            double y = area.Y;
            for (int row = 0; row < heights.Length; row++)
            {
                double x = area.X;
                for (int column = 0; column < Columns.Count && row * Columns.Count + column < Cells.Count; column++)
                {
                    Cells[row * Columns.Count + column].Draw(context, new XRect(x, y, widths[column], heights[row]), style);
                    x += widths[column];
                }
                y += heights[row];
            }
        }
    }

    /// <summary>The primary layer gives the size; the other layers are drawn over it.</summary>
    internal sealed class Layers : Element
    {
        public readonly Container Primary = new Container();
        public readonly List<Container> Others = new List<Container>();

        public override Size Measure(Size available, TextStyle style) => Primary.Measure(available, style);

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            Primary.Draw(context, area, style);
            foreach (Container layer in Others) layer.Draw(context, area, style);
        }
    }

    internal sealed class TextBlock : Element
    {
        /// <summary>The text; a page number is known only when drawing.</summary>
        public Func<DrawContext, string> Text;
        public TextStyle Style = new TextStyle();
        public float Alignment;

        private static XFont Font(TextStyle style)
        {
            XFontStyle fontStyle = (style.bold == true ? XFontStyle.Bold : XFontStyle.Regular) | (style.italic == true ? XFontStyle.Italic : XFontStyle.Regular);
            // WinAnsi keeps the text readable in the file (the report is in English).
            return new XFont(style.fontFamily ?? "Arial", style.size ?? 12, fontStyle, new XPdfFontOptions(PdfSharpCore.Pdf.PdfFontEncoding.WinAnsi));
        }

        /// <summary>The lines of the text wrapped at words to the width, each with its width.</summary>
        private List<(string line, double width)> Lines(DrawContext context, float width, TextStyle style, out XFont font)
        {
            font = Font(Style.Over(style));
            XGraphics measure = context?.Graphics ?? Document.MeasureGraphics;
            List<(string, double)> lines = new List<(string, double)>();
            foreach (string paragraph in (Text(context) ?? "").Split('\n'))
            {
                string line = "";
                foreach (string word in paragraph.Split(' '))
                {
                    string candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && measure.MeasureString(candidate, font).Width > width)
                    {
                        lines.Add((line, measure.MeasureString(line, font).Width));
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
                lines.Add((line, measure.MeasureString(line, font).Width));
            }
            return lines;
        }

        public override Size Measure(Size available, TextStyle style)
        {
            List<(string line, double width)> lines = Lines(null, available.Width, style, out XFont font);
            double width = 0;
            foreach ((string _, double w) in lines) width = Math.Max(width, w);
            return new Size((float)Math.Min(width, available.Width), (float)(lines.Count * font.GetHeight()));
        }

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            List<(string line, double width)> lines = Lines(context, (float)area.Width, style, out XFont font);
            TextStyle merged = Style.Over(style);
            XBrush brush = new XSolidBrush(merged.color.HasValue ? ToXColor(merged.color.Value) : XColors.Black);
            double y = area.Y;
            foreach ((string line, double width) in lines)
            {
                double x = area.X + (area.Width - width) * Alignment;
                context.Graphics.DrawString(line, font, brush, new XRect(x, y, width, font.GetHeight()), XStringFormats.TopLeft);
                y += font.GetHeight();
            }
        }
    }

    internal sealed class Image : Element
    {
        public byte[] Bytes;
        public bool FitArea;

        private XImage Load() => XImage.FromStream(() => new MemoryStream(Bytes));

        public override Size Measure(Size available, TextStyle style)
        {
            XImage image = Load();
            double aspect = image.PixelHeight / (double)Math.Max(1, image.PixelWidth);
            float width = available.Width < float.MaxValue / 2 ? available.Width : image.PixelWidth;
            float height = (float)(width * aspect);
            if (FitArea && height > available.Height)
            {
                height = available.Height;
                width = (float)(height / aspect);
            }
            return new Size(width, height);
        }

        public override void Draw(DrawContext context, XRect area, TextStyle style)
        {
            Size size = Measure(new Size((float)area.Width, (float)area.Height), style);
            context.Graphics.DrawImage(Load(), new XRect(area.X, area.Y, size.Width, size.Height));
        }
    }
}
