// Stand-in: plain stand-in of the Xamarin component Xamarin.Controls.SignaturePad (SignaturePadView); the device draws its strokes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Color = Android.Graphics.Color;

namespace Xamarin.Controls
{
    public class SignaturePadView : ViewGroup
    {
        public SignaturePadView(Context context) : base(context)
        {
            SignaturePrompt = new TextView(context);
            Caption = new TextView(context);
            ClearLabel = new TextView(context);
        }

        public List<Point[]> Strokes { get; } = new List<Point[]>();
        public Color SignatureLineColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }
        public TextView SignaturePrompt { get; }
        public TextView Caption { get; }
        public TextView ClearLabel { get; }
        public bool IsBlank => Strokes.Count == 0;

        public void AddStroke(params Point[] points)
        {
            Strokes.Add(points);
        }

        // renders the strokes on a 200 x 100 picture (cropping and aspect ratio aside)
        public Bitmap GetImage(Color strokeColor, Color fillColor, bool shouldCrop, bool keepAspectRatio)
        {
            Bitmap bitmap = new Bitmap(200, 100, fillColor);
            foreach (Point[] stroke in Strokes)
            {
                // StrokeWidth is not applied: each segment is drawn one pixel wide, whereas the
                // component draws its strokes at StrokeWidth.
                for (int i = 1; i < stroke.Length; i++)
                {
                    int steps = Math.Max(Math.Abs(stroke[i].X - stroke[i - 1].X), Math.Abs(stroke[i].Y - stroke[i - 1].Y)) + 1;
                    for (int s = 0; s <= steps; s++)
                    {
                        int x = stroke[i - 1].X + (stroke[i].X - stroke[i - 1].X) * s / steps;
                        int y = stroke[i - 1].Y + (stroke[i].Y - stroke[i - 1].Y) * s / steps;
                        if (x >= 0 && x < bitmap.Width && y >= 0 && y < bitmap.Height)
                        {
                            bitmap.Pixels[y * bitmap.Width + x] = strokeColor;
                        }
                    }
                }
            }
            return bitmap;
        }
    }
}
