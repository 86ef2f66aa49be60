/*
 * Looks up a software lock's validity period online for one fixed area and returns the latest end
 * time found. QueryBrarelia first GETs the lock-period page so its cookies land in a shared
 * container, then POSTs a JSON query with those cookies and AJAX-style headers to the page method,
 * and passes the reply to ParseResponse. The reply nests a second JSON document inside a delimited
 * string, which ParseResponse unwraps before filtering rows by area. Every failure after argument
 * validation surfaces as an InvalidOperationException carrying the original exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using AutoBidShared.Net;

namespace AutoBidShared
{
    public static class PminfoLockPeriodClient
    {
        /// <summary>
        /// QueryBrarelia keeps only rows whose trimmed AreaName equals this value exactly.
        /// </summary>
        public const string BrareliaAreaName = "萧山小额";

        private const string PageUrl =
            "https://commkey.pminfo.cn/RegisterRockey/Login/LockPeriod.aspx";
        private const string QueryUrl =
            "https://commkey.pminfo.cn/RegisterRockey/Login/LockPeriod.aspx/GetRockeyPeriod";
        private const int TimeoutMilliseconds = 30000;
        /// <summary>
        /// 1024 * 1024 = 1,048,576 characters; ReadResponse aborts once the text it has read passes
        /// this.
        /// </summary>
        private const int MaximumResponseCharacters = 1024 * 1024;

        public static PminfoLockPeriod QueryBrarelia(string softCode)
        {
            var rockeyName = (softCode ?? "").Trim();
            if (rockeyName.Length == 0)
            {
                // Thrown before the try block, so an empty lock number reaches the caller as an
                // ArgumentException rather than wrapped.
                throw new ArgumentException("品茗软件锁号不能为空。", "softCode");
            }

            try
            {
                EnableTls12();
                var cookies = new CookieContainer();
                var pageRequest = CreateRequest(PageUrl, cookies);
                pageRequest.Method = "GET";
                // The page body is discarded; this request only collects session cookies for the
                // POST that follows.
                ReadResponse(pageRequest);

                var serializer = new JavaScriptSerializer();
                // Asks for the first page of up to 20 records for this lock number.
                var requestJson = serializer.Serialize(new Dictionary<string, object>
                {
                    { "rockeyName", rockeyName },
                    { "pageIndex", 1 },
                    { "pageSize", 20 }
                });
                var body = Encoding.UTF8.GetBytes(requestJson);
                var queryRequest = CreateRequest(QueryUrl, cookies);
                queryRequest.Method = "POST";
                queryRequest.Accept = "application/json, text/javascript, */*; q=0.01";
                queryRequest.ContentType = "application/json;charset=utf-8";
                queryRequest.Referer = PageUrl;
                queryRequest.Headers["Origin"] = "https://commkey.pminfo.cn";
                queryRequest.Headers["X-Requested-With"] = "XMLHttpRequest";
                queryRequest.ContentLength = body.Length;
                using (var stream = queryRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }

                var responseJson = ReadResponse(queryRequest);
                return ParseResponse(responseJson, BrareliaAreaName);
            }
            catch (Exception ex)
            {
                // Network failures, HTTP error statuses, the size limit and parse errors are all
                // wrapped here, keeping the cause as the inner exception.
                throw new InvalidOperationException(
                    "在线查询品茗软件锁有效期失败：" + ex.Message,
                    ex);
            }
        }

        /// <summary>
        /// Expects {"d": "&lt;key&gt;|&lt;rows&gt;"}: text before the first '|' must be True,
        /// ignoring case, and the rest is a JSON array of records with AreaName and EndTime. For
        /// example "False|no record" throws with "no record", while "True" or "True|" throws for
        /// missing records.
        /// </summary>
        internal static PminfoLockPeriod ParseResponse(
            string responseJson,
            string requiredAreaName)
        {
            if (string.IsNullOrWhiteSpace(responseJson))
            {
                throw new InvalidDataException("品茗有效期查询响应为空。");
            }

            var serializer = new JavaScriptSerializer();
            var root = serializer.DeserializeObject(responseJson)
                as IDictionary<string, object>;
            object dValue;
            if (root == null || !root.TryGetValue("d", out dValue))
            {
                throw new InvalidDataException("品茗有效期查询响应缺少 d 字段。");
            }

            var envelope = Convert.ToString(
                dValue,
                CultureInfo.InvariantCulture) ?? "";
            var separatorIndex = envelope.IndexOf('|');
            var resultKey = separatorIndex < 0
                ? envelope
                : envelope.Substring(0, separatorIndex);
            if (!string.Equals(resultKey.Trim(), "True", StringComparison.OrdinalIgnoreCase))
            {
                var message = separatorIndex < 0
                    ? envelope
                    : envelope.Substring(separatorIndex + 1);
                throw new InvalidDataException("品茗有效期查询未成功：" + message);
            }
            if (separatorIndex < 0 || separatorIndex == envelope.Length - 1)
            {
                throw new InvalidDataException("品茗有效期查询响应缺少记录数据。");
            }

            var rows = serializer.DeserializeObject(
                envelope.Substring(separatorIndex + 1)) as IEnumerable;
            // A JSON string value deserializes to a string, which is also IEnumerable, so it is
            // rejected explicitly; a null from the cast fails the first check.
            if (!(rows is IEnumerable) || rows is string)
            {
                throw new InvalidDataException("品茗有效期查询记录格式无效。");
            }

            var requiredArea = (requiredAreaName ?? "").Trim();
            PminfoLockPeriod best = null;
            foreach (var row in rows)
            {
                object areaValue, endValue;
                var record = row as IDictionary<string, object>;
                // Rows that are not objects or lack either key are skipped, not treated as errors.
                if (record == null ||
                    !record.TryGetValue("AreaName", out areaValue) ||
                    !record.TryGetValue("EndTime", out endValue))
                {
                    continue;
                }

                var areaName = (Convert.ToString(
                    areaValue,
                    CultureInfo.InvariantCulture) ?? "").Trim();
                if (!string.Equals(areaName, requiredArea, StringComparison.Ordinal))
                {
                    continue;
                }

                var text = (Convert.ToString(
                    endValue,
                    CultureInfo.InvariantCulture) ?? "").Trim();
                DateTime endTime;
                // Only the exact "yyyy-MM-dd HH:mm:ss" layout is accepted; one bad EndTime in a
                // matching row aborts the whole parse even if other rows are valid.
                if (!DateTime.TryParseExact(
                        text,
                        "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out endTime))
                {
                    throw new InvalidDataException("品茗有效期 EndTime 格式无效：" + text);
                }
                // Keeps the latest end time; on equal times the earlier row wins because the
                // comparison is strict.
                if (best == null || endTime > best.EndTime)
                {
                    best = new PminfoLockPeriod
                    {
                        AreaName = areaName,
                        EndTime = endTime
                    };
                }
            }

            // Reached when no row matched the area, including when the array is empty.
            if (best == null)
            {
                throw new InvalidDataException(
                    "品茗有效期查询未返回地区“" + requiredArea + "”的记录。");
            }
            return best;
        }

        /// <summary>
        /// The same 30-second limit applies to waiting for the response and to each stream read or
        /// write; ChromeHttpProfile is applied last.
        /// </summary>
        internal static HttpWebRequest CreateRequest(string url, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            request.Timeout = TimeoutMilliseconds;
            request.ReadWriteTimeout = TimeoutMilliseconds;
            ChromeHttpProfile.Apply(request);
            return request;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                var builder = new StringBuilder();
                var buffer = new char[4096];
                int count;
                // Reads in 4096-character chunks and checks the size after each one, so an
                // oversized body fails without being fully buffered; the reader honours a byte
                // order mark, otherwise decodes UTF-8.
                while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    builder.Append(buffer, 0, count);
                    if (builder.Length > MaximumResponseCharacters)
                    {
                        throw new InvalidDataException("品茗有效期查询响应超过大小限制。");
                    }
                }
                return builder.ToString();
            }
        }

        private static void EnableTls12()
        {
            // ORs TLS 1.2 into the process-wide protocol set, leaving protocols already enabled in
            // place.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }
}
