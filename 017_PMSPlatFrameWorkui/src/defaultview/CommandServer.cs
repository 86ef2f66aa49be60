/*
 * Maps command tokens to types and builds a new command object by reflection on each request,
 * stamping it with the token it was asked for. Commands, groups and bars form a chain: a command
 * may belong to a group, a group belongs to a bar, and a command reaches its bar only through its
 * group. The About command is the one concrete command here and shows a message box when executed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PMSPlatFrameWork.ui.defaultview
{
    /// <summary>
    /// 基础框架的命令服务实现类
    /// </summary>
    public class CommandServer : ICommandServer
    {
        private Dictionary<string, Type> _commands;

        public CommandServer()
        {
            _commands = new Dictionary<string, Type>();
        }

        public void RegisterCommand(string token, System.Type type)
        {
            // The first registration of a token wins, and a later call with the same token and
            // another type is silently ignored.
            if (!_commands.ContainsKey(token))
            {
                _commands.Add(token, type);
            }
        }

        public ICommandPMS CreateCommand(string token)
        {
            if (_commands.ContainsKey(token))
            {
                Type type;
                if (_commands.TryGetValue(token, out type))
                {
                    // Needs a public parameterless constructor. A type that does not implement
                    // ICommandPMS gives null, which is returned without a token.
                    ICommandPMS ret = Activator.CreateInstance(type) as ICommandPMS;
                    if (ret != null)
                    {
                        ret.Token = token;
                    }
                    return ret;
                }

            }
            // An unregistered token gives null, so callers must check the result.
            return null;
        }
    }

    public class Command : ICommandPMS
    {
        public Command(ICommandGroupPMS group)
        {
            _group = group;
        }

        /// <summary>
        /// CreateCommand builds commands through this constructor, so such commands have no group
        /// and their Bar is null.
        /// </summary>
        public Command() { }

        public string Token
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public ImageSource LargerImage
        {
            get;
            set;
        }

        public ImageSource SmallImage
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        public bool Enable
        {
            get;
            set;
        }

        public string Hint
        {
            get;
            set;
        }

        /// <summary>
        /// The base class does nothing and reports success, and subclasses override it to act.
        /// </summary>
        public virtual bool Execute()
        {
            return true;
        }

        public int CommandIndex
        {
            get;
            set;
        }

        public ICommandGroupPMS Group
        {
            get { return _group; }
        }

        public ICommandBarPMS Bar
        {
            get { return _group?.Bar; }
        }


        private ICommandGroupPMS _group;
    }

    public class CommandGroup : ICommandGroupPMS
    {
        public CommandGroup(ICommandBarPMS commandBar)
        {
            _bar = commandBar;
        }

        public string Token
        {
            get;
            set;
        }

        public int GroupIndex
        {
            get;
            set;
        }

        public ICommandBarPMS Bar
        {
            get { return _bar; }
        }

        private ICommandBarPMS _bar;
    }

    public class CommandBar : ICommandBarPMS
    {
        public bool Show
        {
            get;
            set;
        }

        public ToolBarListAndCommands ButtonCommandActions
        {
            get;
            set;
        }
    }

    public class AboutCommand : Command
    {
        public override bool Execute()
        {
            MessageBox.Show("系统关于插件");
            return true;
        }
    }
}
