/*
 * Describes the XML shape of a method repository for XmlSerializer. A MethodRepository root holds
 * methodgroups; each group holds methoditems, and each item holds adds, which are key/value
 * entries with an optional data type and token reference. The classes contain no logic beyond name
 * mapping and constructor defaults, which XmlSerializer applies before reading, so any value a
 * file omits keeps its default. Unlike the review classes, none of these raise change
 * notifications. Each list property carries XmlElement, so list entries sit directly inside their
 * container element with no extra wrapper.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.zb.Review
{
    /// <summary>
    /// Root element MethodRepository, carrying a methodVersion attribute and a single methodgroups
    /// child.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false, ElementName = "MethodRepository")]
    public class ReviewMethodRepository
    {
        private string _methodVersion;

        private Methodgroups _groups;
        [System.Xml.Serialization.XmlAttributeAttribute("methodVersion")]
        public string MethodVersion
        {
            get {
                return this._methodVersion;
            }
            set {
                this._methodVersion = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("methodgroups")]
        public Methodgroups Groups
        {
            get
            {
                return this._groups;
            }
            set
            {
                this._groups = value;
            }
        }

        public ReviewMethodRepository()
        {
            // A new instance reports methodVersion "1.0.0.0.1" and an empty group container; a
            // loaded file replaces the version only if it carries the attribute.
            MethodVersion = "1.0.0.0.1";
            _groups = new Methodgroups();
        }
    }

    /// <summary>
    /// Container whose XML reads as &lt;methodgroups&gt;&lt;methodgroup .../&gt;&lt;methodgroup
    /// .../&gt;&lt;/methodgroups&gt;.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlType("methodgroups")]
    public class Methodgroups
    {
        private List<Methodgroup> _methodgroupsList;

       /// <summary>
       /// XmlElement flattens the list, so each group appears as a &lt;methodgroup&gt; element
       /// directly inside &lt;methodgroups&gt;.
       /// </summary>
       [XmlElement("methodgroup")]
        public List<Methodgroup> MethodgroupsList
        {
            get
            {
                return this._methodgroupsList;
            }
            set
            {
                this._methodgroupsList = value;
            }
        }

        public Methodgroups()
        {
            _methodgroupsList = new List<Methodgroup>();
        }
    }

    /// <summary>
    /// A named group of method items; ReviewMethodRepositoryMgr selects groups by matching Key
    /// against fixed codes.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlType("methodgroup")]
    public class Methodgroup 
    {
        private string _key;

        private string _innertext;

        private string _tokenref;

        private string _addLogs;

        private string _displayName;

        private MethodItems _methodItems;
        [System.Xml.Serialization.XmlAttributeAttribute("key")]
        public string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("innertext")]
        public string Innertext
        {
            get
            {
                return this._innertext;
            }
            set
            {
                this._innertext = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("tokenref")]
        public string Tokenref
        {
            get
            {
                return this._tokenref;
            }
            set
            {
                this._tokenref = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("addLogs")]
        public string AddLogs
        {
            get
            {
                return this._addLogs;
            }
            set
            {
                this._addLogs = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DisplayName")]
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("methoditems")]
        public MethodItems MethodItems
        {
            get
            {
                return this._methodItems;
            }
            set
            {
                this._methodItems = value;
            }
        }

        /// <summary>
        /// With these empty-string defaults, a constructed or loaded group whose file lacks the key
        /// attribute still has a non-null Key, so the Key.Equals lookups in
        /// ReviewMethodRepositoryMgr do not throw on it.
        /// </summary>
        public Methodgroup()
        {
            Key = string.Empty;
            Innertext = string.Empty;
            Tokenref = string.Empty;
            AddLogs = string.Empty;
            DisplayName = string.Empty; 
            _methodItems = new MethodItems();

        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlType("methoditems")]
    public class MethodItems
    {
        private List<MethodItem> _methodItemList;

        [XmlElement("methoditem")]
        public List<MethodItem> MethodItemList
        {
            get
            {
                return this._methodItemList;
            }
            set
            {
                this._methodItemList = value;
            }
        }
        public MethodItems()
        {
            _methodItemList = new List<MethodItem>();
        }
    }

    /// <summary>
    /// One method item; MethodgroupManagerHelper finds items by Wayref and reads the "point" entry
    /// from their adds.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlType("methoditem")]
    public class MethodItem
    {
        private string _methodkey;

        private string _text;

        private string _token;

        private string _wayref;

        private string _addLogs;

        private string _displayName;

        private string _description;

        private MethodAdds _adds;
        [System.Xml.Serialization.XmlAttributeAttribute("methodkey")]
        public string MethodKey
        {
            get
            {
                return this._methodkey;
            }
            set
            {
                this._methodkey = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("text")]
        public string Text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("token")]
        public string Token
        {
            get
            {
                return this._token;
            }
            set
            {
                this._token = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("wayref")]
        public string Wayref
        {
            get
            {
                return this._wayref;
            }
            set
            {
                this._wayref = value;
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("addLogs")]
        public string AddLogs
        {
            get
            {
                return this._addLogs;
            }
            set
            {
                this._addLogs = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("DisplayName")]
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                this._displayName = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("adds")]
        public MethodAdds Adds
        {
            get
            {
                return this._adds;
            }
            set
            {
                this._adds = value;
            }
        }

        /// <summary>
        /// There is no separate plain-text property: the text lives in a private field, is written
        /// out as CDATA and is read back from the section's value.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("description")]
        public XmlCDataSection Description
        {
            get
            {
                XmlDocument xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(_description);
            }
            set
            {
                _description = value?.Value;
            }
        }

        /// <summary>
        /// Wayref starts empty, so items without a wayref attribute still compare without throwing
        /// in lookups by wayref; _description is not initialised.
        /// </summary>
        public MethodItem()
        {
            MethodKey = string.Empty;
            Text = string.Empty;
            Token = string.Empty;
            Wayref = string.Empty;
            AddLogs = string.Empty;
            DisplayName = string.Empty; 
            this.Adds = new MethodAdds();
        }
    }

    /// <summary>
    /// Entries are written as &lt;adds&gt;&lt;add .../&gt;&lt;add .../&gt;&lt;/adds&gt;. This type
    /// is separate from the Adds type used by the review classes.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("adds")]
    public class MethodAdds
    {
        private List<MethodAdd> _addList;

        [XmlElement("add")]
        public List<MethodAdd> AddList
        {
            get
            {
                return this._addList;
            }
            set
            {
                this._addList = value;
            }
        }
        public MethodAdds()
        {
            _addList = new List<MethodAdd>();
        }
    }

    /// <summary>
    /// One key/value entry; GetBiaoShuPartsValueByWayref reads Value from the entry whose Key is
    /// "point".
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("add")]
    public class MethodAdd
    {
        private string _text;

        private string _key;

        private string _value;

        private string _tokenref;

        private string _datatype;

        [System.Xml.Serialization.XmlAttributeAttribute("text")]
        public string Text
        {
            get
            {
                return this._text;
            }
            set
            {
                this._text = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("key")]
        public string Key
        {
            get
            {
                return this._key;
            }
            set
            {
                this._key = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("value")]
        public string Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("tokenref")]
        public string Tokenref
        {
            get
            {
                return this._tokenref;
            }
            set
            {
                this._tokenref = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("datatype")]
        public string Datatype
        {
            get
            {
                return this._datatype;
            }
            set
            {
                this._datatype = value;
            }
        }
        private string _displayName = "TzbReviewAdd";
        [System.Xml.Serialization.XmlAttributeAttribute("DisplayName")]
        public string DisplayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
            }
        }

        public MethodAdd()
        {
            // Every string attribute except DisplayName starts empty, so entries missing these
            // attributes in a file compare and print as empty strings rather than null.
            Text = string.Empty;
            Key = string.Empty;
            Value = string.Empty;
            Tokenref = string.Empty;
            Datatype = string.Empty;
            DisplayName = "TEvalAddNode";
        }
    }


}
