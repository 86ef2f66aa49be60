/*
 * A wizard step is a view part that can block moving on through Check and receives string
 * key-value parameters.
 */
namespace PMSPlatFrameWork.ui
{
    public interface IWizardView:IEasyViewPart
    {
        /// <summary>
        /// 进入下一个控件之前条件检查
        /// </summary>
        bool Check();

        /// <summary>
        /// 增加参数
        /// </summary>
        void AddParams(string key, string value);
    }
}
