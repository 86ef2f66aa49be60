/*
 * Logs into the Norravik opening hall with a CA certificate chosen for a section, then pages
 * through today's opening-project query and returns the one project that matches the requested
 * section. SearchUnique drives the sequence: it selects and revalidates the certificate, reads a
 * CSRF token from the login page, has the CA center confirm the certificate, verifies the PIN,
 * posts the CA login, checks the session on the index page, and then reads every result page
 * before matching. Certificate handling and the transport factory are injected through the
 * constructors, and each search opens and disposes its own transport. ParseSearchPage and
 * ParseUniqueSearch run the parsing and matching steps on a JSON string without any network calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AutoBidShared.Net;

namespace AutoBidTool.Norravik {
    internal sealed class NorravikOpeningWorkflow {
        /// <summary>
        /// Serves as the transport root and as the base of the Origin and Referer headers, so all
        /// of them must agree with the host the session cookies belong to.
        /// </summary>
        internal const string BaseUrl="https://xekb.norravik.gov.cn:18082";
        private readonly Func<string,string,string,NorravikCaCertificate> _selectCertificate;
        private readonly Action<NorravikCaCertificate> _revalidateCertificate;
        private readonly Action<NorravikCaCertificate,string> _verifyPin;
        private readonly Func<INorravikHttpTransport> _transportFactory;
        /// <summary>
        /// Wires the real CA client and a web-request transport bound to BaseUrl; the internal
        /// constructors let callers substitute certificate handling and the transport.
        /// </summary>
        public NorravikOpeningWorkflow(string baseDir):this(new NorravikCaClient(baseDir),
            ()=>new NorravikWebRequestTransport(BaseUrl)){}
        internal NorravikOpeningWorkflow(NorravikCaClient ca,Func<INorravikHttpTransport> transportFactory){
            if(ca==null) throw new ArgumentNullException("ca");
            if(transportFactory==null) throw new ArgumentNullException("transportFactory");
            // The fourth SelectForProject argument is passed as null, so selection depends only on
            // company name, organisation code and section ID.
            _selectCertificate=(company,orgCode,sectionId)=>ca.SelectForProject(company,orgCode,sectionId,null);
            _revalidateCertificate=ca.RevalidateSelected;
            _verifyPin=ca.VerifyPin;
            _transportFactory=transportFactory;
        }
        /// <summary>
        /// Takes each certificate step as a delegate so searches can run without a CA client; all
        /// four arguments are required and null throws immediately.
        /// </summary>
        internal NorravikOpeningWorkflow(Func<string,string,string,NorravikCaCertificate> selectCertificate,
            Action<NorravikCaCertificate> revalidateCertificate,Action<NorravikCaCertificate,string> verifyPin,
            Func<INorravikHttpTransport> transportFactory){
            if(selectCertificate==null) throw new ArgumentNullException("selectCertificate");
            if(revalidateCertificate==null) throw new ArgumentNullException("revalidateCertificate");
            if(verifyPin==null) throw new ArgumentNullException("verifyPin");
            if(transportFactory==null) throw new ArgumentNullException("transportFactory");
            _selectCertificate=selectCertificate;_revalidateCertificate=revalidateCertificate;_verifyPin=verifyPin;
            _transportFactory=transportFactory;
        }
        /// <summary>
        /// Returns only when exactly one project matches. Every HTTP, login, paging or matching
        /// failure surfaces as NorravikBidException with a step name and a code.
        /// </summary>
        public NorravikOpeningSearchResult SearchUnique(string projectNumber,string sectionCode,string sectionId,
            string companyName,string orgCode,string pin){
            if(string.IsNullOrWhiteSpace(projectNumber))
                throw new NorravikBidException("opening_search","YH_PROJECT_NUMBER_MISSING","The transaction project number is required.");
            if(string.IsNullOrWhiteSpace(sectionId))
                throw new NorravikBidException("opening_search","YH_SECTION_ID_MISSING","The Norravik section ID is required for project-bound CA selection.");
            // The query's name filter comes from sectionCode and projectNumber through
            // NorravikValues.First. The server-side filter only narrows the rows, and the exact
            // identity check happens later in ParseUniqueProjects.
            string name=NorravikValues.First(sectionCode,projectNumber).Trim();
            NorravikCaCertificate certificate=_selectCertificate(companyName,orgCode,sectionId);
            // Revalidation happens before any request, so a stale certificate fails before a
            // transport or session is opened.
            _revalidateCertificate(certificate);
            using(INorravikHttpTransport http=_transportFactory()){
                // The login page must come first because its HTML supplies the CSRF token that
                // both the CA-center check and the CA login post send.
                NorravikHttpResponse login=http.Get("/login",null,Header("Accept","text/html,*/*;q=0.8"));
                EnsureOpening(login,"YH_OPENING_LOGIN_PAGE_FAILED");
                string csrf=NorravikTenderFileDownloader.ParseCsrf(login.Text);
                // The CA center must accept the certificate before the PIN is checked and before
                // the login form is posted with its OptionId.
                VerifyCaCenter(http,certificate,csrf);
                _verifyPin(certificate,pin);
                NorravikHttpResponse authenticationResponse=http.PostForm("/submitCAlogin",null,new Dictionary<string,string>{
                    {"CAname",certificate.OptionId},{"CApassword","password"},{"user","2"},{"CSRFToken",csrf}
                },Ajax("/login"));
                EnsureOpening(authenticationResponse,"YH_OPENING_LOGIN_FAILED");
                // An HTTP success status is not enough. The JSON body's msg must equal "success"
                // exactly under ordinal comparison, or the login counts as rejected.
                if(!string.Equals(NorravikValues.String(NorravikTradingProtocol.Json(authenticationResponse.Text),"msg"),
                    "success",StringComparison.Ordinal))
                    throw new NorravikBidException("opening_login","YH_OPENING_LOGIN_REJECTED","The opening hall rejected CA login.");
                NorravikHttpResponse index=http.Get("/index",null,Header("Accept","text/html,*/*;q=0.8"));
                EnsureOpening(index,"YH_OPENING_INDEX_FAILED");
                // The transport can follow a redirect back to a login path while still reporting
                // success, so the final URI is checked to prove the session exists.
                if(index.FinalUri!=null&&index.FinalUri.AbsolutePath.IndexOf("/login",StringComparison.OrdinalIgnoreCase)>=0)
                    throw new NorravikBidException("opening_login","YH_OPENING_SESSION_NOT_ESTABLISHED",
                        "The opening hall did not establish an authenticated session.");
                // The token is read again from the authenticated index page, and that token is
                // sent with every search post.
                csrf=NorravikTenderFileDownloader.ParseCsrf(index.Text);
                const int pageSize=50;
                List<NorravikOpeningProject> projects=new List<NorravikOpeningProject>();
                // declaredTotal keeps the first total the server reports, and each later page that
                // reports a total must repeat it.
                int page=1;int? declaredTotal=null;
                while(true){
                    NorravikHttpResponse response=http.PostForm("/kb/kbxm/kbxmOfTodayAndHistory",null,new Dictionary<string,string>{
                        {"pageNum",page.ToString()},{"pageSize",pageSize.ToString()},{"mc",name},{"lx","today"},
                        {"gsjgId",""},{"pbbfId",""},{"CSRFToken",csrf}
                    },Ajax("/index"));
                    EnsureOpening(response,"YH_OPENING_SEARCH_FAILED");
                    NorravikOpeningPage pageResult=ParseSearchPage(response.Text);
                    if(pageResult.Total.HasValue){
                        // Totals below 0 or above 10000 are rejected before being trusted as the
                        // stopping condition.
                        if(pageResult.Total.Value<0||pageResult.Total.Value>10000)
                            throw new NorravikBidException("opening_search","YH_OPENING_TOTAL_INVALID",
                                "The opening-project query returned an invalid total.");
                        if(declaredTotal.HasValue&&declaredTotal.Value!=pageResult.Total.Value)
                            throw new NorravikBidException("opening_search","YH_OPENING_TOTAL_CHANGED",
                                "The opening-project total changed while paging.");
                        declaredTotal=pageResult.Total;
                    }
                    projects.AddRange(pageResult.Projects);
                    // When a total is known, the loop stops once the collected count reaches it.
                    // Without a total, a page of fewer than 50 rows is taken as the last one.
                    // Example: with total 120, pages of 50, 50 and 20 reach 120 after page 3 and
                    // the loop stops.
                    if(declaredTotal.HasValue&&projects.Count>=declaredTotal.Value||
                        !declaredTotal.HasValue&&pageResult.Projects.Count<pageSize)break;
                    // An empty page while rows are still owed means the loop could never reach the
                    // total, so paging aborts instead of spinning.
                    if(pageResult.Projects.Count==0)
                        throw new NorravikBidException("opening_search","YH_OPENING_PAGINATION_INCOMPLETE",
                            "The opening-project query ended before its declared total was read.");
                    // A full page with no total gives no proof that more rows do or do not exist.
                    // Paging stops with an error because uniqueness could not be shown.
                    if(!declaredTotal.HasValue)
                        throw new NorravikBidException("opening_search","YH_OPENING_TOTAL_MISSING",
                            "A full opening-project page omitted total, so uniqueness cannot be proven.");
                    page++;
                }
                // Matching runs over all rows from all pages, so a project repeated across pages
                // counts toward ambiguity.
                return ParseUniqueProjects(projects,projectNumber,sectionCode,sectionId);
            }
        }
        internal static NorravikOpeningSearchResult ParseUniqueSearch(string json,string projectNumber,string sectionCode,string sectionId){
            return ParseUniqueProjects(ParseSearchPage(json).Projects,projectNumber,sectionCode,sectionId);
        }
        /// <summary>
        /// Requires a list array; a missing list throws. Rows that are not JSON objects are
        /// skipped. A total is optional, but if one is present and not numeric, the call throws.
        /// </summary>
        internal static NorravikOpeningPage ParseSearchPage(string json){
            IDictionary<string,object> data=NorravikTradingProtocol.Json(json);object raw;
            IList list=NorravikValues.TryGet(data,"list",out raw)?raw as IList:null;
            if(list==null)throw new NorravikBidException("opening_search","YH_OPENING_LIST_INVALID","The opening-project query omitted list.");
            NorravikOpeningPage page=new NorravikOpeningPage();
            object totalRaw;
            // The key order is total, then records, then count, and the first key found wins
            // through short-circuit evaluation.
            if(NorravikValues.TryGet(data,"total",out totalRaw)||NorravikValues.TryGet(data,"records",out totalRaw)||NorravikValues.TryGet(data,"count",out totalRaw)){
                int total;
                if(!int.TryParse(Convert.ToString(totalRaw),out total))throw new NorravikBidException("opening_search","YH_OPENING_TOTAL_INVALID","The opening-project query returned a non-numeric total.");
                page.Total=total;
            }
            foreach(object item in list){
                IDictionary<string,object> row=item as IDictionary<string,object>;
                if(row==null)continue;
                string number=NorravikValues.String(row,"bdbh");
                page.Projects.Add(new NorravikOpeningProject{ProjectNumber=number,SectionId=NorravikValues.String(row,"bdId"),
                    Name=NorravikValues.String(row,"bdmc"),OpeningAt=NorravikValues.String(row,"kbsj"),Status=NorravikValues.String(row,"zt"),
                    TenderMethod=NorravikValues.String(row,"zbfs"),VenueId=NorravikValues.String(row,"cdId")});
            }
            return page;
        }
        /// <summary>
        /// With a non-blank section code, rows match when bdbh equals it; otherwise they match when
        /// bdId equals sectionId, both ignoring case. Exactly one row must match, its bdId must
        /// equal sectionId, and in the section-ID path its bdbh must start with the trimmed project
        /// number. Example: sectionCode is blank, sectionId is "S1" and projectNumber is "P-01". A
        /// row with bdId "s1" and bdbh "P-01-002" passes, while bdbh "Q-9" throws
        /// YH_OPENING_PROJECT_NUMBER_MISMATCH.
        /// </summary>
        private static NorravikOpeningSearchResult ParseUniqueProjects(IEnumerable<NorravikOpeningProject> projects,string projectNumber,string sectionCode,string sectionId){
            IList<NorravikOpeningProject> available=projects.ToList();string transactionNumber=(projectNumber??"").Trim();
            string expectedSectionCode=(sectionCode??"").Trim();
            string expectedSectionId=(sectionId??"").Trim();
            bool useSectionCode=!string.IsNullOrWhiteSpace(expectedSectionCode);
            IList<NorravikOpeningProject> exact=useSectionCode
                ?available.Where(project=>string.Equals(project.ProjectNumber,expectedSectionCode,
                    StringComparison.OrdinalIgnoreCase)).ToList()
                :available.Where(project=>string.Equals(project.SectionId,expectedSectionId,
                    StringComparison.OrdinalIgnoreCase)).ToList();
            // The error code tells zero matches apart from several matches. The message carries
            // the row count, the match count and which identity rule was used.
            if(exact.Count!=1)throw new NorravikBidException("opening_search",exact.Count==0?"YH_OPENING_PROJECT_NOT_FOUND":"YH_OPENING_PROJECT_AMBIGUOUS","The today's-opening query did not return exactly one safe match; server_count="+available.Count.ToString()+", match_count="+exact.Count.ToString()+", identity="+(useSectionCode?"section_code":"legacy_section_id"));
            NorravikOpeningProject match=exact[0];
            // This applies even when the row was matched by section code, so a right code under
            // the wrong section still fails.
            if(!string.Equals(match.SectionId,expectedSectionId,StringComparison.OrdinalIgnoreCase))throw new NorravikBidException("opening_search","YH_OPENING_SECTION_MISMATCH","The opening project section does not match the generated response.");
            if(!useSectionCode&&!match.ProjectNumber.StartsWith(transactionNumber,StringComparison.OrdinalIgnoreCase))throw new NorravikBidException("opening_search","YH_OPENING_PROJECT_NUMBER_MISMATCH","The opening project section ID matched, but its bdbh does not belong to the transaction project.");
            return new NorravikOpeningSearchResult{ProjectNumber=match.ProjectNumber,ProjectName=match.Name,SectionId=match.SectionId,
                Status=match.Status,StatusName=StatusName(match.Status),OpeningAt=match.OpeningAt,Matched=true};
        }
        /// <summary>
        /// Status "0", "1" and "2" map to their own names; any other value, including null, gets
        /// the fourth name.
        /// </summary>
        private static string StatusName(string status){return status=="0"?"待开标":status=="1"?"正在开标":status=="2"?"开标已结束":"开标已终止";}
        /// <summary>
        /// Asks the opening hall for the CA-center URL and accepts it only if it is absolute HTTPS
        /// with the expected host and exact path. It then calls that URL JSONP-style with the
        /// certificate's OptionId and requires code "200" and the OptionId in the data list.
        /// </summary>
        private static void VerifyCaCenter(INorravikHttpTransport transport,NorravikCaCertificate certificate,string csrf){
            NorravikHttpResponse referenceResponse=transport.Get("/getCAUrl",new Dictionary<string,string>{{"CSRFToken",csrf}},Ajax("/login"));
            EnsureOpening(referenceResponse,"YH_OPENING_CA_URL_FAILED");
            // The body can arrive as a JSON-quoted string, so whitespace and the surrounding
            // quotes are stripped before it is parsed as a URI.
            string url=(referenceResponse.Text??"").Trim().Trim('"');Uri uri;
            if(!Uri.TryCreate(url,UriKind.Absolute,out uri)||uri.Scheme!=Uri.UriSchemeHttps||
                !string.Equals(uri.Host,"ca.zhaotx.cn",StringComparison.OrdinalIgnoreCase)||
                !string.Equals(uri.AbsolutePath,"/api/v1/ca-center/verify/ca",StringComparison.Ordinal))
                throw new NorravikBidException("opening_login","YH_OPENING_CA_URL_UNTRUSTED","The opening hall returned an untrusted CA-center URL.");
            NorravikHttpResponse response=transport.Get(url,new Dictionary<string,string>{
                {"caNo",certificate.OptionId},{"systemCode","yh"},{"callback","norravik_opening_ca_filter"},{"CSRFToken",csrf}
            },new Dictionary<string,string>{
                {"Accept","*/*"},{"Referer",BaseUrl+"/login"},{"Sec-Fetch-Site","cross-site"},
                {"Sec-Fetch-Mode","no-cors"},{"Sec-Fetch-Dest","script"}
            });
            EnsureOpening(response,"YH_OPENING_CA_CENTER_FAILED");
            // The whole body must be a single call, named either as the requested callback or as
            // "callback", that wraps one JSON object. Group 1 captures that object.
            Match match=Regex.Match((response.Text??"").Trim(),@"^(?:norravik_opening_ca_filter|callback)\s*\(\s*(\{[\s\S]*\})\s*\)\s*;?$",RegexOptions.IgnoreCase);
            if(!match.Success)throw new NorravikBidException("opening_login","YH_OPENING_CA_CENTER_INVALID","The CA center returned invalid JSONP.");
            IDictionary<string,object> data=NorravikTradingProtocol.Json(match.Groups[1].Value);object raw;
            IList values=NorravikValues.TryGet(data,"data",out raw)?raw as IList:null;
            // A code other than "200", a missing data list, or no element equal to the OptionId
            // under ordinal comparison all reject the certificate.
            if(NorravikValues.String(data,"code")!="200"||values==null||!values.Cast<object>().Any(
                item=>string.Equals(Convert.ToString(item),certificate.OptionId,StringComparison.Ordinal)))
                throw new NorravikBidException("opening_login","YH_OPENING_CA_NOT_ALLOWED","The CA center did not allow the selected certificate for systemCode=yh.");
        }
        /// <summary>
        /// Builds page-load headers. Sec-Fetch-Site is set to "none" after the profile adds its
        /// navigation headers, so the override replaces the profile's value.
        /// </summary>
        private static IDictionary<string,string> Header(string key,string value){
            Dictionary<string,string> headers=new Dictionary<string,string>{{key,value}};
            ChromeHttpProfile.AddNavigationHeaders(headers);headers["Sec-Fetch-Site"]="none";return headers;
        }
        /// <summary>
        /// Builds XHR-style JSON headers with Origin set to BaseUrl and Referer set to BaseUrl plus
        /// the given path, then adds the profile's CORS fetch headers.
        /// </summary>
        private static IDictionary<string,string> Ajax(string referer){
            Dictionary<string,string> headers=new Dictionary<string,string>{
                {"Accept","application/json, text/javascript, */*; q=0.01"},
                {"X-Requested-With","XMLHttpRequest"},
                {"Origin",BaseUrl},{"Referer",BaseUrl+referer}};
            ChromeHttpProfile.AddCorsFetchHeaders(headers);return headers;
        }
        /// <summary>
        /// A null response or any status outside 200–399 throws, so redirect statuses pass. A null
        /// response is reported as status 0, and the given code names the failing step.
        /// </summary>
        private static void EnsureOpening(NorravikHttpResponse response,string code){
            if(response==null||response.StatusCode<200||response.StatusCode>=400)throw new NorravikBidException("opening_http",
                code,"Norravik opening-hall HTTP request failed; status="+(response==null?0:response.StatusCode));
        }
    }
    internal sealed class NorravikPackageResult {
        public string EditablePath,FormalPath,RescuePath,ValidationReportPath;
    }
}
