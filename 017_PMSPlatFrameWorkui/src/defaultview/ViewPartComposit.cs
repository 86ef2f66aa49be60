/*
 * Hosts view parts as tabs of one TabControl and keeps a parallel list of the same parts, so list
 * position i and tab i always hold the same part, and each part's Index stores that position.
 * Adding or inserting first clears every Active flag and tab selection, stamps token, label,
 * reference and description on the part, then renumbers. Activating by reference or by index
 * selects a tab and appends the part to a history list. Removal walks that history backwards to
 * reselect the most recently activated tab still present.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class ViewPartComposit : UserControl, IViewPartComposit
    {
        /// <summary>
        /// Activation history, appended to on every activation and never trimmed; parts whose tabs
        /// are gone no longer match any tab during the reselect scan.
        /// </summary>
        private readonly List<IEasyViewPart> _lastShowIndexlList = new List<IEasyViewPart>();

        /// <summary>
        /// Holds the same parts in the same order as the tab items; Setindex relies on this to keep
        /// each part's Index equal to its tab position.
        /// </summary>
        private readonly List<IEasyViewPart> _listViews = new List<IEasyViewPart>();

        private bool _showheader;

        private TabControl _tabControl = new TabControl();

        /// <summary>
        /// The tab control becomes the content of the given control; with null it is built but
        /// placed nowhere. Each construction merges another copy of the style dictionary, and no
        /// header style is applied until ShowHeader is set.
        /// </summary>
        public ViewPartComposit(ContentControl content)
        {
            //加载资源样式
            Application.Current.Resources.MergedDictionaries.Add(
                new ResourceDictionary {Source = new Uri(@"/PMSPlatFrameWork;component/ui/style/TabControl.xaml", UriKind.Relative)});
            if (content != null)
                content.Content = _tabControl;
            _showheader = true;
        }


        public int GetViewPartCount()
        {
            return _tabControl.Items.Count;
        }

        public void AddViewPart(string token, string label, string refer, string desc, IEasyViewPart viewPart)
        {
            // Skips only when both token and reference match an existing part, ignoring case: with
            // ("Orders","A1") present, ("orders","a1") returns here while ("orders","a2") becomes
            // a second tab.
            if (CheckViewExists(token, refer)) return;
            SetoldFalse();
            viewPart.ViewToken = token;
            viewPart.ViewText = label;
            viewPart.ViewRef = refer;
            viewPart.ViewDesc = desc;

            // A null label falls back to a fixed placeholder header; the part itself is the tab
            // content, which is how the lookups find it again.
            var item = new TabItem {Header = label ?? "插页", Content = viewPart};
            _tabControl.Items.Add(item);
            _listViews.Add(viewPart);
            Setindex();
        }

        public void InsertViewPart(int index, string token, string label, string refer, string desc, IEasyViewPart viewPart)
        {
            // No token and reference check is made here, and index must lie in 0..Count or Insert
            // throws; later parts shift up and are renumbered.
            SetoldFalse();
            viewPart.ViewToken = token;
            viewPart.ViewText = label;
            viewPart.ViewRef = refer;
            viewPart.ViewDesc = desc;

            var item = new TabItem {Header = label ?? "插页", Content = viewPart};
            _tabControl.Items.Insert(index, item);
            _listViews.Insert(index, viewPart);
            Setindex();
        }

        public void RemoveViewPart(string aRef)
        {
            RemoveViewPart(GetViewPartByRef(aRef));
        }

        public void RemoveViewPart(IEasyViewPart viewPart)
        {
            if (viewPart == null) return;
            // Removal goes by the stored Index, so it depends on Setindex keeping Index in step
            // with tab order; removing index 1 of three turns the former index 2 into 1.
            _tabControl.Items.RemoveAt(viewPart.Index);
            _listViews.Remove(viewPart);
            Setindex();

            // Scans the history from newest to oldest and selects the first tab whose content is
            // that part; if none matches, no tab is explicitly selected.
            for (var i = _lastShowIndexlList.Count - 1; i >= 0; i--)
                foreach (TabItem item in _tabControl.Items)
                    if (item != null && item.Content == _lastShowIndexlList[i])
                    {
                        item.IsSelected = true;
                        return;
                    }
        }


        /// <summary>
        /// Tabs and parts are cleared, but the activation history is kept.
        /// </summary>
        public void RemoveAll()
        {
            _tabControl.Items.Clear();
            _listViews.Clear();
        }

        #region 接口

        /// <summary>
        /// Returns the content of the first selected tab; null when no tab is selected.
        /// </summary>
        public IEasyViewPart GetActiveViewPart()
        {
            foreach (TabItem item in _tabControl.Items)
                if (item != null && item.IsSelected)
                    return item.Content as IEasyViewPart;
            return null;
        }

        /// <summary>
        /// Only TabItems are ever added, so the cast holds; an index outside 0..Count-1 throws.
        /// </summary>
        public IEasyViewPart GetViewPart(int i)
        {
            var item = _tabControl.Items[i];
            return ((TabItem) item).Content as IEasyViewPart;
        }

        /// <summary>
        /// Case-insensitive token match where the first hit wins; null entries compare as no match.
        /// </summary>
        public IEasyViewPart GetViewPart(string token)
        {
            foreach (var part in _listViews)
                if (token.Equals(part?.ViewToken, StringComparison.OrdinalIgnoreCase))
                    return part;
            return null;
        }

        public IEasyViewPart GetViewPartByRef(string aRef)
        {
            foreach (var part in _listViews)
                if (aRef.Equals(part?.ViewRef, StringComparison.OrdinalIgnoreCase))
                    return part;
            return null;
        }

        /// <summary>
        /// FindResource searches up to application resources and throws if the key is missing, so
        /// both styles must be reachable.
        /// </summary>
        private void SetHeaderStyle()
        {
            if (_showheader)
                _tabControl.Style = (Style) FindResource("TabControlStyleHasHeader");
            else
                _tabControl.Style = (Style) FindResource("TabControlStyleNoHeader");
        }

        public bool ShowHeader
        {
            get { return _showheader; }
            set
            {
                _showheader = value;
                SetHeaderStyle();
            }
        }

        /// <summary>
        /// Selects the first tab whose part reference matches ignoring case, marks it Active and
        /// records it; with no match nothing changes.
        /// </summary>
        private void ActiveByRef(string refer)
        {
            foreach (TabItem item in _tabControl.Items)
            {
                var ewpart = item.Content as IEasyViewPart;
                if (ewpart != null && ewpart.ViewRef.Equals(refer, StringComparison.OrdinalIgnoreCase))
                {
                    ewpart.Active = true;
                    item.IsSelected = true;
                    _lastShowIndexlList.Add(ewpart);
                    break;
                }
            }
        }

        public void ActiveViewPart(IEasyViewPart viewPart)
        {
            if (viewPart == null)
                return;
            ActiveByRef(viewPart.ViewRef);
        }

        public void ActiveViewPart(string refer)
        {
            ActiveByRef(refer);
        }

        /// <summary>
        /// Out-of-range indexes are ignored; unlike the reference path, the part's Active flag is
        /// not set.
        /// </summary>
        public void ActiveViewPart(int i)
        {
            if (i < 0 || i > _tabControl.Items.Count - 1) return;
            var item = (TabItem) _tabControl.Items[i];
            item.IsSelected = true;
            _lastShowIndexlList.Add(item.Content as IEasyViewPart);
        }

        #endregion

        #region 私有实现

        private bool CheckViewExists(string token, string refer)
        {
            foreach (var viewPart in _listViews)
                if (token.Equals(viewPart.ViewToken, StringComparison.OrdinalIgnoreCase) &&
                    refer.Equals(viewPart.ViewRef, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        private void Setindex()
        {
            for (var i = 0; i < _listViews.Count; i++)
                _listViews[i].Index = i;
        }

        private void SetoldFalse()
        {
            foreach (var viewPart in _listViews)
                viewPart.Active = false;
            foreach (TabItem item in _tabControl.Items)
            {
                if (item != null)
                    item.IsSelected = false;
            }
        }

        #endregion
    }
}
