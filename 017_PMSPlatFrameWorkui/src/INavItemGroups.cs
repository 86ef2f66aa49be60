/*
 * Contract for an ordered set of navigation groups that are added, removed or cleared, counted
 * through Count and reached by integer position.
 */
namespace PMSPlatFrameWork.ui
{
    public interface INavItemGroups
    {
        /// <summary>
        /// 添加组
        /// </summary>
        void AddGroup(INavItemGroup navItemGroup);

        /// <summary>
        /// 删除组
        /// </summary>
        void RemoveGroup(INavItemGroup navItemGroup);

        /// <summary>
        /// 清除所有组
        /// </summary>
        void Clear();

        /// <summary>
        /// 组内含组的个数
        /// </summary>
        int Count
        {
            get;
        }

        /// <summary>
        /// 返回组
        /// </summary>
        INavItemGroup this[int i]
        {
            get;
            // The setter lets a caller replace the group at a position in place.
            set;
        }
    }
}
