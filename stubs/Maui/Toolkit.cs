// Stand-in for CommunityToolkit.Maui (Toast, DrawingView and its PNG export, IconTintColorBehavior)
// and for Syncfusion's SfTextInputLayout and SfListView, with the hosting registrations that MauiProgram calls.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }

    public interface IToast { Task<bool> Show(CancellationToken token = default); }

    public interface IDrawingLine { ObservableCollection<PointF> Points { get; } }
}

namespace CommunityToolkit.Maui.Core.Extensions
{
    /// <summary>A stroke drawn on the phone's screen (`draw`).</summary>
    public class DrawingLine : CommunityToolkit.Maui.Core.IDrawingLine
    {
        public ObservableCollection<PointF> Points { get; } = new();
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public static class Toast
    {
        /// <summary>
        /// Duration and text size are ignored; showing the toast only adds a line to the phone's
        /// screen and reports true.
        /// </summary>
        public static CommunityToolkit.Maui.Core.IToast Make(string message, CommunityToolkit.Maui.Core.ToastDuration duration = default, double textSize = 14)
            => new Shown(message);

        sealed record Shown(string Message) : CommunityToolkit.Maui.Core.IToast
        {
            public Task<bool> Show(CancellationToken token = default) { StandIn.Device.Show("toast: " + Message); return Task.FromResult(true); }
        }
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    /// <summary>
    /// Empty: nothing is tinted, whereas the toolkit's behaviour recolours the image it is attached
    /// to.
    /// </summary>
    public class IconTintColorBehavior : Behavior { }
}

namespace CommunityToolkit.Maui.Views
{
    public class DrawingView : View
    {
        public ObservableCollection<CommunityToolkit.Maui.Core.IDrawingLine> Lines { get; } = new();
    }
}

namespace CommunityToolkit.Maui.Core.Views
{
    public class ImageLineOptions
    {
        public required IEnumerable<CommunityToolkit.Maui.Core.IDrawingLine> Lines { get; init; }
        public Size ImageSize { get; init; }
        public Brush? Background { get; init; }

        public static ImageLineOptions FullCanvas(IEnumerable<CommunityToolkit.Maui.Core.IDrawingLine> lines, Size imageSize, Brush? background, Size? canvasSize)
            => new() { Lines = lines, ImageSize = imageSize, Background = background };
    }

    public static class DrawingViewService
    {
        /// <summary>Draws the lines on the background to a PNG.</summary>
        public static Task<Stream> GetImageStream(ImageLineOptions options, CancellationToken token = default)
        {
            using var surface = SKSurface.Create(new SKImageInfo((int)options.ImageSize.Width, (int)options.ImageSize.Height));
            var canvas = surface.Canvas;
            var background = options.Background?.Color ?? Colors.Transparent;
            canvas.Clear(new SKColor((byte)(background.Red * 255), (byte)(background.Green * 255), (byte)(background.Blue * 255), (byte)(background.Alpha * 255)));
            // Every stroke is drawn black and 5 wide, whereas the toolkit draws each line in its
            // own colour and width.
            using var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = 5, IsStroke = true, IsAntialias = true };
            foreach (var line in options.Lines)
                for (var i = 1; i < line.Points.Count; i++)
                    canvas.DrawLine(line.Points[i - 1].X, line.Points[i - 1].Y, line.Points[i].X, line.Points[i].Y, paint);
            using var image = surface.Snapshot();
            var stream = new MemoryStream();
            image.Encode(SKEncodedImageFormat.Png, 100).SaveTo(stream);
            stream.Position = 0;
            return Task.FromResult<Stream>(stream);
        }
    }
}

namespace Syncfusion.Maui.Toolkit.TextInputLayout
{
    [ContentProperty(nameof(Content))]
    public class SfTextInputLayout : View
    {
        public View? Content { get => Get<View?>(); set { Release(Content); Set(value); Adopt(value); } }
        public bool HasError { get => Get(false); set => Set(value); }
        public string? ErrorText { get => Get<string?>(); set => Set(value); }
        public string? Hint { get => Get<string?>(); set => Set(value); }
    }
}

namespace Syncfusion.Maui.ListView
{
    public class SfListView : ItemsView
    {
        public DataTemplate? HeaderTemplate
        {
            get => Get<DataTemplate?>();
            set { Set(value); ((View)value!.CreateContent()).Parent = this; }
        }
        public event EventHandler<ItemTappedEventArgs>? ItemTapped;
        public void SendTapped(int index) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(Items[index]));
    }

    public class ItemTappedEventArgs(object dataItem) : EventArgs
    {
        public object DataItem { get; } = dataItem;
    }
}

namespace CommunityToolkit.Maui
{
    public static class ToolkitHosting
    {
        /// <summary>On a phone, registers the toolkit's handlers; here its controls need none.</summary>
        public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiCommunityToolkit(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Maui.Toolkit.Hosting
{
    public static class ToolkitHosting
    {
        /// <summary>On a phone, registers SfTextInputLayout's handlers; here it needs none.</summary>
        public static Microsoft.Maui.Hosting.MauiAppBuilder ConfigureSyncfusionToolkit(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class CoreHosting
    {
        /// <summary>On a phone, registers the handlers SfListView rests on; here it needs none.</summary>
        public static Microsoft.Maui.Hosting.MauiAppBuilder ConfigureSyncfusionCore(this Microsoft.Maui.Hosting.MauiAppBuilder builder) => builder;
    }
}
