// Stand-in for QuestPDF's fluent API (QuestPDF.Fluent): each call puts an element into the
// container it is called on and hands on the container inside it.
using System;
using System.Collections.Generic;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public class PageDescriptor
    {
        internal readonly Container content = new Container();
        internal readonly Container footer = new Container();
        internal TextStyle defaultStyle = new TextStyle();
        internal float marginHorizontal;
        internal float marginVertical;

        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => defaultStyle = handler(new TextStyle());

        public void MarginHorizontal(float value) => marginHorizontal = value;

        public void MarginVertical(float value) => marginVertical = value;

        public IContainer Content() => content;

        public IContainer Footer() => footer;
    }

    public class ColumnDescriptor
    {
        internal readonly Column column = new Column();

        public void Spacing(float value) => column.Spacing = value;

        public IContainer Item()
        {
            Container item = new Container();
            column.Items.Add(item);
            return item;
        }
    }

    public class RowDescriptor
    {
        internal readonly Row row = new Row();

        public void Spacing(float value) => row.Spacing = value;

        public IContainer RelativeItem(float size = 1) => Add(Row.Kind.Relative, size);

        public IContainer ConstantItem(float size) => Add(Row.Kind.Constant, size);

        public IContainer AutoItem() => Add(Row.Kind.Auto, 0);

        private IContainer Add(Row.Kind kind, float value)
        {
            Container item = new Container();
            row.Items.Add((kind, value, item));
            return item;
        }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> columns;

        internal TableColumnsDefinitionDescriptor(List<float> columns) { this.columns = columns; }

        public void RelativeColumn(float size = 1) => columns.Add(size);
    }

    public class TableDescriptor
    {
        internal readonly Table table = new Table();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(table.Columns));

        public IContainer Cell()
        {
            Container cell = new Container();
            table.Cells.Add(cell);
            return cell;
        }
    }

    public class LayersDescriptor
    {
        internal readonly Layers layers = new Layers();

        public IContainer PrimaryLayer() => layers.Primary;

        public IContainer Layer()
        {
            Container layer = new Container();
            layers.Others.Add(layer);
            return layer;
        }
    }

    /// <summary>The style of a text element, set by chained calls.</summary>
    public class TextBlockDescriptor
    {
        internal readonly TextBlock block;

        internal TextBlockDescriptor(TextBlock block) { this.block = block; }

        public TextBlockDescriptor Bold()
        {
            block.Style.bold = true;
            return this;
        }

        /// <summary>
        /// Same as Bold in this stub, while QuestPDF's SemiBold sets a lighter font weight (600)
        /// than Bold (700).
        /// </summary>
        public TextBlockDescriptor SemiBold() => Bold();

        public TextBlockDescriptor Italic()
        {
            block.Style.italic = true;
            return this;
        }

        public TextBlockDescriptor FontSize(float value)
        {
            block.Style.size = value;
            return this;
        }

        public TextBlockDescriptor FontColor(Color value)
        {
            block.Style.color = value;
            return this;
        }

        public TextBlockDescriptor AlignRight()
        {
            block.Alignment = 1f;
            return this;
        }

        public TextBlockDescriptor AlignCenter()
        {
            block.Alignment = 0.5f;
            return this;
        }
    }

    public class TextDescriptor
    {
        internal readonly TextBlock block = new TextBlock { Text = context => "" };

        public TextBlockDescriptor CurrentPageNumber()
        {
            block.Text = context => context?.PageNumber.ToString() ?? "0";
            return new TextBlockDescriptor(block);
        }
    }

    public class ImageDescriptor
    {
        internal readonly Elements.Image image;

        internal ImageDescriptor(Elements.Image image) { this.image = image; }

        public void FitArea() => image.FitArea = true;
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// Replaces whatever child the container already holds, while QuestPDF throws a
        /// DocumentComposeException when a single-child container is given a second child.
        /// </summary>
        private static T Put<T>(IContainer container, T element) where T : Element
        {
            ((Container)container).Child = element;
            return element;
        }

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            ColumnDescriptor descriptor = new ColumnDescriptor();
            handler(descriptor);
            Put(container, descriptor.column);
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            RowDescriptor descriptor = new RowDescriptor();
            handler(descriptor);
            Put(container, descriptor.row);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            TableDescriptor descriptor = new TableDescriptor();
            handler(descriptor);
            Put(container, descriptor.table);
        }

        public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
        {
            LayersDescriptor descriptor = new LayersDescriptor();
            handler(descriptor);
            Put(container, descriptor.layers);
        }

        public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static TextBlockDescriptor Text(this IContainer container, string text) =>
            new TextBlockDescriptor(Put(container, new TextBlock { Text = context => text }));

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            TextDescriptor descriptor = new TextDescriptor();
            handler(descriptor);
            Put(container, descriptor.block);
        }

        public static ImageDescriptor Image(this IContainer container, byte[] imageData) =>
            new ImageDescriptor(Put(container, new Elements.Image { Bytes = imageData }));

        /// <summary>
        /// Has no effect on layout in this stub. QuestPDF's ShowEntire keeps the content whole on
        /// one page and moves it to the next page when it doesn't fit.
        /// </summary>
        public static IContainer ShowEntire(this IContainer container) => Put(container, new Container());

        public static IContainer ExtendVertical(this IContainer container) => Put(container, new ExtendVertical());

        public static IContainer Width(this IContainer container, float value) => Put(container, new Constrained { MinWidth = value, MaxWidth = value });

        public static IContainer Height(this IContainer container, float value) => Put(container, new Constrained { MinHeight = value, MaxHeight = value });

        public static IContainer MinHeight(this IContainer container, float value) => Put(container, new Constrained { MinHeight = value });

        public static IContainer MaxHeight(this IContainer container, float value) => Put(container, new Constrained { MaxHeight = value });

        public static IContainer Padding(this IContainer container, float value) => Put(container, new Padding { Left = value, Top = value, Right = value, Bottom = value });

        public static IContainer PaddingVertical(this IContainer container, float value) => Put(container, new Padding { Top = value, Bottom = value });

        public static IContainer PaddingHorizontal(this IContainer container, float value) => Put(container, new Padding { Left = value, Right = value });

        public static IContainer PaddingTop(this IContainer container, float value) => Put(container, new Padding { Top = value });

        public static IContainer PaddingBottom(this IContainer container, float value) => Put(container, new Padding { Bottom = value });

        public static IContainer PaddingLeft(this IContainer container, float value) => Put(container, new Padding { Left = value });

        public static IContainer AlignLeft(this IContainer container) => Put(container, new Alignment { Horizontal = 0f });

        public static IContainer AlignCenter(this IContainer container) => Put(container, new Alignment { Horizontal = 0.5f });

        public static IContainer AlignRight(this IContainer container) => Put(container, new Alignment { Horizontal = 1f });

        public static IContainer AlignTop(this IContainer container) => Put(container, new Alignment { Vertical = 0f });

        public static IContainer AlignMiddle(this IContainer container) => Put(container, new Alignment { Vertical = 0.5f });

        public static IContainer AlignBottom(this IContainer container) => Put(container, new Alignment { Vertical = 1f });

        public static IContainer TranslateX(this IContainer container, float value) => Put(container, new Translate { X = value });

        public static IContainer TranslateY(this IContainer container, float value) => Put(container, new Translate { Y = value });

        public static IContainer Background(this IContainer container, Color color) => Put(container, new Background { Color = color });

        public static IContainer Border(this IContainer container, float value) => Put(container, new Border { Thickness = value });

        /// <summary>Sets the colour of the border this is called on.</summary>
        public static IContainer BorderColor(this IContainer container, Color color)
        {
            ((Border)container).Color = color;
            return container;
        }
    }
}
