/*
 * Maps service token strings to CA service objects. The constructor builds the whole map once, and
 * CreateCaService hands out the stored instance. Callers asking for the same token get the same
 * object, so any state that service keeps between calls is shared by all of them.
 */
using PMSCommonApi.Consts;
using System;
using System.Collections.Generic;
using PMSCommonApi.CA;
using PMSCAService.PMCA;

namespace PMSCAService
{
    /// <summary>
    /// CA服务工厂
    /// </summary>
    public class CAServiceFactory:ICaServiceFactory
    {
        /// <summary>
        /// CA服务
        /// </summary>
        private Dictionary<String, ICaService> caLists = new Dictionary<string, ICaService>();
        /// <summary>
        /// The two Pmca tokens get separate Pmca objects. Dictionary.Add throws on a repeated key,
        /// so every ServiceToken constant used here must be distinct or construction fails.
        /// </summary>
        public CAServiceFactory()
        {
            caLists.Add(ServiceToken.SvrTokenPmca, new Pmca());
            caLists.Add(ServiceToken.SvrTokenPmcalh, new Pmca());
            caLists.Add(ServiceToken.SvrTokenTimevalezjca, new TIMEVALEZJCA.TIMEVALEZJCA());
            //手机证书
            caLists.Add(ServiceToken.SvrTokenTimevalezjmobileca, new TIMEVALEZJMobileCA.TIMEVALEZJMobileCA());
            //浙江省人事厅数字认证
            caLists.Add(ServiceToken.SvrTokenIPassCAHR, new ZJHRCAIWebPort.ZjhrcaiWebPort());
            //泛微eSign CA
            caLists.Add(ServiceToken.SvrTokenESignCA, new ESignCA.ESignCA());
            //西安数安
            caLists.Add(ServiceToken.SvrTokenAhca, new NORVITEC.Norvitec());
            //广东数安
            caLists.Add(ServiceToken.SvrTokenGdhrca, new GDHRCA.GDHRCA());    
            // 浙江省人事厅扫码审核
            caLists.Add(ServiceToken.SvrTokenIPassCAHRMobile, new ZJHRMobileCA.DortazoMobileCA());
        }
        /// <summary>
        /// A token that is not in the map gives null instead of an exception, so callers must check
        /// the result.
        /// </summary>
        public ICaService CreateCaService(string token)
        {
            if(caLists.ContainsKey(token))
            {
                return caLists[token];
            }
            else
            {
                return null;
            }
        }

    }
}
