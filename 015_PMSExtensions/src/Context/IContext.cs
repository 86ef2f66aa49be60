using System;

namespace PMSExtensions.Context
{
    /// <summary>
    /// 上下文定义接口
    /// </summary>
    public interface IContext
    {
        /// <summary>
        /// 根据键值查找上下文对象值
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>找到的值, 未找到则返回NULL</returns>
        object Value(IComparable key);
    }
}
