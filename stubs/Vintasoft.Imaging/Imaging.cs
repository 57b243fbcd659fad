// Stand-in for VintaSoft Imaging .NET (with its PDF plug-in), which is not served. It holds only
// the members that the exporter calls: a PDF's pages rendered at a resolution into one multi-page
// TIFF file with the chosen compression. Ghostscript (gs, Debian package ghostscript) renders.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;
using Vintasoft.Imaging.Drawing;

namespace Vintasoft.Imaging
{
    /// <summary>Registration of the library; the stand-in keeps the server name only.</summary>
    public static class ImagingGlobalSettings
    {
        public static string ServerName { get; set; }

        public static void RegisterImaging(string user, string email, string registrationCode) { }

        public static void RegisterPdfReader(string registrationCode) { }

        public static void RegisterPdfWriter(string registrationCode) { }
    }

    public enum ImageInterpolationMode { NearestNeighbor, Bilinear, HighQualityBilinear, HighQualityBicubic }

    public class RenderingSettings
    {
        public RenderingSettings(float horizontalResolution, float verticalResolution, ImageInterpolationMode interpolationMode, DrawingSmoothingMode smoothingMode)
        {
            // The interpolation mode is dropped, so it has no effect on rendering in this stub.
            HorizontalResolution = horizontalResolution;
            VerticalResolution = verticalResolution;
            SmoothingMode = smoothingMode;
        }

        public float HorizontalResolution { get; }
        public float VerticalResolution { get; }
        public DrawingSmoothingMode SmoothingMode { get; }
    }

    /// <summary>The files whose pages are saved together.</summary>
    public class ImageCollection : IDisposable
    {
        private readonly List<string> _files = new List<string>();
        private RenderingSettings _settings = new RenderingSettings(96, 96, ImageInterpolationMode.Bilinear, DrawingSmoothingMode.None);

        public void Add(string fileName)
        {
            _files.Add(fileName);
        }

        public void SetRenderingSettings(RenderingSettings settings)
        {
            _settings = settings;
        }

        /// <summary>Renders every page of the files into one multi-page TIFF file.</summary>
        public void SaveSync(string fileName, TiffEncoder encoder)
        {
            string device, compression;
            switch (encoder.Settings.Compression)
            {
                case TiffCompression.CcittGroup4: device = "tiffg4"; compression = null; break;
                case TiffCompression.CcittGroup3: device = "tiffg3"; compression = null; break;
                case TiffCompression.None: device = "tiff24nc"; compression = "none"; break;
                case TiffCompression.PackBits: device = "tiff24nc"; compression = "pack"; break;
                default: device = "tiff24nc"; compression = "lzw"; break;
            }
            var arguments = string.Format(CultureInfo.InvariantCulture, "-q -dBATCH -dNOPAUSE -dSAFER -sDEVICE={0} {1}-r{2}x{3} {4}-sOutputFile=\"{5}\"",
                device, compression == null ? "" : "-sCompression=" + compression + " ", _settings.HorizontalResolution, _settings.VerticalResolution,
                _settings.SmoothingMode == DrawingSmoothingMode.AntiAlias ? "-dTextAlphaBits=4 -dGraphicsAlphaBits=4 " : "", fileName);
            foreach (var file in _files)
                arguments += " \"" + file + "\"";
            var start = new ProcessStartInfo("gs", arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEnd() + process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("The PDF could not be rendered: " + error);
            }
        }

        public void ClearAndDisposeItems()
        {
            _files.Clear();
        }

        public void Dispose()
        {
            _files.Clear();
        }
    }
}

namespace Vintasoft.Imaging.Drawing
{
    public enum DrawingSmoothingMode { None, AntiAlias }
}

namespace Vintasoft.Imaging.Codecs.ImageFiles.Tiff
{
    public enum TiffCompression { None, CcittGroup3, CcittGroup4, Lzw, PackBits }
}

namespace Vintasoft.Imaging.Codecs.Encoders
{
    using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;

    public class TiffEncoderSettings
    {
        public TiffCompression Compression { get; set; } = TiffCompression.Lzw;
    }

    public class TiffEncoder : IDisposable
    {
        /// <param name="createNewFile">True, to write a new file.</param>
        public TiffEncoder(bool createNewFile)
        {
        }

        public TiffEncoderSettings Settings { get; } = new TiffEncoderSettings();

        public void Dispose()
        {
        }
    }
}
