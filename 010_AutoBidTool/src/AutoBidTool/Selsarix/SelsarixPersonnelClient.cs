using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// The platform's enterprise personnel lists for one section: GET /jy/qyry/xmfzrData (project managers) and
    /// /jy/qyry/ryData (construction workers lx=10, safety officers lx=8), each with zzjgdm, qymc and bdId;
    /// answer {"list":[{"id","xm","zjh","sjh","lx","zt"}]}. A person with an empty state (zt) is free to choose.
    /// </summary>
    internal sealed class SelsarixPersonnelClient : IDisposable
    {
        private readonly ISelsarixHttpTransport _http;

        internal SelsarixPersonnelClient() : this(new SelsarixBrowserTransport()) { }
        internal SelsarixPersonnelClient(ISelsarixHttpTransport transport) { _http = transport; }

        internal IList<SelsarixPerson> Managers(string company, string orgCode, string blockId)
        {
            return Read("/jy/qyry/xmfzrData", company, orgCode, blockId, "");
        }

        internal IList<SelsarixPerson> Staff(string company, string orgCode, string blockId)
        {
            return Read("/jy/qyry/ryData", company, orgCode, blockId, null);
        }

        private IList<SelsarixPerson> Read(string path, string company, string orgCode, string blockId, string typeCode)
        {
            var query = "?zzjgdm=" + Uri.EscapeDataString(orgCode ?? "") + "&qymc=" + Uri.EscapeDataString(company ?? "") + "&bdId=" + Uri.EscapeDataString(blockId ?? "");
            var uri = new Uri(SelsarixPlatformClient.BaseUrl + path + query);
            var response = _http.Send(SelsarixBrowserTransport.Ajax("GET", uri, SelsarixPlatformClient.BaseUrl, SelsarixPlatformClient.BaseUrl + "/index", null, null));
            if (response.StatusCode < 200 || response.StatusCode >= 300)
                throw new SelsarixException("personnel", "LP_PERSONNEL_HTTP_FAILED", "临平人员接口返回 HTTP " + response.StatusCode + "。");
            IDictionary<string, object> root;
            try { root = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(response.Text ?? "") as IDictionary<string, object>; }
            catch (Exception ex) { throw new SelsarixException("personnel", "LP_PERSONNEL_RESPONSE_INVALID", "临平人员接口响应无法解析。", ex); }
            object list;
            if (root == null || !SelsarixValues.TryGet(root, "list", out list) || !(list is System.Collections.IEnumerable) || list is string)
                throw new SelsarixException("personnel", "LP_PERSONNEL_RESPONSE_INVALID", "临平人员接口未返回人员列表。");
            return SelsarixValues.Array(root, "list").Select(SelsarixValues.AsDictionary).Where(row => row != null).Select(row => new SelsarixPerson
            {
                Name = SelsarixValues.String(row, "xm"),
                IdNumber = SelsarixValues.String(row, "zjh").ToUpperInvariant(),
                Phone = SelsarixValues.String(row, "sjh"),
                ApiId = SelsarixValues.String(row, "id"),
                TypeCode = typeCode ?? SelsarixValues.String(row, "lx"),
                Selectable = SelsarixValues.String(row, "zt").Length == 0,
                Raw = row
            }).Where(person => person.Name.Length > 0 && person.IdNumber.Length > 0).ToList();
        }

        public void Dispose() { _http.Dispose(); }
    }
}
