/*
 * Contract for a registry that maps string tokens to module types and builds a module part for a
 * workbench window from a registered token.
 */
using System;

namespace PMSPlatFrameWork.ui
{
    public interface IPlatformModuleService
    {
        /// <summary>
        /// 注册模块
        /// </summary>
        void RegisterModule(String token, Type type);

        /// <summary>
        /// 注销模块
        /// </summary>
        void UnRegisterModule(String token);

        /// <summary>
        /// 模块的个数
        /// </summary>
        int ModuleCount 
        { 
            // Together with GetModuleToken, ModuleCount lets callers walk every registered token
            // by position.
            get;
        }

        /// <summary>
        /// 取得注册的模块令牌
        /// </summary>
        String GetModuleToken(int i);

        /// <summary>
        /// 新建一个模块
        /// </summary>
        IModulePart CreateModule(IWorkBenchWindow workBenchWindow, String token, String text, String refer, String desc="");
    }
}
