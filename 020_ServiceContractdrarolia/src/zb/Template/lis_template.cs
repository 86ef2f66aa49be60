using ServiceContract;

namespace ServiceContract.drarolia.zb.Template
{
    /// <summary>
    /// Template
    /// </summary>
    public interface ITemplate
    {
        /// <summary>
        /// 范文数据
        /// </summary>
        ServiceContract.drarolia.Template.TemplateConfiguration Configuration { get; set; }
        /// <summary>
        /// 模板路径
        /// </summary>
        string TemplatePath { get; set; }
    }

    /// <summary>
    /// Template服务
    /// </summary>
    public interface ITemplateService
    {
        /// <summary>
        /// 范文模板路径
        /// </summary>
        string TemplateRootPath { get; set; }
        /// <summary>
        /// 获取范文
        /// </summary>
        /// <returns></returns>
        ITemplate GetTemplate();
    }

}
