/*
 * Represents one menu entry for the menu XAML: header, image, hint and index strings from
 * Menu.xml; an Enable flag set by SetCommand and SetEnable; and MyCommand, which SetCommand
 * assigns. Children nest in MenuChild to form the tree.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using PMSActons.ViewModel;
using PMSActons;

namespace PMSPlatFrameWork.ui.viewmodel
{
      // 定义一个类用于创建下拉菜单（它是XAML中的阴模引擎读取数据源）
    public class MenuHead:ViewModelBase
    {
        public MenuHead()
        {
         
            MenuChild = new ObservableCollection<MenuHead>();
            // Items never matched to a toolbar token keep this default.
            Enable = true;
        }
        public string Token{ get; set; }
        public string Header { get; set; }
        public string Image { get; set; }
        public string Visible { get; set; }


        public string Hint { get; set; }

        public bool Enable { get; set; }
        public string CommandIndex { get; set; }

        private ICommand _myCommand;
        public ICommand MyCommand
        {
            get { return _myCommand; }
            set
            {
                _myCommand = value;
                RaisePropertyChanged("MyCommand");
            }
        }

        public BarButtonInfo MyUpdateCommand { get; set; }
        //下拉菜单始终是一个泛型列表
        public ObservableCollection<MenuHead> MenuChild { get; set; }
    }
}
