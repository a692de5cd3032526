// Stand-in: plain stand-in of Mono.Android's small namespaces (OS, Graphics, Media, Locations, Runtime, Text, Resource) and Java.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int List = 16908298;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed in this stub; on Android, Build.VERSION.Release is the running device's
            /// version string.
            /// </summary>
            public const string Release = "14";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}

// namespaces that the app imports and doesn't use
namespace Android.Telephony
{
    static class Namespace
    {
    }
}

namespace Android.Util
{
    static class Namespace
    {
    }
}

namespace Android.Provider
{
    static class Namespace
    {
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color DarkGreen => new Color(0, 100, 0);
        public static Color Gainsboro => new Color(220, 220, 220);

        public override string ToString()
        {
            string[] names = { "Black", "White", "Red", "DarkGreen", "Gainsboro" };
            Color self = this;
            return names.FirstOrDefault(Whr => typeof(Color).GetProperty(Whr).GetValue(null).Equals(self)) ?? string.Format("#{0:X2}{1:X2}{2:X2}", R, G, B);
        }
    }

    public class Bitmap : IDisposable
    {
        public enum CompressFormat
        {
            Png
        }

        public Bitmap(int width, int height, Color fill)
        {
            Width = width;
            Height = height;
            Pixels = Enumerable.Repeat(fill, width * height).ToArray();
        }

        public int Width { get; }
        public int Height { get; }
        public Color[] Pixels { get; }

        // writes a real PNG (RGB, 8 bits, no filter)
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < Height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < Width; x++)
                {
                    Color c = Pixels[y * Width + x];
                    raw.Write(new[] { c.R, c.G, c.B }, 0, 3);
                }
            }
            var data = new MemoryStream();
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal, true))
            {
                raw.WriteTo(zlib);
            }
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(stream, "IHDR", BigEndian(Width).Concat(BigEndian(Height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(stream, "IDAT", data.ToArray());
            Chunk(stream, "IEND", new byte[0]);
            return true;
        }

        static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        static void Chunk(Stream stream, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            stream.Write(BigEndian(data.Length), 0, 4);
            stream.Write(body, 0, body.Length);
            stream.Write(BigEndian((int)~crc), 0, 4);
        }

        public void Dispose()
        {
        }
    }
}

namespace Android.Media
{
    // playing = the device prints the raw resource's name; as on a phone, only so many players live until released (past that, Create gives null)
    public class MediaPlayer
    {
        internal const int MaxPlayers = 16;
        internal static int Players;

        string name;
        bool released;

        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resid)
        {
            if (Players >= MaxPlayers)
            {
                return null;
            }
            Players++;
            return new MediaPlayer { name = ActivityThread.ResourceName("Raw", resid) };
        }

        // the sound is short: it ends after the current call
        public void Start()
        {
            ActivityThread.Sounds.Add(name);
            ActivityThread.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Release()
        {
            if (!released)
            {
                released = true;
                Players--;
            }
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy
    {
        Fine = 1,
        Coarse = 2
    }

    public enum Power
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2
    }

    public class Criteria
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    // one provider; its fixes come from the device program
    public class LocationManager
    {
        public const string GpsProvider = "gps";
        public static readonly LocationManager Instance = new LocationManager();
        readonly HashSet<ILocationListener> listeners = new HashSet<ILocationListener>();

        /// <summary>
        /// Criteria and enabledOnly are ignored here, so the answer is always the GPS provider.
        /// Android picks by the criteria and can give null when no enabled provider fits.
        /// </summary>
        public string GetBestProvider(Criteria criteria, bool enabledOnly)
        {
            return GpsProvider;
        }

        /// <summary>
        /// The provider, minTime and minDistance arguments are ignored in this stub, and every
        /// SetLocation reaches each registered listener. Android uses them to choose the source and
        /// to space out updates.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (listeners)
            {
                listeners.Remove(listener);
            }
        }

        // a new start of the phone: no listener is left from before
        internal void Clear()
        {
            lock (listeners)
            {
                listeners.Clear();
            }
        }

        public void SetLocation(double latitude, double longitude)
        {
            ILocationListener[] current;
            lock (listeners)
            {
                current = listeners.ToArray();
            }
            foreach (ILocationListener listener in current)
            {
                listener.OnLocationChanged(new Location { Latitude = latitude, Longitude = longitude });
            }
        }
    }

    public class Address
    {
        public string Thoroughfare { get; set; }
        public string PostalCode { get; set; }
        public string Locality { get; set; }
        public string CountryName { get; set; }
    }

    // no geocoding server here: no address
    public class Geocoder
    {
        public Geocoder(Context context)
        {
        }

        // no geocoding service can be reached from this phone: Android throws, as it does without network
        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults)
        {
            return Task.FromException<IList<Address>>(new Java.IO.IOException("Service not Available"));
        }
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
