/*
 * Gathers download links for a bid's supporting documents into a ValtatoMaterialSet, drawing on
 * the company, the selected manager, the personnel and the project records. The order is fixed:
 * company licences, then qualifications with their dynamic checks, then papers for the manager,
 * the construction worker and the safety officer, then extra project documents. Each material gets
 * a running Order number and is indexed under every placeholder it may fill. Placeholder names are
 * registered even when no file exists, so a known but empty slot can be told apart from an unknown
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoBidTool.Valtato
{
    /// <summary>
    /// One downloadable file: Key is the source field it came from and Order is its position in the
    /// sequence Build produces.
    /// </summary>
    internal sealed class ValtatoMaterial
    {
        public string Key;
        public string DisplayName;
        public string Url;
        public int Order;
    }

    /// <summary>
    /// Ordered keeps materials in insertion order, while ByPlaceholder points to the same
    /// instances, so one material can sit in several lists; both use case-sensitive ordinal
    /// matching.
    /// </summary>
    internal sealed class ValtatoMaterialSet
    {
        public readonly IDictionary<string, IList<ValtatoMaterial>> ByPlaceholder = new Dictionary<string, IList<ValtatoMaterial>>(StringComparer.Ordinal);
        public readonly ISet<string> KnownPlaceholders = new HashSet<string>(StringComparer.Ordinal);
        public readonly IList<ValtatoMaterial> Ordered = new List<ValtatoMaterial>();

        public void Know(params string[] placeholders)
        {
            // Blank names are skipped, and the set makes repeated names harmless.
            foreach (string step in placeholders) if (!string.IsNullOrWhiteSpace(step)) KnownPlaceholders.Add(step);
        }

        public void Add(ValtatoMaterial material, params string[] placeholders)
        {
            // Placeholders are registered before the URL check, so a slot stays known even when
            // the material is null or has no URL.
            Know(placeholders);
            if (material == null || string.IsNullOrWhiteSpace(material.Url)) return;
            Ordered.Add(material);
            foreach (string step in placeholders)
            {
                IList<ValtatoMaterial> list;
                // A list is created the first time its placeholder gets a material.
                if (!ByPlaceholder.TryGetValue(step, out list)) { list = new List<ValtatoMaterial>(); ByPlaceholder[step] = list; }
                list.Add(material);
            }
        }
    }

    internal static class ValtatoMaterialBuilder
    {
        public static ValtatoMaterialSet Build(IDictionary<string, object> company, IDictionary<string, object> selectedManager, IDictionary<string, object> personnel, IDictionary<string, object> projectInfo)
        {
            var result = new ValtatoMaterialSet();
            // order is passed by ref to every helper, so numbering runs on across the whole build;
            // if the company has only a licence and a performance proof, they get 0 and 1, and the
            // first qualification gets 2.
            int order = 0;
            AddDocument(result, company, "business_license", ref order, "投标人的营业执照", "企业营业执照", "营业执照", "business_license");
            AddDocument(result, company, "safety_production_license", ref order, "投标人的安全生产许可证", "企业安全生产许可证", "安全生产许可证", "safety_production_license");
            AddDocument(result, company, "zhejiang_filing", ref order, "浙江省外企业进浙备案证明", "企业进浙备案证明", "进浙备案证明", "zhejiang_filing");
            AddDocument(result, company, "performance_proof", ref order, "业绩相关证明文件", "业绩证明文件", "performance_proof");
            object raw;
            // raw is forced to null when the company or the field is missing, so the loop below
            // gets no stale value.
            if (company == null || !ValtatoValues.TryGet(company, "construction_qualifications", out raw)) raw = null;
            // These slots are registered up front, so they exist even when no qualifications are
            // listed.
            result.Know("投标人的资质证书", "企业资质证书", "资质证书", "construction_qualifications");
            result.Know("企业资质动态核查证明", "资质动态核查证明", "资质动态核查", "dynamic_verification");
            foreach (var qualification in ValtatoValues.Dictionaries(raw))
            {
                // A blank cert_name falls back to a generic certificate title. Each
                // qualification's dynamic-check proof is added right after it, so each pair stays
                // adjacent in Order.
                AddDirect(result, qualification, "qualification_oss_path", ref order, ValtatoValues.First(ValtatoValues.String(qualification, "cert_name"), "资质证书"), "投标人的资质证书", "企业资质证书", "资质证书", "construction_qualifications");
                AddDirect(result, qualification, "dynamic_verification_oss_path", ref order, "资质动态核查证明", "企业资质动态核查证明", "资质动态核查证明", "资质动态核查", "dynamic_verification");
            }
            AddDocument(result, selectedManager, "builder_certificate", ref order, "拟派项目负责人的建造师注册证书", "项目负责人建造师注册证书", "项目负责人建造师证", "project_manager_builder_certificate");
            AddDocument(result, selectedManager, "safety_production_certificate", ref order, "拟派项目负责人的安全生产考核合格证书", "项目负责人安全生产考核B证", "项目负责人B证", "project_manager_safety_certificate");
            AddDocument(result, selectedManager, "social_security_proof", ref order, "拟派项目负责人的社保证明", "项目负责人社保证明", "project_manager_social_security");
            AddDocument(result, selectedManager, "identity_card", ref order, "拟派项目负责人的身份证", "项目负责人身份证", "project_manager_identity_card");
            AddDocument(result, selectedManager, "professional_title_certificate", ref order, "拟派项目负责人的专业技术职称证书", "项目负责人职称证", "project_manager_title_certificate");
            // Personnel are nested by role, and AddDocument accepts a null role dictionary by
            // adding nothing.
            var worker = ValtatoValues.Dictionary(personnel, "construction_worker");
            AddDocument(result, worker, "construction_worker_certificate", ref order, "拟派专业施工员上岗证书", "施工员上岗证书", "施工员岗位证", "construction_worker_certificate");
            AddDocument(result, worker, "social_security_proof", ref order, "拟派专业施工员社保证明", "施工员社保证明", "construction_worker_social_security");
            AddDocument(result, worker, "identity_card", ref order, "拟派专业施工员身份证", "施工员身份证", "construction_worker_identity_card");
            AddDocument(result, worker, "professional_title_certificate", ref order, "拟派专业施工员专业技术职称证书", "施工员职称证", "construction_worker_title_certificate");
            var safety = ValtatoValues.Dictionary(personnel, "safety_officer");
            AddDocument(result, safety, "safety_production_certificate", ref order, "拟派专职安全生产管理人员的安全考核合格证书", "安全员安全生产考核C证", "安全员C证", "safety_officer_certificate");
            AddDocument(result, safety, "social_security_proof", ref order, "拟派安全员社保证明", "安全员社保证明", "safety_officer_social_security");
            AddDocument(result, safety, "identity_card", ref order, "拟派安全员身份证", "安全员身份证", "safety_officer_identity_card");
            AddDocument(result, safety, "professional_title_certificate", ref order, "拟派安全员专业技术职称证书", "安全员职称证", "safety_officer_title_certificate");
            result.Know("other_required_documents", "其它文件", "其他文件");
            // raw still holds the qualifications here, so this reset keeps a missing project field
            // from reusing them.
            if (projectInfo == null || !ValtatoValues.TryGet(projectInfo, "other_required_documents", out raw)) raw = null;
            foreach (var document in ValtatoValues.Dictionaries(raw))
            {
                // The name is taken from name, then title, then cert_name.
                string name = ValtatoValues.First(ValtatoValues.String(document, "name"), ValtatoValues.String(document, "title"), ValtatoValues.String(document, "cert_name"));
                // Names on IsGeneratedDocument's fixed list are skipped entirely: they are neither
                // registered nor added.
                if (IsGeneratedDocument(name)) continue;
                // The document's own name also becomes a placeholder, even when the document has
                // no URL.
                if (!string.IsNullOrWhiteSpace(name)) result.Know(name);
                string url = DocumentUrl(document);
                if (url.Length == 0) continue;
                // order advances only for documents that carry a URL.
                var item = new ValtatoMaterial { Key = "other_required_documents", DisplayName = name, Url = url, Order = order++ };
                result.Add(item, "other_required_documents", "其它文件", "其他文件", name);
            }
            return result;
        }

        /// <summary>
        /// Reads parent[key] as one dictionary, an object array or an ArrayList, and drops items
        /// that are not dictionaries. Each row with a URL becomes a material, named by its
        /// cert_name or else by the first placeholder. Any other value shape adds nothing, but its
        /// placeholders are still registered.
        /// </summary>
        static void AddDocument(ValtatoMaterialSet result, IDictionary<string, object> parent, string key, ref int order, params string[] placeholders)
        {
            result.Know(placeholders);
            object value;
            if (parent == null || !ValtatoValues.TryGet(parent, key, out value) || value == null) return;
            var rows = new List<IDictionary<string, object>>();
            var single = value as IDictionary<string, object>;
            if (single != null) rows.Add(single);
            var array = value as object[];
            if (array != null) rows.AddRange(array.Select(ValtatoValues.AsDictionary).Where(item => item != null));
            var arrayList = value as System.Collections.ArrayList;
            if (arrayList != null) rows.AddRange(arrayList.Cast<object>().Select(ValtatoValues.AsDictionary).Where(item => item != null));
            foreach (var row in rows)
            {
                string url = DocumentUrl(row);
                if (url.Length == 0) continue;
                result.Add(new ValtatoMaterial { Key = key, DisplayName = ValtatoValues.First(ValtatoValues.String(row, "cert_name"), placeholders[0]), Url = url, Order = order++ }, placeholders);
            }
        }

        /// <summary>
        /// Unlike AddDocument, the URL is a plain field on parent and the caller supplies the
        /// display name; Key records the name of the URL field.
        /// </summary>
        static void AddDirect(ValtatoMaterialSet result, IDictionary<string, object> parent, string urlKey, ref int order, string displayName, params string[] placeholders)
        {
            result.Know(placeholders);
            string url = ValtatoValues.String(parent, urlKey);
            if (url.Length == 0) return;
            result.Add(new ValtatoMaterial { Key = urlKey, DisplayName = displayName, Url = url, Order = order++ }, placeholders);
        }

        /// <summary>
        /// Tries oss_path, url, file_url and path in that order; callers treat an empty result as
        /// "no file".
        /// </summary>
        internal static string DocumentUrl(IDictionary<string, object> document)
        {
            return ValtatoValues.First(ValtatoValues.String(document, "oss_path"), ValtatoValues.String(document, "url"), ValtatoValues.String(document, "file_url"), ValtatoValues.String(document, "path"));
        }

        private static bool IsGeneratedDocument(string name)
        {
            // Compares exactly and ordinally against a fixed list of cover, letter and commitment
            // titles, so extra spaces or other punctuation prevent a match.
            return name == "响应文件封面" || name == "投标文件封面" || name == "响应函" || name == "投标函" || name == "响应人诚信承诺书" || name == "投标人诚信承诺书" || name == "工程结算承诺书";
        }
    }
}
