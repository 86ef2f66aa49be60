namespace PMSPlatFrameWork.ui
{
    /// <summary>
    /// 导航组点击
    /// </summary>
    public delegate void NavGroupClick(INavItemGroup navItemGroup);
}
