namespace PMSCAService.ZJHRMobileCA
{
    /// <summary>
    /// 浙江省人事厅扫码CA：错误信息与证书标识（与 ZjhrcaiWebPort 相同）
    /// </summary>
    public partial class DortazoMobileCA
    {
        public string GetLastErrorText()
        {
            return "初始化CA失败！";
        }

        public string GetServiceIdentifier()
        {
            return "";
        }

        public string GetAcJgdmh()
        {
            return "";
        }
    }
}
