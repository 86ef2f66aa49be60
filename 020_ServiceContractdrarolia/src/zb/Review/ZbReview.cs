/*
 * Defines the XML-serializable model of a review configuration and the placeholder substitution
 * applied to its description texts. ZbReviewConfiguration holds a ReviewFlow with one
 * ReviewRegion, plus a Reviews list. Each ZbReview carries a ReviewMethod, a ReviewPoint, a
 * ReviewContents list of chapters and an adds list of key/value pairs. Descriptions live in an
 * XmlIgnore string Des and are written through a Description property as a CDATA element, while
 * several Des setters replace each "{Key}" in the text with the matching add entry's Value.
 * AddCategory and ZbReviewContent are linked only through the DevExpress default Messenger, by a
 * NeedDescriptionBH message sent after a category description is substituted.
 */
using System;
using System.Collections.Generic;
using DevExpress.Mvvm;
using ServiceContract.drarolia.Public;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.zb.Review
{
    /// <summary>
    /// Container for one adds element: its attributes plus the add entries whose Key/Value pairs
    /// AddCategory.Des and the ZbReviewContent message handler substitute into description texts.
    /// Every setter raises a change notification for bound views.
    /// </summary>
    [Serializable]
    [XmlRoot("adds")]
    public class Adds : ViewModelBase
    {
        #region Fields

        private string _innertext;
        private string _methodkey;
        private string _wayref;
        private string _text;

        #endregion

        /// <summary>
        ///   属性名称: 内文文本
        ///   属性标识: innertext
        /// </summary>
        [XmlAttribute("innertext")]
        public string Innertext
        {
            get
            {
                return _innertext;
            }
            set
            {
                _innertext = value;
                RaisePropertiesChanged("Innertext");
            }
        }

        /// <summary>
        ///   属性名称: 方法定义键
        ///   属性标识: methodkey
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get
            {
                return _methodkey;
            }
            set
            {
                _methodkey = value;
                RaisePropertiesChanged("Methodkey");
            }
        }

        /// <summary>
        ///   属性名称: 需求取值方式
        ///   属性标识: wayref
        /// </summary>
        [XmlAttribute("wayref")]
        public string Wayref
        {
            get
            {
                return _wayref;
            }
            set
            {
                _wayref = value;
                RaisePropertiesChanged("Wayref");
            }
        }

        /// <summary>
        ///  属性名称 :名称
        ///  属性标识:text
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                RaisePropertiesChanged("Text");
            }
        }

        /// <summary>
        /// Each add child element becomes one Add entry, with no wrapping list element. The list
        /// order matters because substitution walks it from front to back.
        /// </summary>
        [XmlElement("add")]
        public List<Add> AddList
        { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public Adds()
        {
            // Empty strings rather than nulls mean a new instance serializes these as empty
            // attributes instead of leaving them out.
            Innertext = string.Empty;
            Methodkey = string.Empty;
            Wayref = string.Empty;
            Text = string.Empty;
            // AddList starts empty, not null, so a new instance can be walked by the substitution
            // loops without a null check.
            AddList =new List<Add>();
        }
    }


    /// <summary>
    /// One key/value substitution entry: Key is matched as "{Key}" inside a description and
    /// replaced by Value. Text and Value each have two properties over one field, so both spellings
    /// of the attribute name are accepted when reading.
    /// </summary>
    [Serializable]
    [XmlRoot("Add")]
    public class Add : ViewModelBase
    {
        #region 内部变量

        private string _innerttext;
        private string _text;
        private string _key;
        private string _value;
        private string _tokenref;
        private string _datatype;
 

        #endregion

        /// <summary>
        ///   属性名称: innertext
        ///   属性标识: innertext
        /// </summary>
        [XmlAttribute("innertext")]
        public string Innertext
        {
            get { return _innerttext; }
            set
            {
                _innerttext = value;
                RaisePropertiesChanged("Innertext");
            }
        }
        /// <summary>
        ///  属性名称 :名称
        ///  属性标识:text
        /// </summary>
        [XmlAttribute("text")]
        public string Text1
        {
            // Alias bound to the lower-case text attribute. It shares _text with Text and raises
            // the Text notification, so a value read from either spelling shows up through Text.
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertiesChanged("Text");
            }
        }
        /// <summary>
        ///  属性名称 :名称
        ///  属性标识:text
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertiesChanged("Text");
            }
        }

        /// <summary>
        /// XmlSerializer calls ShouldSerializeText1 before writing Text1, and false means only the
        /// capitalized Text attribute is ever written, while text is still accepted on load. If an
        /// element carries both attributes, the one assigned last wins.
        /// </summary>
        public bool ShouldSerializeText1()
        {
            return false;
        }
        /// <summary>
        ///   属性名称: 替换的关键字
        ///   属性标识: key
        /// </summary>
        [XmlAttribute("key")]
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                RaisePropertiesChanged("Key");
            }
        }
        /// <summary>
        /// 要替换的结果
        /// </summary>
        [XmlAttribute("value")]
        public string Value1
        {
            // Alias bound to the lower-case value attribute. It shares _value with Value and
            // raises the Value notification.
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertiesChanged("Value");
            }
        }
        /// <summary>
        /// 要替换的结果
        /// </summary>
        [XmlAttribute("Value")]
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertiesChanged("Value");
            }
        }

        /// <summary>
        /// Suppresses writing the lower-case value attribute, so saved files carry only Value,
        /// while both spellings load into the same field.
        /// </summary>
        public bool ShouldSerializeValue1()
        {
            return false;
        }
        /// <summary>
        ///   属性名称: 标记关联
        ///   属性标识: tokenref
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set
            {
                _tokenref = value;
                RaisePropertiesChanged("Tokenref");
            }
        }

        /// <summary>
        ///   属性名称: 数据类型
        ///   属性标识: datatype
        /// </summary>
        [XmlAttribute("datatype")]
        public string Datatype
        {
            get { return _datatype; }
            set
            {
                _datatype = value;
                RaisePropertiesChanged("Datatype");
            }
        }

        /// <summary>
        /// The initial value is the only one DisplayName ever has, because its setter discards what
        /// it is given.
        /// </summary>
        private string _displayName = "TzbReviewAdd";
        /// <summary>
        /// 元素节点的名称,例如TzbReviewAdd
        /// </summary>
        [XmlAttribute("DisplayName")]
        public string DisplayName
        {
            get { return _displayName; }
            // The empty setter makes XmlSerializer treat the property as read/write, so
            // DisplayName is written out. A DisplayName read from XML is discarded, however, and
            // every Add, ZbAdd included, reports TzbReviewAdd.
            set { }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public Add()
        {
            // All attributes start empty. An entry whose Key stays empty would match the literal
            // "{}" during substitution and replace it with its Value.
            Innertext = string.Empty;
            Text = string.Empty;
            Key = string.Empty;
            Value = string.Empty;
            Tokenref = string.Empty;
            Datatype = string.Empty;
        }
    }


    /// <summary>
    ///  章节属性
    /// </summary>
    [Serializable]
    [XmlRoot("AddCategorys")]
    public class AddCategorys
    {

        /// <summary>
        /// Each AddCategory child becomes one list item, with no wrapper element. ZbReviewContent's
        /// message handler walks this list in order.
        /// </summary>
        [XmlElement("AddCategory")]
        public List<AddCategory> AddCategoryList
        { get; set; }
        public AddCategorys()
        {
            // The list starts empty so a chapter's handler can iterate it before anything is
            // loaded.
            AddCategoryList = new List<AddCategory>();
        }
    }

    //审查点属性
    [Serializable]
    [XmlRoot("AddCategory")]
    public class AddCategory : ViewModelBase
    {
        #region 内部变量


        /// <summary>
        /// _text is shared by Text and its alias Text1, and _hint by Hint and its alias Hint1. Only
        /// the capitalized spellings are written back out.
        /// </summary>
        private string _methodkey;
        private string _defaultkey;
        private string _text;
        private string _hint;
        private string _tokenref;
        private string _displayName;
        private string _des;

        #endregion
        /// <summary>
        ///   属性名称: 方法定义键
        ///   属性标识: methodkey
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get { return _methodkey; }
            set { _methodkey = value; RaisePropertiesChanged("Methodkey"); }
        }
        /// <summary>
        ///   属性名称: 所选配置键
        ///   属性标识: defaultkey
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey
        {
            get { return _defaultkey; }
            set { _defaultkey = value; RaisePropertiesChanged("Defaultkey"); }
        }
        /// <summary>
        ///   属性名称:  标题文字
        ///   属性标识: text
        /// </summary>
        [XmlAttribute("text")]
        public string Text1
        {
            // Alias bound to the lower-case text attribute, sharing _text with Text and raising
            // the Text notification.
            get { return _text; }
            set { _text = value; RaisePropertiesChanged("Text"); }
        }
        /// <summary>
        ///   属性名称:  标题文字
        ///   属性标识: text
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertiesChanged("Text"); }
        }

        /// <summary>
        /// Suppresses the lower-case text attribute on save, while reading still accepts it.
        /// </summary>
        public bool ShouldSerializeText1()
        {
            return false;
        }
        /// <summary>
        ///   属性名称: 审查提示语
        ///   属性标识: hint
        /// </summary>
        [XmlAttribute("Hint")]
        public string Hint
        {
            get { return _hint; }
            set { _hint = value; RaisePropertiesChanged("Hint"); }
        }
        /// <summary>
        ///   属性名称: 审查提示语
        ///   属性标识: hint
        /// </summary>
        [XmlAttribute("hint")]
        public string Hint1
        {
            get { return _hint; }
            // Unlike the other setters in this class, this one raises no notification, so a hint
            // assigned through Hint1 changes Hint without telling bound views.
            set { _hint = value; }
        }

        /// <summary>
        /// Suppresses the lower-case hint attribute on save, so only Hint is written.
        /// </summary>
        public bool ShouldSerializeHint1()
        {
            return false;
        }
        /// <summary>
        ///   属性名称: 列表选择方式
        ///   属性标识: tokenref
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertiesChanged("Tokenref"); }
        }
       

        /// <summary>
        /// 属性名称: 元素节点的名称,例如 TzbReviewContent章节内容
        /// </summary>
        [XmlAttribute("DisplayName")] 
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; RaisePropertiesChanged("DisplayName"); }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [XmlIgnore] 
        public string Des
        {
            get { return _des; }
            set {
                // Stores the raw text and raises Des first. The loop then rewrites _des in place,
                // so the getter returns the substituted text and the original placeholders are not
                // kept.
                _des = value;
                RaisePropertiesChanged("Des");
                //遍历章节所有内容，替换para
                if (Adds == null || _des == null) return;

                // Entries are applied in list order, so a Value that itself contains a placeholder
                // is expanded only by a later entry. For example, with a→"{b}" then b→"x", "{a}"
                // becomes "x", but with the order reversed it ends as "{b}".
                foreach (Add add in Adds.AddList)
                {
                    _des = _des.Replace("{" + add.Key + "}", add.Value);
                }

                //发消息通知章节替换结果
                var chang = new NeedDescriptionBH();
                // Handlers act only when IsChange is 1, since the message's constructor default is
                // 0.
                chang.IsChange = 1;
                // The default messenger delivers this to every registered ZbReviewContent, not
                // only the chapter that holds this category. Each of them then re-applies the adds
                // of all its own categories to its own description.
                Messenger.Default.Send(chang);
            }
        }

        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                // Each read builds a throwaway XmlDocument only to create the CDATA node, so
                // markup inside the description is not escaped when written.
                var xmlDoc = new XmlDocument();
                return xmlDoc.CreateCDataSection(Des);
            }
            // On load the text goes through the Des setter and is substituted against whatever
            // Adds holds at that moment: the constructor's empty list, or the loaded one if the
            // adds element was already read. A null section sets Des to null, which skips
            // substitution and messaging.
            set { Des = value?.Value; }
        }



      
        /// <summary>
        /// 引用的常量集合
        /// </summary>
        [XmlElement("adds")]
        public Adds Adds { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AddCategory()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Hint = string.Empty;
            Tokenref = string.Empty;
            // Des is assigned while Adds is still null, so the setter returns before substituting
            // and no NeedDescriptionBH message is sent during construction.
            Des = string.Empty;

            DisplayName = "TzbReviewAddCategory";
            // From here on Adds is non-null, so every later Des assignment that isn't null
            // substitutes and broadcasts.
            Adds = new Adds();
        }
    }

    /// <summary>
    /// 修改章节后是否发送事件
    /// </summary>
    public class NeedDescriptionBH
    {
        public NeedDescriptionBH()
        {
            // 0 means no re-substitution; only 1 makes ZbReviewContent rework its description.
            IsChange = 0;
        }
        /// <summary>
        /// 0表示否，1表示是
        /// </summary>
        public int IsChange { get; set; }
    }


    /// <summary>
    ///   审查配置
    ///   类名:ZbReviewConfiguration
    ///   区域名称:/ReviewPoint/ReviewConfiguration
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "ReviewConfiguration")]
    public class ZbReviewConfiguration
    {
        #region Constructors (1) 

        /// <summary>
        ///   构造函数: 初始化 ZbReviewConfiguration 实例
        /// </summary>
        public ZbReviewConfiguration()
        {
            // Both children start non-null, so a new configuration can be populated and serialized
            // without creating them first.
            ReviewFlow = new ZbReviewFlow();
            Reviews =new ZbReviews();
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// 子集元素，审查流程
        /// </summary>
        [XmlElement("ReviewFlow")]
        public ZbReviewFlow ReviewFlow
        {
            get;
            set;
        }

        /// <summary>
        /// 子集元素    审查区域
        /// </summary>
        [XmlElement("Reviews")]
        public ZbReviews Reviews
        {
            get;
            set;
        }

        #endregion Properties 
    }


    /// <summary>
    ///   审查配置
    ///   类名:ZbReviewRepository
    ///   区域名称:/ReviewPoint/ZbReviewRepository
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "", IsNullable = false, ElementName = "ReviewRepository")]
    public class ZbReviewRepository
    {
        #region Constructors (1) 

        /// <summary>
        ///   构造函数: 初始化 ZbReviewRepository 实例
        /// </summary>
        public ZbReviewRepository()
        {
            // Holds the same Reviews subtree as ZbReviewConfiguration, but under a
            // ReviewRepository root and without a ReviewFlow.
            Reviews =  new ZbReviews();
        }

        #endregion Constructors 

        #region Properties (1) 


        /// <summary>
        /// 子集元素    审查区域
        /// </summary>
        [XmlElement("Reviews")]
        public ZbReviews Reviews
        {
            get;
            set;
        }

        #endregion Properties 
    }
    #region ZbReview审查区


    /// <summary>
    /// 审查流程
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewFlow")]
    public class ZbReviewFlow : ViewModelBase
    {
        #region 静态变量
        private string _flowid;
        private int _key;
        private string _tokenref;
        private int _pattern;
        private string _text;
        private string _defaultrwkey;
        private string _des;
        private ReviewRegion _reviewRegion;

        #endregion

        #region 属性

        /// <summary>
        /// 属性名称: 标识ID
        /// </summary>
        [XmlAttribute("flowid")]
        public string Flowid
        {
            get { return _flowid; }
            set { _flowid = value; RaisePropertyChanged("Flowid"); }
        }
        /// <summary>
        /// 属性名称: 流程定当的关键字
        /// </summary>
        [XmlAttribute("key")]
        public int Key
        {
            // Key is an int, so a key attribute that is not numeric makes XmlSerializer fail the
            // whole load.
            get { return _key; }
            set { _key = value; RaisePropertyChanged("Key"); }
        }
        /// <summary>
        /// 属性名称: 流程类型
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertyChanged("Tokenref"); }
        }
        /// <summary>
        /// 单线,多线模式
        /// </summary>
        [XmlAttribute("pattern")]
        public int Pattern
        {
            get { return _pattern; }
            // Pattern is also an int attribute and must parse as a number when loading.
            set { _pattern = value; RaisePropertyChanged("Pattern"); }
        }
        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertyChanged("Text"); }
        }
        /// <summary>
        /// 属性名称:默认方案   描述:需要匹配介质,审查区内章节,内容
        /// </summary>
        [XmlAttribute("defaultrwkey")]
        public string Defaultrwkey
        {
            get { return _defaultrwkey; }
            set { _defaultrwkey = value; RaisePropertyChanged("Defaultrwkey"); }
        }
        /// <summary>
        /// 影响作用,需要记录原来的值
        /// </summary>
        [XmlIgnore] 
        public string Des
        {
            get { return _des; }
            // Plain storage: no substitution is applied to the flow description.
            set { _des = value; RaisePropertyChanged("Des"); }
        }

        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                // Wraps Des in a CDATA section for the description element. Each read creates a
                // new XmlDocument only to build the node.
                var xmlDoc = new XmlDocument();
                return xmlDoc.CreateCDataSection(Des);
            }
            // A missing section value leaves Des null.
            set { Des = value?.Value; }
        }
        [XmlElement("ReviewRegion")]
        public ReviewRegion ReviewRegion
        {
            get { return _reviewRegion; }
            set { _reviewRegion = value; RaisePropertyChanged("ReviewRegion"); }
        }
        #endregion

        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
	    public ZbReviewFlow()
        {
            Flowid = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            Defaultrwkey = string.Empty;
            Des = string.Empty;

            // The region starts non-null, so a new flow always writes a ReviewRegion element.
            ReviewRegion = new ReviewRegion();
        }
        #endregion
    }




    /// <summary>
    /// 控制类
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewRegion")]
    public class ReviewRegion : ViewModelBase
    {
        #region 变量
        private string _methodkey;
        private string _defaultkey;
        private string _text;
        private string _tokenref;
        private string _subjectref;
        private string _des;
        #endregion

        #region 属性
        /// <summary>
        /// 属性名称:关联方法(1)
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get { return _methodkey; }
            set { _methodkey = value; RaisePropertyChanged("Methodkey"); }
        }
        /// <summary>
        /// 属性名称:默认方案
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey
        {
            get { return _defaultkey; }
            set { _defaultkey = value; RaisePropertyChanged("Defaultkey"); }
        }
        /// <summary>
        /// 属性名称:审查区名称 {需求方}银行标签(2)
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertyChanged("Text"); }
        }
        /// <summary>
        /// 属性名称:关联标签 标签的结果可以与章节中的标签对应.
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertyChanged("Tokenref"); }
        }
        /// <summary>
        /// 属性名称:主题引用 主题对象如果有替换字符{subjectname}则读取相应的值在来替换.
        /// </summary>
        [XmlAttribute("subjectref")]
        public string Subjectref
        {
            get { return _subjectref; }
            set { _subjectref = value; RaisePropertyChanged("Subjectref"); }
        }
        /// <summary>
        ///  描述
        /// </summary>
        [XmlIgnore]
        public string Des
        {
            get { return _des; }
            set
            {
                // This setter keeps the text exactly as given. The region's Adds list is not
                // applied to it in this class.
                _des = value;
                RaisePropertyChanged("Des");
            }
        }
        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                var xmlDoc = new XmlDocument();
                // Same CDATA wrapping as the other description properties, built from the
                // unmodified Des.
                return xmlDoc.CreateCDataSection(Des);
            }
            set { Des = value?.Value; }
        }
        /// <summary>
        /// 替换的组合
        /// </summary>
        [XmlElement("adds")]
        public Adds Adds { get; set; }
        #endregion
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
	    public ReviewRegion()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            Subjectref = string.Empty;
            Des = string.Empty;

 
            // Adds is created so it is non-null after construction. Nothing in this class reads
            // it.
            Adds = new Adds();
        }
        #endregion
    }


    /// <summary>
    ///  审查集合
    ///  类名:ZbReviews
    ///  区域名称:审查集合
    /// </summary>
    [Serializable]
    [XmlRoot("Reviews")]
    public class ZbReviews
    {

        /// <summary>
        /// Each Review child element becomes one ZbReview, with no wrapper between Reviews and its
        /// items.
        /// </summary>
        [XmlElement("Review")]
        public List<ZbReview> ReviewList
        { get; set; }

        #region Constructors (1) 

        /// <summary>
        ///   构造函数: 初始化 ZbReviews 实例
        /// </summary>
        public ZbReviews()
        {
            // Starts empty so a new configuration or repository serializes an empty Reviews
            // element.
            ReviewList = new List<ZbReview>();
        }

        #endregion Constructors 
    }

    /// <summary>
    ///   审查区元素
    ///   类名:ZbReview
    ///   区域名称:审查区对应的区域TzbReview
    /// </summary>
    [Serializable]
    [XmlRoot("Review")]
    public class ZbReview
    {
        #region 静态变量
        /// <summary>
        ///   属性名称: 内文文本(1)
        /// </summary>
        [XmlAttribute("innertext")]
        public string Innertext { get; set; }
        /// <summary>
        ///   属性名称: 名称(1)
        /// </summary>
        [XmlAttribute("Text")]
        public string Text { get; set; }
        /// <summary>
        /// 属性名称: 标签(1)
        /// </summary>
        [XmlAttribute("Token")]
        public string Token { get; set; }
        /// <summary>
        ///    属性名称: 主题名称
        /// </summary>
        [XmlAttribute("subjectref")]
        public string Subjectref { get; set; }
        /// <summary>
        ///    属性名称: 指向审查点
        /// </summary>
        [XmlAttribute("pointref")]
        public string Pointref { get; set; }
        /// <summary>
        ///    属性名称: 取值方式
        /// </summary>
        [XmlAttribute("wayref")]
        public string Wayref { get; set; }
        /// <summary>
        /// 元素节点的名称,例如TzbReview
        /// </summary>
        [XmlAttribute("DisplayName")] 
        public string DisplayName { get; set; } //用于区分同Review，Section数据层区分    
        /// <summary>
        /// 方法节点
        /// </summary>
        [XmlElement("ReviewMethod")]
        public ZbReviewMethod ReviewMethod { get; set; }
        /// <summary>
        /// 审查点节点
        /// </summary>
        [XmlElement("ReviewPoint")]
        public ZbReviewPoint ReviewPoint { get; set; }
        /// <summary>
        /// 内容节点
        /// </summary>
        [XmlElement("ReviewContents")]
        public ZbReviewContents ReviewContents { get; set; }
        /// <summary>
        /// 规则集合
        /// </summary>
        [XmlElement("adds")]
        public ZbAdds Adds { get; set; }
        #endregion

        #region 构造
        /// <summary>
        ///   构造函数: 初始化 ZbReview 实例
        /// </summary>
        public ZbReview()
        {
            Token = string.Empty;
            Text = string.Empty;
            Innertext = string.Empty;
            Wayref = string.Empty;
            Subjectref = string.Empty;
            Pointref = string.Empty;

            // DisplayName is a plain auto-property here, so, unlike Add, a value loaded from XML
            // replaces this default.
            DisplayName = "TzbReview";
            ReviewMethod = new ZbReviewMethod();
            ReviewPoint = new ZbReviewPoint();
            // Adds is not created here and stays null unless an adds element is loaded, so
            // ZbReviewManager.GetDefaultAdds can return null.
            ReviewContents = new ZbReviewContents();
        }
        #endregion
    }

    /// <summary>
    ///   章节集合
    ///   类名:ZbReviewContents
    ///   区域名称:章节集合TzbReviewContent
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewContents")]
    public class ZbReviewContents
    {
        #region 静态变量
        /// <summary>
        ///   属性名称: 内文文本
        /// </summary>
        [XmlAttribute("innertext")]
        public string Innertext { get; set; }
        /// <summary>
        ///   属性名称: 动作
        /// </summary>
        [XmlAttribute("action")]
        public string Action { get; set; }
        /// <summary>
        /// 属性名称: 关联方法
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey { get; set; }
        /// <summary>
        /// 属性名称: 默认节方案
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey { get; set; }
        /// <summary>
        /// 元素节点的名称,例如ReviewContent章节内容
        /// </summary>
        [XmlElement("ReviewContent")]
        public List<ZbReviewContent> RcList { get; set; }
        #endregion

        #region 构造
        /// <summary>
        ///   构造函数: 初始化 ZbReviewContents 实例
        /// </summary>
        public ZbReviewContents()
        {
            // Empty defaults mean a new contents element serializes with empty attributes and no
            // ReviewContent children.
            Innertext = string.Empty;
            Action = string.Empty;
            Methodkey = string.Empty;
            Defaultkey = string.Empty;

            RcList =new List<ZbReviewContent>();
        }
        #endregion
    }


    /// <summary>
    ///  审查章节
    ///  类名:ZbReviewContent
    ///  区域名称:审查章节ReviewContent
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewContent")]
    public class ZbReviewContent : ViewModelBase
    {
        #region 静态变量
        /// <summary>
        /// _tokenref is shared by the Tokenref and TokenRef properties. _selected backs both
        /// Selected and its integer form St.
        /// </summary>
        private string _methodkey;
        private string _defaultkey;
        private string _text;
        private string _tokenref;
        private string _subjectref;
        private bool _selected;
        private int _status;
        private string _displayName;
        private string _des;
        private string _pointDefault;
        private string _pointLow;
        private string _pointHigh;
        #endregion

        #region 方法
        /// <summary>
        /// 属性名称: 关联方法(1)
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get { return _methodkey; }
            set { _methodkey = value; RaisePropertiesChanged("Methodkey"); }
        }
        /// <summary>
        /// 属性名称:关联方案(2)
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey
        {
            get { return _defaultkey; }
            set { _defaultkey = value; RaisePropertiesChanged("Defaultkey"); }
        }
        /// <summary>
        /// 属性名称:名称示意{方和银行}(5)
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertiesChanged("Text"); }
        }
        /// <summary>
        /// 属性名称:取值方式
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertiesChanged("Tokenref"); }
        }
        /// <summary>
        /// 属性名称:取值方式
        /// </summary>
        [XmlAttribute("tokenRef")]
        public string TokenRef
        {
            // Second alias over _tokenref, bound to tokenRef. There is no ShouldSerializeTokenRef,
            // so both tokenref and tokenRef are written with the same value, and on load the later
            // assignment wins.
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertiesChanged("Tokenref"); }
        }
        /// <summary>
        /// 属性名称:主题名称,审查主题,本来可以在审查点中的属性值中得到.
        /// </summary>
        [XmlAttribute("subjectref")]
        public string Subjectref
        {
            get { return _subjectref; }
            set { _subjectref = value; RaisePropertiesChanged("Subjectref"); }
        }
        /// <summary>
        /// 属性名称: 是否选中
        /// </summary>
        [XmlIgnore] 
        public bool Selected
        {
            get { return _selected; }
            set { _selected = value; RaisePropertiesChanged("Selected"); }
        }
        /// <summary>
        /// 属性名称:选中状态 1:表示选中, 0:表示没有被选中
        /// </summary>
        [XmlAttribute("selected")]
        public int St
        {
            // Maps Selected to the selected attribute: true is written as 1 and false as 0. On
            // read any non-zero value, for example 2, becomes true and is written back as 1.
            get { return Convert.ToInt32(Selected); }
            set { Selected = Convert.ToBoolean(value); }
        }
        /// <summary>
        /// 属性名称:节点状态 1:表示建议 0:表示选项 2:表示固定条款四种状态
        /// </summary>
        [XmlAttribute("status")]
        public int Status
        {
            // Stored as given; the attribute's number is not checked against the states the
            // summary lists.
            get { return _status; }
            set { _status = value; RaisePropertiesChanged("Status"); }
        }
        /// <summary>
        /// 属性名称: 元素节点的名称,例如 TzbReviewContent章节内容
        /// </summary>
        [XmlAttribute("DisplayName")] 
        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; RaisePropertiesChanged("DisplayName"); }
        }
        /// <summary>
        /// 节点描述
        /// </summary>
        [XmlIgnore] 
        public string Des
        {
            get { return _des; }
            set { _des = value; RaisePropertiesChanged("Des"); }
        }

       [XmlElement("description")]
        public XmlCDataSection Description
        {
            get 
            {
                var xmlDoc = new XmlDocument();
                // Wraps the current Des in CDATA for the description element. No substitution
                // happens on write beyond what the message handler already did to _des.
                return xmlDoc.CreateCDataSection(Des);
            }
            // A null section sets Des to null, and the message handler then skips this chapter.
            set { Des = value == null ? null : value.Value; }
        }

        /// <summary>
        /// 临时保存的描述, 2014-12-16
        /// </summary>
        [XmlIgnore]
        public string TmpDes { get; set; }


        /// <summary>
        /// 用于临时保存Des的文本值,描述
        /// 保存数据时，每一次赋值Des时，把替换后的值存放到TmpDes里,
        /// 加载章节数据时，直接返回TmpDes的值给Des
        /// </summary>
       [XmlElement("tempdesc")]
        public XmlCDataSection Tempdesc
       {
           get
           {
               // An empty TmpDes returns null, which makes XmlSerializer leave out the tempdesc
               // element. Because the constructor sets TmpDes to empty, an untouched chapter
               // writes no tempdesc.
               if (TmpDes == string.Empty)
               {
                   return null;
               }

               var xmlDoc = new XmlDocument();
               // A non-empty TmpDes is written as its own CDATA element next to description.
               return xmlDoc.CreateCDataSection(TmpDes);
           }
           // If the element is absent the setter is not called, and TmpDes keeps the constructor's
           // empty string.
           set { TmpDes = value == null? null :value.Value; }
       }
        /// <summary>
        /// 替换章节中的选项
        /// </summary>
        [XmlElement("AddCategorys")]
        public AddCategorys AddCategorys { get; set; }
        /// <summary>
        /// 替换章节中的标签
        /// </summary>
        [XmlElement("adds")]
        public ZbAdds Adds { get; set; }

        /// <summary>
        /// 通过审查的分数
        /// </summary>
        [XmlIgnore]
        public string PointDefault
        {
            // PointDefault, PointLow and PointHigh are XmlIgnore, so they exist only in memory and
            // are not saved or reloaded with the chapter.
            get { return _pointDefault; }
            set
            {
                _pointDefault = value;
                RaisePropertiesChanged("PointDefault");
            }
        }
        /// <summary>
        /// 通过审查的最低分数
        /// </summary>
        [XmlIgnore]
        public string PointLow
        {
            get { return _pointLow; }
            set
            {
                _pointLow = value;
                RaisePropertiesChanged("PointLow");
            }
        }
        /// <summary>
        /// 通过审查的最高分数
        /// </summary>
        [XmlIgnore]
        public string PointHigh
        {
            get { return _pointHigh; }
            set
            {
                _pointHigh = value;
                RaisePropertiesChanged("PointHigh");
            }
        }

        #endregion

        #region 构造
        /// <summary>
        ///   构造函数: 初始化 ZbReviewContent 实例
        /// </summary>
        public ZbReviewContent()
        {
            // Each assignment below goes through a setter and raises a notification, although no
            // view is bound yet.
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            DisplayName = string.Empty;
            // Selected true and Status 1 are what a chapter keeps when the selected or status
            // attribute is absent from the XML.
            Selected = true;
            Status = 1;
            // This second assignment overrides the empty DisplayName set above, so new chapters
            // report TzbReviewContent.
            DisplayName = "TzbReviewContent";


            // Empty rather than null, so Tempdesc returns null and the tempdesc element is left
            // out until TmpDes is given text.
            TmpDes = string.Empty;

            // AddCategorys is created but Adds is not, so Adds stays null unless an adds element
            // is loaded. Des also stays null, so the message handler does nothing until a
            // description is set.
            AddCategorys = new AddCategorys();

            // Registers this instance with the process-wide default messenger. Every
            // ZbReviewContent constructed, including those built by XmlSerializer, receives each
            // NeedDescriptionBH sent by any AddCategory.
            Messenger.Default.Register<NeedDescriptionBH>(this, OnNeedDescriptionChangMessage);
        }


        /// <summary>
        /// 在替换常量后发消息过来重新统一替换[plan]和[point]的值，也可以加入其它统一替换操作（不然视图公用会依赖）。
        /// </summary>
        /// <param name="needchanged"></param>
        private void OnNeedDescriptionChangMessage(NeedDescriptionBH needchanged)
        {
            // Acts only on IsChange 1 with a non-null description. Because it writes _des
            // directly, no Des notification is raised; the getter simply returns the new text. For
            // example, "Score {point}" with a category add point→"60" becomes "Score 60".
            if (needchanged.IsChange == 1 && _des != null)
            {
                // Categories and their adds are walked in list order. When two categories share a
                // key, the first one's value is used, because later entries no longer find the
                // placeholder.
                foreach (var addCategory in AddCategorys.AddCategoryList)
                {
                    // Only the category adds are applied here; the chapter's own Adds list is not
                    // consulted. Each category's Adds must be non-null, which the AddCategory
                    // constructor provides.
                    foreach (var add in addCategory.Adds.AddList)
                    {
                        _des = _des.Replace("{" + add.Key + "}", add.Value);
                    }
                }
            }

        }
        #endregion
    }



    /// <summary>
    ///   替换规则集合
    ///   类名:ZbAdds
    ///   区域名称:规则集合adds
    /// </summary>
    [Serializable]
    [XmlRoot("adds")]
    public class ZbAdds
    {
        /// <summary>
        ///   属性名称: 内文文本
        /// </summary>
        [XmlAttribute("innertext")]
        public string Innertext { get; set; }
        /// <summary>
        ///   属性名称: 方法定义键
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey { get; set; }
        /// <summary>
        ///   属性名称: 需求取值方式
        /// </summary>
        [XmlAttribute("wayref")]
        public string Wayref { get; set; }
        /// <summary>
        ///   属性名称: 名称
        /// </summary>
        [XmlAttribute("Text")]
        public string Text { get; set; }
        /// <summary>
        /// 元素节点的名称,例如TzbReviewAdd
        /// </summary>
        [XmlElement("add")]
        public List<ZbAdd> AddList { get; set; }

        /// <summary>
        /// Same shape as Adds, but its list holds ZbAdd entries. These are read by ZbReviewMethod,
        /// ZbReviewPoint and ZbAddsManager.
        /// </summary>
        public ZbAdds()
        {
            Innertext = string.Empty;
            Methodkey = string.Empty;
            Wayref = string.Empty;
            Text = string.Empty;
            // The list starts empty so lookups and substitution loops can run on a new instance.
            AddList = new List<ZbAdd>();
        }
    }


    /// <summary>
    ///   替换规则集合
    ///   类名:ZbAdds
    ///   区域名称:替换规则
    /// </summary>
    [Serializable]
    [XmlRoot("Add")]
    public class ZbAdd : Add
    {
        /// <summary>
        /// Inherits every attribute and alias behaviour of Add.
        /// </summary>
        public ZbAdd()
        {
            // The inherited DisplayName setter ignores its value, so this leaves DisplayName at
            // the TzbReviewAdd that Add already fixes.
            DisplayName = "TzbReviewAdd";
        }

    }


    /// <summary>
    ///   审查点属性
    ///   类名:ZbReviewMethod
    ///   区域名称:审查点ReviewMethod
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewMethod")]
    public class ZbReviewMethod :ViewModelBase
    {
        #region 变量
        /// <summary>
        /// _des keeps the raw description with its placeholders, while _outdes holds the
        /// substituted copy.
        /// </summary>
        private string _methodkey;
        private string _defaultkey;
        private string _text;
        private string _tokenref;
        private string _outdes;
        private string _des;
        private ZbAdds _zbAdds;

        #endregion

        #region 属性

        /// <summary>
        /// 属性名称: 关联方法(1)
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get { return _methodkey; }
            set { _methodkey = value; RaisePropertyChanged("Methodkey"); }
        }
        /// <summary>
        /// 属性名称:关联方案(方法集合)
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey
        {
            get { return _defaultkey; }
            set { _defaultkey = value; RaisePropertyChanged("Defaultkey"); }
        }
        /// <summary>
        /// 属性名称:名称{企业简称}和银行
        /// </summary>
        [XmlAttribute("Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; RaisePropertyChanged("Text"); }
        }
        /// <summary>
        /// 属性名称:取值方式 字典表 DS_需求取值方式
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref
        {
            get { return _tokenref; }
            set { _tokenref = value; RaisePropertyChanged("Tokenref"); }
        }

        
        /// <summary>
        /// 替换合并后,传输出来显示, 等得到描述后才有值
        /// </summary>
        public string OutDes
        {
            // OutDes has no Xml attribute, so XmlSerializer also writes it as an OutDes child
            // element holding the substituted text.
            get { return _outdes; }
            set { _outdes = value; RaisePropertyChanged("OutDes"); }
        }
        /// <summary>
        /// 描述
        /// </summary>
        [XmlIgnore] 
        public string Des
        {
            get { return _des; }
            set
            {
                // Keeps the raw text in _des and builds the substituted copy in OutDes, so
                // placeholders survive and can be re-expanded when Adds changes. For example, Des
                // "{name} and bank" with an add name→"X" gives OutDes "X and bank", while Des is
                // unchanged.
                _des = value;
                RaisePropertyChanged("Des");
                OutDes = _des;
                // A null description leaves OutDes null as well.
                if (_des == null) return;
                // Requires Adds to be non-null whenever a non-null description is set. The
                // constructor creates it before any description can arrive.
                foreach (var add in Adds.AddList)
                {
                    OutDes = OutDes.Replace("{" + add.Key + "}", add.Value);
                }
            }
        }

        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                var xmlDoc = new XmlDocument();
                // Writes the raw Des, placeholders included, not OutDes.
                return xmlDoc.CreateCDataSection(Des);
            }
            set { Des = value?.Value; }
        }
        /// <summary>
        /// 引用的常量集合
        /// </summary>
        [XmlElement("adds")]
        public ZbAdds Adds
        {
            get { return _zbAdds; }
            set
            {
                _zbAdds = value;
                RaisePropertyChanged("Adds");
                // Re-running the Des setter with the stored raw text recomputes OutDes against the
                // new list. This covers load order: a description read before the adds element is
                // expanded again once Adds is assigned.
                if (_des != null && value != null) Des = _des;
            }
        }
        #endregion

        #region 构造

	    public ZbReviewMethod()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            // _des is still null at this point, so the Adds setter skips recomputation and OutDes
            // stays null until a description is set.
            Adds = new ZbAdds();
        }
        #endregion
    }


    /// <summary>
    ///   审查方法
    ///   类名:ZbReviewPoint
    ///   区域名称:审查方法  ReviewPoint
    /// </summary>
    [Serializable]
    [XmlRoot("ReviewPoint")]
    public class ZbReviewPoint : ViewModelBase
    {
        #region 变量

        /// <summary>
        /// Only Methodkey and Des have backing fields. The other attributes are auto-properties
        /// without notifications.
        /// </summary>
        private string _methodkey;
        private string _des;

        #endregion

        #region 属性

        /// <summary>
        /// 属性名称: 关联方法(1)
        /// </summary>
        [XmlAttribute("methodkey")]
        public string Methodkey
        {
            get { return _methodkey; }
            set { _methodkey = value; RaisePropertyChanged("Methodkey"); }
        }
        /// <summary>
        /// 属性名称:默认方案(2)
        /// </summary>
        [XmlAttribute("defaultkey")]
        public string Defaultkey { get; set; }
        /// <summary>
        /// 属性名称:名称{企业}资质和财务状况
        /// </summary>
        [XmlAttribute("Text")]
        public string Text { get; set;}
        /// <summary>
        /// 属性名称:取值方式 字典表 DS_需求取值方式
        /// </summary>
        [XmlAttribute("tokenref")]
        public string Tokenref { get; set; }
        /// <summary>
        /// 描述, 等得到描述后才有值
        /// </summary>
        [XmlIgnore]
        public string Des
        {
            get { return _des; }
            set
            {
                // Unlike ZbReviewMethod, the substituted text overwrites _des, so the placeholders
                // are gone and a later change of Adds does not re-expand it.
                _des = value;
                RaisePropertyChanged("Des");
                // Skips substitution when either Adds or the text is null, so Des is stored
                // unchanged in those cases.
                if (Adds == null || _des == null) return;
                foreach (var add in Adds.AddList)
                {
                    _des = _des.Replace("{" + add.Key + "}", add.Value);
                }
            }
        }
        /// <summary>
        /// 输出的结果类型
        /// </summary>
        [XmlElement("description")]
        public XmlCDataSection Description
        {
            get
            {
                var xmlDoc = new XmlDocument();
                // Writes the already-substituted Des, so a saved and reloaded point no longer has
                // its placeholders.
                return xmlDoc.CreateCDataSection(Des);
            }
            set { Des = value?.Value; }
        }
        /// <summary>
        /// 替换的组合
        /// </summary>
        [XmlElement("adds")]
        public ZbAdds Adds { get; set; }

        #endregion

        #region 构造
        public ZbReviewPoint()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            // Adds is created here, but a description loaded before the adds element is
            // substituted only against this empty list.
            Adds = new ZbAdds();
        }

        #endregion
    }
    #endregion

}
