/*
 * Keeps a registry from module tokens to types and builds module parts from it by reflection. A
 * created module gets a fresh instance from the type's parameterless constructor and is stamped
 * with token, text, reference and description. Any failure is logged and returns null instead of
 * throwing. Registrations are logged at debug level, and a duplicate token keeps the first type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class PlatformModuleService : IPlatformModuleService,IPlatformModuleServiceVer2
    {
        private readonly Dictionary<string, Type> _modules;
        private ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public PlatformModuleService()
        {
            _modules = new Dictionary<string, Type>();
        }

        public void RegisterModule(string token, Type type)
        {
            // A duplicate token keeps the existing type; the log line names both types.
            if (!_modules.ContainsKey(token))
            {
                _modules.Add(token, type);
                _log.Debug("模块" + token + " " + type.FullName + "注册成功！");
            }
            else
                _log.Debug("模块" + token + " " + type.FullName + "未注册，已存在相同标识" + token + "的模块" + _modules[token].FullName + "！");
        }

        public void UnRegisterModule(string token)
        {
            if (_modules.ContainsKey(token))
            {
                var typeFullname = _modules[token].FullName;
                _modules.Remove(token);
                _log.Debug("模块" + token + " " + typeFullname + "反注册成功！");
            }
            else
                _log.Debug("模块" + token + "反注册失败，不存在对应的模块注册信息！");
        }

        public int ModuleCount => _modules.Count;

        /// <summary>
        /// Walks the keys to position i and returns an empty string past the end or for negative i:
        /// with keys A, B, C, i = 1 gives B and i = 5 gives "". Dictionary order need not follow
        /// registration order after removals.
        /// </summary>
        public string GetModuleToken(int i)
        {
            var index = 0;
            foreach (var moduleKey in _modules.Keys)
            {
                if (i == index)
                {
                    return moduleKey;
                }
                index++;
            }
            return "";
        }


        public IModulePart CreateModule(IWorkBenchWindow workBenchWindow, string token, string text,string refer,string desc="")
        {
            if (_modules.ContainsKey(token))
            {

                _log.Debug("存在模块" + token + "注册信息！");
                Type createType;
                if (_modules.TryGetValue(token, out createType))
                {
                    _log.Debug("模块" + token + "注册类型为" + createType.FullName + "！");
                    try
                    {

                        // Activator needs a public parameterless constructor; a type that is not
                        // an IModulePart yields null through the as cast and is reported without
                        // an exception.
                        var module = Activator.CreateInstance(createType) as IModulePart;
                        if (module == null)
                        {
                            _log.Debug("模块" + token + " " + createType.FullName + ", 创建失败，调用无参构造方法返回null！");
                            return null;
                        }
                        module.ViewToken = token;
                        module.ViewText = text;
                        module.ViewRef = refer;
                        module.ViewDesc = desc;
                        _log.Debug("模块" + token + " " + createType.FullName + ", 创建成功！");
                        return module;
                    }
                    catch (Exception ex)
                    {
                        // A missing constructor or a throwing one, wrapped in
                        // TargetInvocationException, ends here, and the caller only sees null.
                        _log.Error("模块创建失败", ex);
                        if (ex.InnerException != null)
                        {
                            _log.Error("内部错误", ex);
                        }
                        return null;
                    }
                }
                else
                {
                    _log.Debug("找不到模块" + token + "注册类型！");
                    return null;
                }
            }
            else
            {
                _log.Debug("不存在模块" + token + "注册信息！");
                return null;
            }

        }

        public bool ModuleHasRegistered(string token)
        {
            return _modules.ContainsKey(token);
        }
    }
}
