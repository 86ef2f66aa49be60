// Stand-in for the vendor toolbar action library (PMSActons / PMSActions): a toolbar button view model
// that runs its action, re-evaluates its enabled state through its update handlers, a group of buttons,
// and an image loader for the glyph files named in the toolbar configuration.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Mvvm;

namespace PMSActons.ViewModel
{
    public class BarButtonInfo : ViewModelBase
    {
        /// <summary>Asked on Update whether the button is enabled.</summary>
        public delegate bool UpdateHandler(BarButtonInfo button);

        private readonly Action _action;
        private bool _isEnabled = true;

        public BarButtonInfo(Action action)
        {
            _action = action;
            CommandInfo = new DelegateCommand(ExecuteAction, () => IsEnabled);
        }

        public event UpdateHandler UpdateEvent;

        public string Caption { get; set; }
        public ImageSource LargeGlyph { get; set; }
        public ImageSource SmallGlyph { get; set; }
        public string Token { get; set; }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
                (CommandInfo as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>Lets the button ask for a refresh of every button.</summary>
        public Action UpdateStatus { get; set; }

        public ICommand CommandInfo { get; }

        public void ExecuteAction()
        {
            _action?.Invoke();
            UpdateStatus?.Invoke();
        }

        public void Update()
        {
            var handler = UpdateEvent;
            if (handler != null) IsEnabled = handler(this);
        }
    }

    public class GroupBarButtonInfo : BarButtonInfo
    {
        public GroupBarButtonInfo(Action action) : base(action) { }

        public ObservableCollection<BarButtonInfo> Commands { get; } = new ObservableCollection<BarButtonInfo>();
    }

    public class BarViewModel : ViewModelBase
    {
        public string Name { get; set; }
        public ObservableCollection<BarButtonInfo> Commands { get; } = new ObservableCollection<BarButtonInfo>();
    }
}

namespace PMSActions
{
    public static class PMSImageHelper
    {
        /// <summary>Loads an image file (absolute, or relative to the program folder); null when absent.</summary>
        public static ImageSource GetPMSImage(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            var file = Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            if (!File.Exists(file)) return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(file, UriKind.Absolute);
            image.EndInit();
            return image;
        }
    }
}

namespace PMSActons
{
    // named in usings only
    internal static class NamespaceMarker { }
}
