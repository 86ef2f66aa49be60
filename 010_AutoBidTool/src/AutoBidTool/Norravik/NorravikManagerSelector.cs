using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace AutoBidTool.Norravik
{
    /// <summary>
    /// Chooses the project manager: the first manager of the task (bid_data.personnel.project_manager, in order) whose
    /// materials are complete and whom the trading site lists for the company as selectable (zt=0) for the section.
    /// The site's list: GET /jy/qyry/xmfzrData?zzjgdm=&amp;bdId= -> {"list":[{"id","xm","zjh","zt"}]}.
    /// </summary>
    internal sealed class NorravikManagerSelector
    {
        private readonly Func<INorravikHttpTransport> _transportFactory;

        public NorravikManagerSelector() : this(() => new NorravikWebRequestTransport(NorravikTradingWorkflow.BaseUrl)) { }

        internal NorravikManagerSelector(Func<INorravikHttpTransport> transportFactory)
        {
            if (transportFactory == null) throw new ArgumentNullException("transportFactory");
            _transportFactory = transportFactory;
        }

        public NorravikManagerCandidate Select(string companyName, string orgCode, string blockId, IDictionary<string, object> personnel)
        {
            object raw;
            if (personnel == null || !NorravikValues.TryGet(personnel, "project_manager", out raw)) raw = null;
            var requested = NorravikValues.Dictionaries(raw).ToList();
            if (requested.Count == 0) throw new NorravikBidException("bid_gen", "YH_MANAGER_MISSING", "MQTT未提供项目负责人(bid_data.personnel.project_manager)。");
            var complete = requested.Where(item => NorravikValues.String(item, "name").Length > 0
                && NorravikTenderInfoExtractor.IsValidChineseIdentityNumber(IdNumber(item))
                && HasDocument(item, "builder_certificate") && HasDocument(item, "safety_production_certificate")).ToList();
            if (complete.Count == 0) throw new NorravikBidException("bid_gen", "YH_MANAGER_MATERIALS_INCOMPLETE", "没有姓名、身份证号、建造师证书和安全生产考核证书齐全的项目负责人。");

            IList<NorravikManagerCandidate> pool = Pool(orgCode, blockId);
            foreach (var manager in complete)
            {
                string id = IdNumber(manager);
                var listed = pool.Where(item => string.Equals(item.IdNumber, id, StringComparison.OrdinalIgnoreCase)).ToList();
                if (listed.Count > 1) throw new NorravikBidException("bid_gen", "YH_MANAGER_POOL_AMBIGUOUS", "项目负责人接口返回重复人员：" + NorravikValues.String(manager, "name"));
                if (listed.Count == 0 || listed[0].Status != "0") continue;
                if (!string.Equals(listed[0].Name, NorravikValues.String(manager, "name"), StringComparison.Ordinal))
                    throw new NorravikBidException("bid_gen", "YH_MANAGER_NAME_MISMATCH", "项目负责人姓名与平台登记不一致：" + NorravikValues.String(manager, "name"));
                return new NorravikManagerCandidate
                {
                    Name = listed[0].Name,
                    IdNumber = id,
                    ApiId = listed[0].ApiId,
                    Status = listed[0].Status,
                    Payload = manager,
                    PersonnelPayload = personnel,
                    AvailableCandidates = pool
                };
            }
            throw new NorravikBidException("bid_gen", "YH_MANAGER_UNAVAILABLE", "MQTT项目负责人均未被平台列为当前标段可选人员。");
        }

        private IList<NorravikManagerCandidate> Pool(string orgCode, string blockId)
        {
            using (var transport = _transportFactory())
            {
                var response = transport.Get("/jy/qyry/xmfzrData", new Dictionary<string, string> { { "zzjgdm", orgCode ?? "" }, { "bdId", blockId ?? "" } }, NorravikTradingProtocol.Ajax("/index"));
                NorravikTradingProtocol.Ensure(response, "YH_MANAGER_POOL_FAILED");
                object list;
                if (!NorravikValues.TryGet(NorravikTradingProtocol.Json(response.Text), "list", out list))
                    throw new NorravikBidException("bid_gen", "YH_MANAGER_POOL_INVALID", "项目负责人接口未返回list。");
                return NorravikValues.Dictionaries(list).Select(row => new NorravikManagerCandidate
                {
                    ApiId = NorravikValues.String(row, "id"),
                    Name = NorravikValues.String(row, "xm"),
                    IdNumber = NorravikValues.String(row, "zjh").ToUpperInvariant(),
                    Status = NorravikValues.String(row, "zt"),
                    Payload = row
                }).ToList();
            }
        }

        private static string IdNumber(IDictionary<string, object> person)
        {
            return NorravikValues.First(NorravikValues.String(person, "id_card_no"), NorravikValues.String(person, "id_number")).ToUpperInvariant();
        }

        private static bool HasDocument(IDictionary<string, object> person, string key)
        {
            object value;
            return NorravikValues.TryGet(person, key, out value) && NorravikValues.Dictionaries(value).Any(row => NorravikMaterialBuilder.DocumentUrl(row).Length > 0);
        }
    }
}
