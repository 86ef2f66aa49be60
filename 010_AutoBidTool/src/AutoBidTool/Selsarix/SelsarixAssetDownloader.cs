using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// Downloads a material (image or PDF) or a DOCX template named by the task, and tells its kind by its bytes.
    /// A file name is the order and the given name: "&lt;order&gt;-&lt;name&gt;.&lt;ext&gt;".
    /// </summary>
    internal sealed class SelsarixAssetDownloader
    {
        internal SelsarixAsset Download(string url, string name, int order, string directory, bool requireImage, bool requireDocx)
        {
            Uri uri;
            if (!Uri.TryCreate((url ?? "").Trim(), UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new SelsarixException("asset", "LP_ASSET_URL_INVALID", "临平材料地址无效：" + name + "。");
            SelsarixHttpResponse response = null;
            Exception failure = null;
            for (int attempt = 1; attempt <= 3 && response == null; attempt++)
            {
                try
                {
                    using (var http = new SelsarixBrowserTransport())
                    {
                        var spec = SelsarixBrowserTransport.Navigation("GET", uri, null, null, null);
                        spec.Headers["Accept"] = "*/*";
                        var received = http.Send(spec);
                        if (received.StatusCode >= 200 && received.StatusCode < 300) response = received;
                        else if (received.StatusCode < 500) throw new SelsarixException("asset", "LP_ASSET_HTTP_FAILED", "临平材料下载返回 HTTP " + received.StatusCode + "：" + name + "。");
                    }
                }
                catch (SelsarixException) { throw; }
                catch (Exception ex) { failure = ex; }
            }
            if (response == null) throw new SelsarixException("asset", "LP_ASSET_DOWNLOAD_FAILED", "临平材料下载失败：" + name + "。", failure);
            byte[] bytes = response.Bytes ?? new byte[0];
            SelsarixAssetKind? kind = KindOf(bytes);
            if (kind == null || requireImage && kind != SelsarixAssetKind.Image || requireDocx && kind != SelsarixAssetKind.Docx || !requireDocx && kind == SelsarixAssetKind.Docx)
                throw new SelsarixException("asset", "LP_ASSET_TYPE_INVALID", "临平材料文件类型不符合要求：" + name + "。");
            Directory.CreateDirectory(directory);
            string extension = kind == SelsarixAssetKind.Pdf ? ".pdf" : kind == SelsarixAssetKind.Docx ? ".docx" : ImageExtension(bytes);
            string path = Path.Combine(directory, order.ToString() + "-" + SelsarixValues.SafeFileName(name) + extension);
            File.WriteAllBytes(path, bytes);
            return new SelsarixAsset { Path = path, Name = name, Order = order, Kind = kind.Value, Url = uri.AbsoluteUri };
        }

        internal static SelsarixAssetKind? KindOf(byte[] bytes)
        {
            if (Starts(bytes, 0x25, 0x50, 0x44, 0x46, 0x2D)) return SelsarixAssetKind.Pdf;
            if (ImageExtension(bytes).Length > 0) return SelsarixAssetKind.Image;
            if (Starts(bytes, 0x50, 0x4B, 0x03, 0x04))
            {
                try
                {
                    using (var archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                        if (archive.Entries.Any(entry => entry.FullName == "word/document.xml")) return SelsarixAssetKind.Docx;
                }
                catch (InvalidDataException) { }
            }
            return null;
        }

        private static string ImageExtension(byte[] bytes)
        {
            if (Starts(bytes, 0x89, 0x50, 0x4E, 0x47)) return ".png";
            if (Starts(bytes, 0xFF, 0xD8, 0xFF)) return ".jpg";
            if (Starts(bytes, 0x47, 0x49, 0x46, 0x38)) return ".gif";
            if (Starts(bytes, 0x42, 0x4D)) return ".bmp";
            return "";
        }

        private static bool Starts(byte[] bytes, params byte[] prefix)
        {
            return bytes != null && bytes.Length >= prefix.Length && !prefix.Where((value, index) => bytes[index] != value).Any();
        }
    }
}
