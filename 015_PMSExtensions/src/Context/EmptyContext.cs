using System;

namespace PMSExtensions.Context
{
    /// <summary>
    /// 空上下文类
    /// </summary>
    public class EmptyContext : IContext
    {
        /// <summary>
        /// 从上下文中获取值方法, 由于为空类型, 始终返回NULL
        /// </summary>
        /// <param name="key">键</param>
        /// <returns>返回为NULL</returns>
        public object Value(IComparable key)
        {
            return null;
        }
    }

    /// <summary>
    /// 值上下文类型
    /// </summary>
    public class ValueContext : IContext
    {
        private readonly IContext _parentContext;
        private readonly IComparable _key;
        private readonly object _value;

        /// <summary>
        /// 通过父上下文及键值初始化新实例
        /// </summary>
        /// <param name="paraContext">父上下文</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public ValueContext(IContext paraContext, IComparable key, object value)
        {
            this._parentContext = paraContext;
            this._key = key;
            this._value = value;
        }

        /// <summary>
        /// 从上下文对象中取出值
        /// </summary>
        /// <param name="key">键值</param>
        /// <returns>如果匹配, 则返回值对象, 否则返回 NULL</returns>
        public object Value(IComparable key)
        {
            if (key.GetType().IsInstanceOfType(_key) && (_key.CompareTo(key) == 0))
                return _value;

            return _parentContext?.Value(key);
        }
    }
}
