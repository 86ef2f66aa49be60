/*
 * Adapts the framework's button-update interface onto one handler factory kept for the instance's
 * lifetime. Registering, unregistering, creating and listing update handlers all pass straight to
 * that factory, so handlers registered through one instance are seen only through that same
 * instance.
 */
using System.Collections.Generic;
using PMSActons.ViewModel;
using System.Windows;

namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// 基础框架的按钮变化通知实现类
    /// 继承于IButtonCommandUpdate接口 实现接口的各个方法 
    /// </summary>

    public class ButtonCommandUpdateFrameForm: IButtonCommandUpdate
    {
        public void RegisterButtonCommandUpdateFactory(string aToken, BarButtonInfo.UpdateHandler aCreate)
        {
            buttonfac.RegisterFactory(aToken, aCreate);
        }

        public void UnRegisterButtonCommandUpdateFactory(string aToken)
        {
            buttonfac.UnRegisterFactory(aToken);
        }

        public PMSActons.ViewModel.BarButtonInfo.UpdateHandler CreateButtonCommandUpdate(string Token)
        {
            return buttonfac.CreateButtonCommand(Token);
        }

        public Dictionary<string, BarButtonInfo.UpdateHandler> GetAllUpdateHandler()
        {
            return buttonfac.ReturnActions();
        }

        /// <summary>
        /// Created once with the object and never replaced, so all four methods share one registry.
        /// </summary>
        private ButtonCommandUpdateHandlerFactory buttonfac{ get; } = new ButtonCommandUpdateHandlerFactory();
        
    }
}
