using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using AutoBidShared.Net;

namespace AutoBidTool.Valtato
{
    internal enum ValtatoAssetKind { Image, Pdf }

    internal sealed class ValtatoDownloadedAsset
    {
        public ValtatoAssetKind Kind;
        public string Path;
        public ValtatoMaterial Material;
    }

    /// <summary>Fetches one material (an http(s) address or a local file) into the asset folder; a PDF stays a PDF, anything else must be an image.</summary>
    internal class ValtatoAssetDownloader
    {
        internal virtual ValtatoDownloadedAsset Fetch(ValtatoMaterial material, string directory)
        {
            if (material == null || string.IsNullOrWhiteSpace(material.Url))
                throw new ValtatoException("material", "BJ_MATERIAL_MISSING", "Material has no address.");
            Directory.CreateDirectory(directory);
            byte[] bytes = Download(material.Url);
            if (bytes.Length == 0)
                throw new ValtatoException("material", "BJ_MATERIAL_DOWNLOAD_FAILED", "Material is empty: " + material.DisplayName);
            bool pdf = bytes.Length > 4 && bytes[0] == '%' && bytes[1] == 'P' && bytes[2] == 'D' && bytes[3] == 'F';
            string path = System.IO.Path.Combine(directory, (material.Order + 1).ToString("D3") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + (pdf ? ".pdf" : ".png"));
            if (pdf)
            {
                File.WriteAllBytes(path, bytes);
                return new ValtatoDownloadedAsset { Kind = ValtatoAssetKind.Pdf, Path = path, Material = material };
            }
            try
            {
                using (var input = new MemoryStream(bytes))
                using (Image image = Image.FromStream(input, true, true))
                using (Bitmap normalized = CreateNormalizedBitmap(image))
                    normalized.Save(path, ImageFormat.Png);
            }
            catch (ArgumentException error)
            {
                throw new ValtatoException("material", "BJ_MATERIAL_INVALID", "Material is neither a PDF nor an image: " + material.DisplayName, error);
            }
            return new ValtatoDownloadedAsset { Kind = ValtatoAssetKind.Image, Path = path, Material = material };
        }

        private static byte[] Download(string address)
        {
            Uri uri;
            if (Uri.TryCreate(address, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                using (var client = new WebClient())
                {
                    ChromeHttpProfile.Apply(client);
                    try { return client.DownloadData(ValtatoHttpSession.Transport(uri)); }
                    catch (WebException error)
                    {
                        throw new ValtatoException("material", "BJ_MATERIAL_DOWNLOAD_FAILED", "Material download failed: " + ValtatoLogger.SafeEndpoint(uri), error);
                    }
                }
            }
            string local = uri != null && uri.IsFile ? uri.LocalPath : address;
            if (!File.Exists(local))
                throw new ValtatoException("material", "BJ_MATERIAL_DOWNLOAD_FAILED", "Material file not found: " + address);
            return File.ReadAllBytes(local);
        }

        /// <summary>A 24-bit RGB copy on white at the image's resolution (drops palettes, alpha and CMYK that converters mishandle).</summary>
        internal static Bitmap CreateNormalizedBitmap(Image source)
        {
            var bitmap = new Bitmap(Math.Max(1, source.Width), Math.Max(1, source.Height), PixelFormat.Format24bppRgb);
            float dpiX = source.HorizontalResolution > 1 ? source.HorizontalResolution : 96f;
            float dpiY = source.VerticalResolution > 1 ? source.VerticalResolution : 96f;
            bitmap.SetResolution(dpiX, dpiY);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(source, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
            }
            return bitmap;
        }
    }
}
