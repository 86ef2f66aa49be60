/*
 * Contract for a container of view parts, each added with a token, label, refer string and
 * description. Parts are then looked up, activated or removed by part object, refer string, token
 * or position, one part is returned as active, and a header can be shown or hidden.
 */
namespace PMSPlatFrameWork.ui
{
    public interface IViewPartComposit
    {
        /// <summary>
        /// 返回视图数目
        /// </summary>
        int GetViewPartCount();

        /// <summary>
        /// Both AddViewPart and InsertViewPart store the same four strings with the part, and
        /// InsertViewPart also takes the index where it goes.
        /// </summary>
        void AddViewPart(string token, string label, string refer, string desc, IEasyViewPart viewPart);

        void InsertViewPart(int index, string token, string label, string refer, string desc, IEasyViewPart viewPart);

        /// <summary>
        /// 删除视图
        /// </summary>
        void RemoveViewPart(IEasyViewPart viewPart);

        /// <summary>
        /// 通过引用来删除视图
        /// </summary>
        void RemoveViewPart(string aRef);

        /// <summary>
        /// 移除所有的视图
        /// </summary>
        void RemoveAll();

        /// <summary>
        /// 获取活动的视图部件
        /// </summary>
        IEasyViewPart GetActiveViewPart();

        /// <summary>
        /// 取指定的视图部件
        /// </summary>
        IEasyViewPart GetViewPart(int i);

        /// <summary>
        /// Lookup by token, as opposed to GetViewPartByRef, which matches the refer string given
        /// when the part was added.
        /// </summary>
        IEasyViewPart GetViewPart(string token);

        /// <summary>
        /// 根据ARef取视图
        /// </summary>
        IEasyViewPart GetViewPartByRef(string ARef);

        /// <summary>
        /// 是否显示头
        /// </summary>
        bool ShowHeader
        {
            get;
            set;
        }

        /// <summary>
        /// Three overloads activate a part by object, refer string or index, matching the ways
        /// parts are looked up.
        /// </summary>
        void ActiveViewPart(IEasyViewPart viewPart);

        void ActiveViewPart(string refer);

        void ActiveViewPart(int i);
    }
}
