namespace ServiceContract.drarolia.Consts
{
    /// <summary>
    /// 项目使用的 CA 类型
    /// </summary>
    public enum CaType
    {
        None = 0
    }
}

namespace ServiceContract.drarolia.Const
{
    /// <summary>
    /// CA 类型编号（写入 PmsConsts.CaType）
    /// </summary>
    public enum CaTypeList
    {
        DORTAZO = 1,
        ZJHRCAIWEB = 2
    }
}
