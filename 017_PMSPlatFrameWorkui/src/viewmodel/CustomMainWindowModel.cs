/*
 * Builds the menu tree MyMenu from Config\UI\Menu.xml under the application base directory, and
 * keeps it in step with the toolbar through Messenger.Default. When the toolbar sends
 * ToolBarListAndCommands, SetCommand gives each menu item with a registered Token its own command
 * around the same action. When the toolbar sends its Bars after an update, SetEnable copies each
 * button's IsEnabled onto matching menu items, and MyMenu is then broadcast. This model only
 * receives messages sent after its constructor registers it.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;

using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using PMSActons;
using PMSActons.ViewModel;

namespace PMSPlatFrameWork.ui.viewmodel
{
    public class CustomMainWindowModel:ViewModelBase
    {
        private ObservableCollection<MenuHead> _myMenu ;

        public CustomMainWindowModel()
        {
            // Registration comes before the file check, so a missing Menu.xml still leaves both
            // handlers registered, running over an empty MyMenu.
            Messenger.Default.Register<ToolBarListAndCommands>(this, OnBindingAction);
            Messenger.Default.Register<ObservableCollection<BarViewModel>>(this, OnSetButtonState);
           
            MyMenu = new ObservableCollection<MenuHead>();
            // The path is resolved against the executable's directory, not the current working
            // directory.
            string xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config\\UI\\Menu.xml");
            if (!File.Exists(xmlPath)) return;
            MenuList MenuList = MenuListHelper.LoadMenuList(xmlPath);
            ConversionClass(MyMenu, MenuList.MenuItemvars);
 
        }
        /// <summary>
        /// Copies the loaded items depth-first into MenuHead objects. It requires every item's
        /// MenuItemvars to be non-null, because Count is read unguarded.
        /// </summary>
        public void ConversionClass(ObservableCollection<MenuHead> TempMenu, ObservableCollection<MenuItemvar> menuList)
        {
            foreach (var menu in menuList)
            {
                var head = new MenuHead
                {
                    CommandIndex = menu.CommandIndex,
                    Header = menu.Header,
                    Hint = menu.Hint,
                    Token = menu.Token,
                    Visible = menu.Visible,
                    Image = menu.Image,
                };
                TempMenu.Add(head);
                // MenuHead's constructor already creates MenuChild, so the recursion can add into
                // it directly.
                if (menu.MenuItemvars.Count > 0)
                {
                    ConversionClass(head.MenuChild,  menu.MenuItemvars);
                }
            }
        }

        private void OnBindingAction(ToolBarListAndCommands toolBar)
        {
            SetCommand(toolBar, MyMenu);
        }
        private void OnSetButtonState(ObservableCollection<BarViewModel> bar)
        {
            SetEnable(bar, MyMenu);
            Messenger.Default.Send<ObservableCollection<MenuHead>>(MyMenu);
        }

        /// <summary>
        /// Matches by ordinal, case-sensitive Token comparison across every group. If several
        /// buttons share a token, the last one scanned sets Enable. Menu items with no matching
        /// button keep their current Enable.
        /// </summary>
        public void SetEnable(ObservableCollection<BarViewModel> toolBar, ObservableCollection<MenuHead> myMenuHead)
        {
            foreach (var obj in myMenuHead)
            {
                if (!string.IsNullOrEmpty(obj.Token))
                {
                    foreach (var bar in toolBar)
                    {
                        foreach (var buttonInfo in bar.Commands)
                        {
                            // Button tokens are never null here, because SetToolbar only creates
                            // buttons whose token passed ContainsKey.
                            if (buttonInfo.Token.Equals(obj.Token))
                            {
                                obj.Enable = buttonInfo.IsEnabled;
                            }
                        }
                    }
                }

                if (obj.MenuChild.Count > 0)
                {
                    SetEnable(toolBar,   obj.MenuChild);
                }
            }
        }

        /// <summary>
        /// Walks the whole tree, including children of items that have no token, and wires only
        /// items whose Token has a registered action.
        /// </summary>
        public void SetCommand(ToolBarListAndCommands toolBar,ObservableCollection<MenuHead> myMenuHead)
        {
            foreach (var obj in myMenuHead)
            {
                var menuHead = obj;
                if (!string.IsNullOrEmpty(menuHead.Token))
                {
                    if (toolBar.ButtonActions.ContainsKey(menuHead.Token))
                    {
                        menuHead.MyUpdateCommand = new BarButtonInfo(toolBar.ButtonActions[menuHead.Token]);
                        // Unlike SetToolbar, this uses the indexer, so a token with an action but
                        // no update handler throws KeyNotFoundException.
                        menuHead.MyUpdateCommand.UpdateEvent += toolBar.ButtonUpdateHandlers[menuHead.Token];
                        menuHead.MyUpdateCommand.Token=menuHead.Token;
                        // Takes the initial Enable from the configured button with the same token;
                        // the last matching group wins. Every group needs a non-null Button list
                        // and non-null tokens, or Find throws.
                        foreach (var group in toolBar.ToolBarList.ButtonGroups)
                        {
                            var info = group.ButtonGroups.Find(a => a.Token.Equals(menuHead.Token));
                            if (info != null)
                            {
                                menuHead.Enable = info.Enable;
                            }
                        }
                        // Menu clicks run the same action as the toolbar button, through this menu
                        // item's own BarButtonInfo.
                        menuHead.MyCommand = new DelegateCommand(menuHead.MyUpdateCommand.ExecuteAction);
                    }
                }
                
                if (menuHead.MenuChild.Count > 0)
                {
                    SetCommand(toolBar, obj.MenuChild);
                }
            }
        }

       
        //定义一个对象集合做为现实到界面上的数据源 
        public ObservableCollection<MenuHead> MyMenu
        {
            get { return _myMenu; }
            set
            {
                // The change notification lets a bound menu pick up a replaced collection; only
                // the constructor assigns it here.
                _myMenu = value;
                RaisePropertyChanged("MyMenu");
            }
        }
    }
}
