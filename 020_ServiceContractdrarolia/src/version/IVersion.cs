namespace ServiceContract.drarolia.version
{
    /// <summary>
    /// 版本信息
    /// </summary>
    public interface IVersion
    {
         /// <summary>
        /// 地区名称
        /// </summary>
        string AreaName{ get;}
         /// <summary>
        /// 地区代码
        /// </summary>
        string AreaNo{ get;}
        /// <summary>
        /// 别名
        /// </summary>
        string AliasName { get;}
        /// <summary>
        /// 版本
        /// </summary>
        string VerNo{ get;}
        /// <summary>
        /// 软件名称
        /// </summary>
        string SoftName { get; }
        /// <summary>
        /// 有效性
        /// </summary>
        bool Loaded { get;}
       
    }
}
