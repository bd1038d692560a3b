// Stands in for the platform framework (I4Framework.Utilities): visual tree and cursor helpers.
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace I4Framework.Utilities
{
    public static class TreeHelper
    {
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            var e = reference?.InputHitTest(point) as DependencyObject;
            while (e != null && !(e is T))
                e = e is Visual || e is Visual3D ? VisualTreeHelper.GetParent(e) : LogicalTreeHelper.GetParent(e);
            return e as T;
        }
    }

    public static class CursorHelper
    {
        public static Cursor CreateCursor(UIElement element, int xHotSpot, int yHotSpot, double dpiX = 96, double dpiY = 96)
        {
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));
            int w = Math.Max(1, (int)Math.Ceiling(element.DesiredSize.Width * dpiX / 96)), h = Math.Max(1, (int)Math.Ceiling(element.DesiredSize.Height * dpiY / 96));
            var rtb = new RenderTargetBitmap(w, h, dpiX, dpiY, PixelFormats.Pbgra32);
            rtb.Render(element);
            var png = new MemoryStream();
            var enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(rtb));
            enc.Save(png);
            var cur = new MemoryStream();
            var bw = new BinaryWriter(cur);
            bw.Write((short)0); bw.Write((short)2); bw.Write((short)1);
            bw.Write((byte)(w >= 256 ? 0 : w)); bw.Write((byte)(h >= 256 ? 0 : h)); bw.Write((short)0);
            bw.Write((short)xHotSpot); bw.Write((short)yHotSpot);
            bw.Write((int)png.Length); bw.Write(22);
            bw.Write(png.ToArray());
            cur.Position = 0;
            return new Cursor(cur);
        }
    }
}
