/*
 * Replaces the input interface file with a template chosen by trade region and pricing standard.
 * The region comes from the Adds entry whose token is tradeRegionCode and the standard from JJGF,
 * both matched after lower-casing. With no region nothing happens, and a missing standard falls
 * back to default. Example: region R without JJGF looks for
 * AppDir\Config\Input\InputInterface\R\default followed by ExtXml.
 */
using System.IO;
using System.Linq;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;
using ServiceContract.drarolia.Public;

namespace IxraDor
{
    /// <summary>
    /// 清单计价模式解析路由，根据输入输出文件配置选择对应的文件格式
    /// </summary>
    public static class ImportBoqPricingModelRouter
    {
        private const string DefaultPricingStandard = "default";

        private const string TemplatePath = @"Config\Input\InputInterface";

        /// <summary>
        /// 根据变量配置重写输入接口文件，以适配老版本解析器的问题
        /// </summary>
        /// <param name="configuration"></param>
        public static void RouteInputInterface(Configuration configuration, string inputInterfacePath)
        {
            var regionCode = configuration?.Adds?.AddList?.FirstOrDefault(add => "tradeRegionCode".ToLower().Equals(add.Token.ToLower()))?.Value;
            if (string.IsNullOrEmpty(regionCode))
            {
                return;
            }

            var pricingStandard = configuration?.Adds?.AddList?.FirstOrDefault(add => "JJGF".ToLower().Equals(add.Token.ToLower()))?.Value;
            if (string.IsNullOrEmpty(pricingStandard))
            {
                pricingStandard = DefaultPricingStandard;
            }

            var match = Path.Combine(AppHelper.AppDir, TemplatePath, regionCode, pricingStandard + PmsConsts.ExtXml);
            // Without a matching template the existing file at inputInterfacePath is left
            // unchanged; with one, it is overwritten.
            if (!File.Exists(match))
            {
                return;
            }

            System.IO.File.Copy(match, inputInterfacePath, true);
        }
    }
}
