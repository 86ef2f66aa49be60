namespace ServiceContract.drarolia.Check.Enum
{
    /// <summary>
    /// 检查项状态
    /// </summary>
    public enum CheckStatusEnum
    {
        NotChecked,
        Checking,
        Checked
    }

    /// <summary>
    /// 检查结果
    /// </summary>
    public enum CheckResultEnum
    {
        None,
        Pass,
        Fail
    }
}
