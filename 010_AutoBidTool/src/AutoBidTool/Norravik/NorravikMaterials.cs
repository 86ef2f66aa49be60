using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using AutoBidShared.Net;

namespace AutoBidTool.Norravik
{
    /// <summary>The MQTT materials by the template placeholders that ask for them.</summary>
    internal sealed class NorravikMaterialSet
    {
        public readonly IDictionary<string, IList<NorravikMaterial>> ByPlaceholder = new Dictionary<string, IList<NorravikMaterial>>(StringComparer.Ordinal);
        public readonly ISet<string> KnownPlaceholders = new HashSet<string>(StringComparer.Ordinal);

        public void Know(params string[] placeholders)
        {
            foreach (string name in placeholders) if (!string.IsNullOrWhiteSpace(name)) KnownPlaceholders.Add(name);
        }

        public void Add(NorravikMaterial material, params string[] placeholders)
        {
            Know(placeholders);
            if (material == null || string.IsNullOrWhiteSpace(material.Url)) return;
            foreach (string name in placeholders)
            {
                IList<NorravikMaterial> list;
                if (!ByPlaceholder.TryGetValue(name, out list)) { list = new List<NorravikMaterial>(); ByPlaceholder[name] = list; }
                list.Add(material);
            }
        }
    }

    /// <summary>Collects the company, project-manager, personnel and project material documents of the task (same payload as 010/Valtato).</summary>
    internal static class NorravikMaterialBuilder
    {
        public static NorravikMaterialSet Build(IDictionary<string, object> company, IDictionary<string, object> manager, IDictionary<string, object> personnel, IDictionary<string, object> projectInfo)
        {
            var result = new NorravikMaterialSet();
            int order = 0;
            AddDocument(result, company, "business_license", ref order, "响应人的营业执照", "企业营业执照", "营业执照", "business_license");
            AddDocument(result, company, "safety_production_license", ref order, "响应人的安全生产许可证", "企业安全生产许可证", "安全生产许可证", "safety_production_license");
            AddDocument(result, company, "performance_proof", ref order, "业绩相关证明文件", "业绩证明文件", "performance_proof");
            result.Know("响应人的资质证书", "企业资质证书", "资质证书", "construction_qualifications");
            object raw;
            if (company == null || !NorravikValues.TryGet(company, "construction_qualifications", out raw)) raw = null;
            foreach (var qualification in NorravikValues.Dictionaries(raw))
            {
                string url = NorravikValues.First(NorravikValues.String(qualification, "qualification_oss_path"), DocumentUrl(qualification));
                if (url.Length == 0) continue;
                result.Add(new NorravikMaterial { Key = "construction_qualifications", DisplayName = NorravikValues.First(NorravikValues.String(qualification, "cert_name"), "资质证书"), Url = url, Order = order++ },
                    "响应人的资质证书", "企业资质证书", "资质证书", "construction_qualifications");
            }
            AddDocument(result, manager, "builder_certificate", ref order, "拟派项目负责人的建造师注册证书", "项目负责人建造师注册证书", "项目负责人建造师证", "project_manager_builder_certificate");
            AddDocument(result, manager, "safety_production_certificate", ref order, "拟派项目负责人的安全生产考核合格证书", "项目负责人安全生产考核B证", "项目负责人B证", "project_manager_safety_certificate");
            AddDocument(result, manager, "social_security_proof", ref order, "拟派项目负责人的社保证明", "项目负责人社保证明", "project_manager_social_security");
            AddDocument(result, manager, "identity_card", ref order, "拟派项目负责人的身份证", "项目负责人身份证", "project_manager_identity_card");
            var worker = NorravikValues.Dictionary(personnel, "construction_worker");
            AddDocument(result, worker, "construction_worker_certificate", ref order, "拟派专业施工员上岗证书", "施工员上岗证书", "施工员岗位证", "construction_worker_certificate");
            AddDocument(result, worker, "social_security_proof", ref order, "拟派专业施工员社保证明", "施工员社保证明", "construction_worker_social_security");
            AddDocument(result, worker, "identity_card", ref order, "拟派专业施工员身份证", "施工员身份证", "construction_worker_identity_card");
            var safety = NorravikValues.Dictionary(personnel, "safety_officer");
            AddDocument(result, safety, "safety_production_certificate", ref order, "拟派专职安全生产管理人员的安全考核合格证书", "安全员安全生产考核C证", "安全员C证", "safety_officer_certificate");
            AddDocument(result, safety, "social_security_proof", ref order, "拟派安全员社保证明", "安全员社保证明", "safety_officer_social_security");
            AddDocument(result, safety, "identity_card", ref order, "拟派安全员身份证", "安全员身份证", "safety_officer_identity_card");
            result.Know("other_required_documents", "其它文件", "其他文件");
            if (projectInfo == null || !NorravikValues.TryGet(projectInfo, "other_required_documents", out raw)) raw = null;
            foreach (var document in NorravikValues.Dictionaries(raw))
            {
                string name = NorravikValues.First(NorravikValues.String(document, "name"), NorravikValues.String(document, "title"), NorravikValues.String(document, "cert_name"));
                if (!string.IsNullOrWhiteSpace(name)) result.Know(name);
                string url = DocumentUrl(document);
                if (url.Length == 0) continue;
                result.Add(new NorravikMaterial { Key = "other_required_documents", DisplayName = name, Url = url, Order = order++ }, "other_required_documents", "其它文件", "其他文件", name);
            }
            return result;
        }

