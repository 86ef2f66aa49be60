using System;

namespace PMSExtensions.Context
{
    /// <summary>
    /// 上下文帮助类静态类
    /// </summary>
    public static class ContextHelper
    {
        private static IContext Background { get => new EmptyContext(); }
        /// <summary>
        /// 获取背景值 空上下文对象
        /// </summary>
        /// <returns>返回当前背景值</returns>
        public static IContext BackgroundContext() => Background;

        /// <summary>
        /// 通过初始化上下文, 键值 以及值
        /// </summary>
        /// <param name="parentContext">上下文, 不为NULL</param>
        /// <param name="key">键,不能使无法比较名称</param>
        /// <param name="value">值, 可以指向空对象</param>
        /// <returns>分配好的上下文对象</returns>
        /// <exception cref="ArgumentNullException">参数 parentContext 或 key 为NULL</exception>
        public static IContext WithValue(IContext parentContext, IComparable key, object value)
        {
            if (parentContext == null)
            {
                throw new ArgumentNullException(nameof(parentContext));
            }

            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return new ValueContext(parentContext, key, value);
        }
    }
}
