/*
 * Reads a nested menu from an XML file into view-model objects: a root Menu element holds MenuItem
 * elements, and each MenuItem may hold more MenuItem children to any depth. Every attribute stays
 * a string, so callers convert values such as Visible and CommandIndex themselves.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using DevExpress.Mvvm;

namespace PMSPlatFrameWork.ui.viewmodel
{
    [System.Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "Menu")]
    public class MenuList : ViewModelBase
    {
        #region "属性"

        [XmlElement("MenuItem")]
        public ObservableCollection<MenuItemvar> MenuItemvars { get; set; }

        #endregion
    }

    [System.Serializable]
    [XmlRoot("MenuItem")]
    public class MenuItemvar : ViewModelBase
    {
        [XmlAttribute("Token")]
        public string Token { get; set; }

        [XmlAttribute("Header")]
        public string Header { get; set; }

        [XmlAttribute("Visible")]
        public string Visible { get; set; }

        [XmlAttribute("Hint")]
        public string Hint { get; set; }

        [XmlAttribute("CommandIndex")]
        public string CommandIndex { get; set; }

        [XmlAttribute("Image")]
        public string Image { get; set; }

        [XmlElement("MenuItem")]
        public ObservableCollection<MenuItemvar> MenuItemvars { get; set; }

        /// <summary>
        /// Because the child list is created here, a leaf item built by this constructor has an
        /// empty list rather than null.
        /// </summary>
        public MenuItemvar()
        {
            MenuItemvars = new ObservableCollection<MenuItemvar>();
        }
    }

    public static class MenuListHelper
    {
        public static MenuList LoadMenuList(string fileName)
        {
            // A missing file gives a MenuList whose MenuItemvars is null, since MenuList creates
            // no collection, so callers must allow for null.
            if (!File.Exists(fileName))
            {
                return new MenuList();
            }

            XmlSerializer serial = new XmlSerializer(typeof (MenuList));

            using (FileStream fs = File.OpenRead(fileName))
            {
                var reader = new XmlTextReader(fs);
                // A null resolver stops the reader from fetching external DTDs or entities that
                // the file refers to.
                reader.XmlResolver = null;
                return (MenuList) serial.Deserialize(reader);
            }
        }
    }
}