        internal static string DocumentUrl(IDictionary<string, object> document)
        {
            return NorravikValues.First(NorravikValues.String(document, "oss_path"), NorravikValues.String(document, "url"), NorravikValues.String(document, "file_url"), NorravikValues.String(document, "path"));
        }

        private static void AddDocument(NorravikMaterialSet result, IDictionary<string, object> parent, string key, ref int order, params string[] placeholders)
        {
            result.Know(placeholders);
            object value;
            if (parent == null || !NorravikValues.TryGet(parent, key, out value) || value == null) return;
            foreach (var row in NorravikValues.Dictionaries(value))
            {
                string url = DocumentUrl(row);
                if (url.Length == 0) continue;
                result.Add(new NorravikMaterial { Key = key, DisplayName = NorravikValues.First(NorravikValues.String(row, "cert_name"), placeholders[0]), Url = url, Order = order++ }, placeholders);
            }
        }
    }

    internal enum NorravikAssetKind
    {
        Image,
        Pdf
    }

    internal sealed class NorravikDownloadedAsset
    {
        public string Path;
        public NorravikAssetKind Kind;
        public NorravikMaterial Material;
    }

    /// <summary>Downloads one material and checks what it is: a PDF with pages or an image that loads.</summary>
    internal sealed class NorravikAssetDownloader
    {
        public NorravikDownloadedAsset Fetch(NorravikMaterial material, string directory)
        {
            if (material == null || string.IsNullOrWhiteSpace(material.Url))
                throw new NorravikBidException("material", "YH_MATERIAL_URL_MISSING", "材料缺少下载地址。");
            Uri uri;
            if (!Uri.TryCreate(material.Url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeFile))
                throw new NorravikBidException("material", "YH_MATERIAL_URL_INVALID", "材料地址不是HTTP/HTTPS：" + material.DisplayName);
            Directory.CreateDirectory(directory);
            byte[] bytes;
            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    ChromeHttpProfile.Apply(client);
                    bytes = client.DownloadData(uri);
                }
            }
            catch (Exception ex) { throw new NorravikBidException("material", "YH_MATERIAL_DOWNLOAD_FAILED", "材料下载失败：" + material.DisplayName + "：" + ex.Message, ex); }
            if (bytes == null || bytes.Length == 0) throw new NorravikBidException("material", "YH_MATERIAL_EMPTY", "材料内容为空：" + material.DisplayName);
            string stem = NorravikValues.SanitizeFileName((material.Key ?? "material") + "-" + material.Order.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (bytes.Length > 4 && bytes[0] == '%' && bytes[1] == 'P' && bytes[2] == 'D' && bytes[3] == 'F')
            {
                string pdf = System.IO.Path.Combine(directory, stem + ".pdf");
                File.WriteAllBytes(pdf, bytes);
                NorravikPdfConverter.Validate(pdf);
                return new NorravikDownloadedAsset { Path = pdf, Kind = NorravikAssetKind.Pdf, Material = material };
            }
            string extension;
            try
            {
                using (var input = new MemoryStream(bytes))
                using (var image = Image.FromStream(input, true, true))
                {
                    if (image.Width <= 0 || image.Height <= 0) throw new InvalidDataException("empty image");
                    extension = image.RawFormat.Equals(ImageFormat.Jpeg) ? ".jpg" : image.RawFormat.Equals(ImageFormat.Png) ? ".png" :
                        image.RawFormat.Equals(ImageFormat.Gif) ? ".gif" : image.RawFormat.Equals(ImageFormat.Bmp) ? ".bmp" : ".img";
                }
            }
            catch (Exception ex) { throw new NorravikBidException("material", "YH_MATERIAL_TYPE_UNSUPPORTED", "材料既不是PDF也不是可读取的图片：" + material.DisplayName, ex); }
            string path = System.IO.Path.Combine(directory, stem + extension);
            File.WriteAllBytes(path, bytes);
            return new NorravikDownloadedAsset { Path = path, Kind = NorravikAssetKind.Image, Material = material };
        }

        /// <summary>A 24-bit RGB copy on white, which every converter embeds.</summary>
        public static Bitmap CreateNormalizedBitmap(Image source)
        {
            var bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format24bppRgb);
            bitmap.SetResolution(96, 96);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            return bitmap;
        }
    }
}
