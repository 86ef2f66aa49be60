/*
 * Adds a separate check for whether a token is already registered.
 */
using System;

namespace PMSPlatFrameWork.ui
{
    public interface IPlatformModuleServiceVer2
    {
        /// <summary>
        /// 测试是否已经注册模块
        /// </summary>
        bool ModuleHasRegistered(String token);
    }
}
