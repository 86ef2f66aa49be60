// Stand-in for the soft-lock period server (commkey.pminfo.cn, a licence server) that the launcher's
// PminfoLockPeriodClient asks for a ROCKEY2 lock's validity: GET /RegisterRockey/Login/LockPeriod.aspx,
// then POST .../LockPeriod.aspx/GetRockeyPeriod {rockeyName, pageIndex, pageSize}. It always refuses:
// the reply is {"d":"False|..."}, which the client reports as a query that did not succeed.
using System;
using System.Collections.Generic;
using System.Net;

namespace PlatformServer
{
    internal sealed class CommkeyLockPeriodSite : IPlatformSite
    {
        private const string PagePath = "/RegisterRockey/Login/LockPeriod.aspx";
        private const string QueryPath = PagePath + "/GetRockeyPeriod";

        public bool TryHandle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (string.Equals(path, PagePath, StringComparison.OrdinalIgnoreCase))
            {
                Http.WriteText(context, 200, "text/html; charset=utf-8", "<html><body>LockPeriod</body></html>");
                return true;
            }
            if (!string.Equals(path, QueryPath, StringComparison.OrdinalIgnoreCase)) return false;
            string rockeyName = Http.GetString(Http.ReadJsonBody(context.Request), "rockeyName");
            Console.WriteLine("commkey GetRockeyPeriod rockeyName=" + rockeyName + " refused");
            Http.WriteJson(context, 200, new Dictionary<string, object>
            {
                { "d", "False|锁号 " + rockeyName + " 的有效期查询被拒绝（本机替身不发放有效期）。" }
            });
            return true;
        }
    }
}
