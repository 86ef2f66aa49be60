/*
 * Reads an XML review definition into a tree of bindable objects and answers lookups over it.
 * ReviewManager holds one Review, either deserialized from a file in its constructor or handed in
 * through Init, and exposes the review's method, point, contents and review-level adds.
 * ReviewContentsManager and ReviewContentManager wrap a content list and a single content in the
 * same way. Point limits are stored as key/value entries rather than fields, so every point getter
 * goes through AddsManager.GetAddValueByKey with keys such as "point_default", "point_low" and
 * "point_high". The data classes map attributes and elements for XmlSerializer, and their setters
 * raise DevExpress property-change notifications so bound views refresh.
 */
using ServiceContract.drarolia.Public;
using DevExpress.Mvvm;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceContract.drarolia.zb.Review
{
    /// <summary>
    /// Holds at most one Review at a time; with the parameterless constructor it stays null until
    /// Init is called, and until then every getter returns null.
    /// </summary>
    public class ReviewManager
    {
        /// <summary>
        /// Only the file constructor sets this; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private readonly string _reviewFileName;
        private Review _rw = null;

        public ReviewManager()
        {

        }

        public ReviewManager(string filename)
        {
            _reviewFileName = filename;
            // Loading happens once, here; a file created or changed afterwards is not picked up
            // unless the caller passes a new Review through Init.
            _rw = CreateReviewValue();
        }

        private Review CreateReviewValue()
        {

            // A missing file is not treated as an error: the manager ends up holding null and all
            // of its getters return null.
            if (System.IO.File.Exists(_reviewFileName))
                return XmlSerializerHelper.XmlDeserializeFromFile<Review>(_reviewFileName,
                    System.Text.Encoding.UTF8, true);
            return null;
        }

        /// <summary>
        /// Replaces the held review outright, including one loaded from file, and there is no null
        /// check, so Init(null) returns the manager to its empty state.
        /// </summary>
        public void Init(Review review)
        {
            _rw = review;
        }

        public ReviewMethod GetReviewMethod()
        {
            return _rw?.ReviewMethod;
        }

        public ReviewPoint GetReviewPoint()
        {
            return _rw?.ReviewPoint;
        }

        public Adds GetDefaultAdds()
        {
            return _rw?.Adds;
        }

        /// <summary>
        /// Builds a fresh wrapper on every call, even when no review is held; the wrapper then
        /// holds null and its list getter returns null. Each wrapper refers to the same
        /// ReviewContents instance, so edits made through it change the held review.
        /// </summary>
        public ReviewContentsManager GetReviewContents()
        {
            return new ReviewContentsManager(_rw?.ReviewContents); 
        }

        /// <summary>
        /// Reads the review-level adds, not a single content's; if those adds hold key
        /// "point_default" with value "60", this returns "60", and it returns null without a review
        /// or without that key.
        /// </summary>
        public string GetPointDefaultValue()
        {
            return AddsManager.GetAddValueByKey(GetDefaultAdds(), "point_default");
        }

        /// <summary>
        /// Keys are compared case-sensitively, so an entry keyed "Point_Low" would not be found
        /// here.
        /// </summary>
        public string GetPointLowValue()
        {
            return AddsManager.GetAddValueByKey(GetDefaultAdds(), "point_low");
        }

        public string GetPointHighValue()
        {
            return AddsManager.GetAddValueByKey(GetDefaultAdds(), "point_high");
        }
    }

    /// <summary>
    /// Thin wrapper over one ReviewContents; RwContents is null when ReviewManager had no review to
    /// hand over.
    /// </summary>
    public class ReviewContentsManager
    {
        public ReviewContents RwContents { get; set; }

        public ReviewContentsManager(ReviewContents rwContents)
        {
            RwContents = rwContents;
        }
        /// <summary>
        /// Returns the live list rather than a copy, so adding or removing entries changes the data
        /// that will be serialized.
        /// </summary>
        public List<ReviewContent> GetReviewContentList()
        {
            return RwContents?.RcList;
        }
    }

    /// <summary>
    /// Wraps one ReviewContent and answers point and category lookups from that content's own adds,
    /// independent of the review-level adds read by ReviewManager.
    /// </summary>
    public class ReviewContentManager
    {
        public ReviewContent RwContent { get; set; }
        /// <summary>
        /// Captured once in the constructor: assigning a different RwContent afterwards leaves
        /// every getter below reading the original content's adds and categories.
        /// </summary>
        private readonly Adds _adds;
        private readonly AddCategorys _addCategorys;

        /// <summary>
        /// Accepts null; both captured collections are then null and every lookup returns null.
        /// </summary>
        public ReviewContentManager(ReviewContent rwContent)
        {
            RwContent = rwContent;
            _adds = RwContent?.Adds;
            _addCategorys = RwContent?.AddCategorys;
        }

        public Adds GetReviewContentAdds()
        {
            return _adds;
        }
        public AddCategorys GetReviewContentAddCategorys()
        {
            return _addCategorys;
        }

        public string GetPointDefaultValue()
        {
            return AddsManager.GetAddValueByKey(_adds, "point_default");
        }

        public string GetPointLowValue()
        {
            return AddsManager.GetAddValueByKey(_adds, "point_low");
        }
        public string GetPointHighValue()
        {
            return AddsManager.GetAddValueByKey(_adds, "point_high");
        }
        /// <summary>
        /// Uses the plain key "point", unlike the three bounded keys above.
        /// </summary>
        public string GetPartPointValue()
        {
            return AddsManager.GetAddValueByKey(_adds, "point");
        }

        /// <summary>
        /// Returns null when the content has no categories or none has a matching tokenref.
        /// </summary>
        public AddCategory GetAddCategory(string tokenref)
        {
            return AddCategorysManager.GetAddCategoryByTokenref(_addCategorys, tokenref);
        }

    }

    public static class AddsManager {

        /// <summary>
        /// Returns the Value of the entry whose Key equals key exactly (ordinal, case-sensitive),
        /// or null when adds is null or nothing matches. AddList must exist and every entry checked
        /// must have a non-null Key, because Equals is called on it.
        /// </summary>
        public static string GetAddValueByKey(Adds adds,string key)
        {
            return adds?.AddList.Find(p => p.Key.Equals(key))?.Value;
        }

        /// <summary>
        /// Only updates an entry that already exists. If adds is null or has no entry with this
        /// key, the call returns silently and nothing is added, so a caller needing a new key must
        /// insert it into AddList itself.
        /// </summary>
        public static void SetAddValueByKey(Adds adds, string key, string value)
        {
            var add = adds?.AddList.Find(p => p.Key.Equals(key));

            if (add == null) return;
              add.Value = value;
        }
    }

    public static class AddCategorysManager
    {
        /// <summary>
        /// Same exact, case-sensitive matching as AddsManager, but on Tokenref; returns null when
        /// addCategorys is null or no category matches.
        /// </summary>
        public static AddCategory GetAddCategoryByTokenref(AddCategorys addCategorys, string tokenref)
        {
            return addCategorys?.AddCategoryList.Find(p => p.Tokenref.Equals(tokenref));
        }
    }

    /// <summary>
    /// Root of the repository file, shaped as &lt;ReviewRepository&gt;&lt;Reviews&gt;&lt;Review
    /// .../&gt;...&lt;/Reviews&gt;&lt;/ReviewRepository&gt;.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false, ElementName = "ReviewRepository")]
    public class ReviewRepository {

        public ReviewRepository()
        {
            // Starting with an empty Reviews lets a new repository serialize with an empty Reviews
            // element, and lets callers add to ReviewList without a null check.
            this.Reviews = new Reviews();
        }
        [System.Xml.Serialization.XmlElementAttribute("Reviews")]
        public Reviews Reviews { get; set; }
    }
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("Reviews")]
    public class Reviews
    {
        public Reviews()
        {
            ReviewList = new List<Review>();
        }
        /// <summary>
        /// Because of XmlElement, each Review is written directly under &lt;Reviews&gt;, with no
        /// extra wrapper element around the list.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Review")]
        public List<Review> ReviewList { get; set; }
    }

    /// <summary>
    /// One review definition: attributes carry identifiers and references, and child elements carry
    /// the method, point, contents and default adds. XmlSerializer runs the constructor before
    /// reading, so any attribute or element the file omits keeps its constructor default.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false, ElementName = "Review")]
    public class Review : ViewModelBase
    {
        private string _token;
        private string _text;
       private string _wayref;
        private string _subjectref;
        private string _pointref;
        private string _dislpayName;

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
                // This notification fires on every assignment, including those made by the
                // constructor and during deserialization.
                RaisePropertiesChanged("Token");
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
                RaisePropertiesChanged("Text");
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
                RaisePropertiesChanged("Wayref");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("subjectref")]
        public string Subjectref
        {
            get
            {
                return this._subjectref;
            }
            set
            {
                this._subjectref = value;
                RaisePropertiesChanged("Subjectref");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("pointref")]
        public string Pointref
        {
            get
            {
                return this._pointref;
            }
            set
            {
                this._pointref = value;
                RaisePropertiesChanged("Pointref");
            }
        }
        /// <summary>
        /// The XML attribute is spelled "DisplayName" with capitals, unlike the lower-case
        /// attributes above; existing files must use the same spelling to round-trip.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("DisplayName")]
        public string DisplayName
        {
            get
            {
                return this._dislpayName;
            }
            set
            {
                this._dislpayName = value;
                RaisePropertiesChanged("DisplayName");
            }
        }
        [System.Xml.Serialization.XmlElementAttribute("ReviewMethod")]
        public ReviewMethod ReviewMethod { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ReviewPoint")]
        public ReviewPoint ReviewPoint { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ReviewContents")]
        public ReviewContents ReviewContents { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("adds")]
        public Adds Adds { get; set; }

        /// <summary>
        /// A Review built here has empty strings and non-null child objects throughout, so it
        /// serializes with every element present; DisplayName starts as "TEvalReview".
        /// </summary>
        public Review()
        {
            Token = string.Empty;
            Text = string.Empty;
            Wayref = string.Empty;
            Subjectref = string.Empty;
            Pointref = string.Empty;
            DisplayName = "TEvalReview";
            this.ReviewMethod = new ReviewMethod();
            this.ReviewPoint = new ReviewPoint();
            this.ReviewContents = new ReviewContents();
            this.Adds = new Adds();
        }
    }

    /// <summary>
    /// The XmlRoot name applies only when this type is serialized on its own; nested inside Review,
    /// the element name comes from the XmlElement on the ReviewMethod property.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("ReviewMethod")]
    public class ReviewMethod : ViewModelBase
    {

        private  string _methodkey;

        private  string _defaultkey;

        private string _text;

        private string _tokenref;

        private string _des;

        [System.Xml.Serialization.XmlAttributeAttribute("methodkey")]
        public string Methodkey
        {
            get
            {
                return this._methodkey;
            }
            set
            {
                this._methodkey = value;
                RaisePropertiesChanged("Methodkey");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("defaultkey")]
        public string Defaultkey
        {
            get
            {
                return this._defaultkey;
            }
            set
            {
                this._defaultkey = value;
                RaisePropertiesChanged("Defaultkey");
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
                RaisePropertiesChanged("Text");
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
                RaisePropertiesChanged("Tokenref");
            }
        }

        /// <summary>
        /// Plain-text description used for binding; it is excluded from XML and reaches the file
        /// only through Description.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Des
        {
            get
            {
                return _des;
            }
            set
            {
                _des = value;
                RaisePropertiesChanged("Des");
            }
        }
        /// <summary>
        /// On write, wraps Des in a CDATA section so markup characters in the text are kept without
        /// escaping; on read, copies the section's text back into Des. The new XmlDocument only
        /// serves as the factory that owns the created node.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("description")]
        public XmlCDataSection Description
        {
            get
            {
                XmlDocument xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(Des);
            }
            set
            {
                Des = value?.Value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("adds")]
        public Adds Adds { get; set; }

        /// <summary>
        /// Des is not initialised here and stays null until it is set or read from a file.
        /// </summary>
        public ReviewMethod()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            this.Adds = new Adds();
        }
    }

    /// <summary>
    /// Same layout and CDATA handling as ReviewMethod, but under the ReviewPoint element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("ReviewPoint")]
    public class ReviewPoint : ViewModelBase
    {
        private  string _methodkey;

        private string _defaultkey;

        private string _text;

        private string _tokenref;

        private string _des;
        [System.Xml.Serialization.XmlAttributeAttribute("methodkey")]
        public string Methodkey
        {
            get
            {
                return this._methodkey;
            }
            set
            {
                this._methodkey = value;
                RaisePropertiesChanged("Methodkey");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("defaultkey")]
        public string Defaultkey
        {
            get
            {
                return this._defaultkey;
            }
            set
            {
                this._defaultkey = value;
                RaisePropertiesChanged("Defaultkey");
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
                RaisePropertiesChanged("Text");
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
                RaisePropertiesChanged("Tokenref");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                RaisePropertiesChanged("Des");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("description")]
        public XmlCDataSection Description
        {
            get
            {
                XmlDocument xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(Des);
            }
            set
            {
                Des = value?.Value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("adds")]
        public Adds Adds { get; set; }

        public ReviewPoint()
        {
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            this.Adds = new Adds();
        }
    }

    /// <summary>
    /// Container for the content entries plus a few attributes; Text defaults to "text" rather than
    /// to an empty string.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("ReviewContents")]
    public class ReviewContents : ViewModelBase
    {
        private string _text;

        private string _action;

        private string _methodkey;

        private string _defaultkey;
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
                RaisePropertiesChanged("Text");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("action")]
        public string Action
        {
            get
            {
                return this._action;
            }
            set
            {
                this._action = value;
                RaisePropertiesChanged("Action");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("methodkey")]
        public string Methodkey
        {
            get
            {
                return this._methodkey;
            }
            set
            {
                this._methodkey = value;
                RaisePropertiesChanged("Methodkey");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("defaultkey")]
        public string Defaultkey
        {
            get
            {
                return this._defaultkey;
            }
            set
            {
                this._defaultkey = value;
                RaisePropertiesChanged("Defaultkey");
            }
        }

        /// <summary>
        /// Flattened list: each entry is written as a &lt;ReviewContent&gt; element directly inside
        /// &lt;ReviewContents&gt;.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ReviewContent")]
        public List<ReviewContent> RcList { get; set; }

        public ReviewContents()
        {
           Text= "text";
            Action= string.Empty;
            Methodkey= string.Empty;
            Defaultkey= string.Empty;
            this.RcList = new List<ReviewContent>();
        }
    }

    /// <summary>
    /// One content row with its own adds and categories. Its selection state is stored in XML as an
    /// integer through St.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRoot("ReviewContent")]
    public class ReviewContent : ViewModelBase
    {
	    private string _methodkey;

        private string _defaultkey;

        private string _text;

        private string _tokenref;

        private string _subjectref;

        private bool _selected;

        private int _status;

        private string _displayName;

        private string _des;

        [System.Xml.Serialization.XmlAttributeAttribute("methodkey")]
        public string Methodkey
        {
            get
            {
                return this._methodkey;
            }
            set
            {
                this._methodkey = value;
                RaisePropertiesChanged("Methodkey");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("defaultkey")]
        public string Defaultkey
        {
            get
            {
                return this._defaultkey;
            }
            set
            {
                this._defaultkey = value;
                RaisePropertiesChanged("Defaultkey");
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
                RaisePropertiesChanged("Text");
            }
        }
        /// <summary>
        /// The XML attribute here is "tokenRef" with a capital R, while the other classes use
        /// "tokenref". XML names are case-sensitive, so files must use this exact spelling for the
        /// value to load.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("tokenRef")]
        public string Tokenref
        {
            get
            {
                return this._tokenref;
            }
            set
            {
                this._tokenref = value;
                RaisePropertiesChanged("Tokenref");
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("subjectref")]
        public string Subjectref
        {
            get
            {
                return this._subjectref;
            }
            set
            {
                this._subjectref = value;
                RaisePropertiesChanged("Subjectref");
            }
        }
        /// <summary>
        /// Bound boolean that is not written to XML directly; St carries it into the file.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Selected
        {
            get
            {
                return this._selected;
            }
            set
            {
                this._selected = value;
                RaisePropertiesChanged("Selected");
            }
        }
        /// <summary>
        /// Writes Selected as an integer, 1 for true and 0 for false. On read, any non-zero value
        /// becomes true, so selected="2" loads as true and is written back as 1.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute("selected")]
        public int St
        {
            get
            {
                return System.Convert.ToInt32(Selected);
            }
            set
            {
                Selected = System.Convert.ToBoolean(value);
            }
        }
        [System.Xml.Serialization.XmlAttributeAttribute("status")]
        public int Status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
                RaisePropertiesChanged("Status");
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
                RaisePropertiesChanged("DisplayName");
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Des
        {
            get { return _des; }
            set
            {
                _des = value;
                RaisePropertiesChanged("Des");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("description")]
        public XmlCDataSection Description
        {
            get
            {
                XmlDocument xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(Des);
            }
            set
            {
                Des = value?.Value;
            }
        }

        /// <summary>
        /// Not written to XML directly; it reaches the file only through Tempdesc.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string TmpDes { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("tempdesc")]
        public XmlCDataSection Tempdesc
        {
            get
            {
                // Returning null for empty text makes XmlSerializer omit the tempdesc element
                // entirely. A file without the element leaves the constructor's empty string in
                // place.
                if (TmpDes == string.Empty)
                    return null;
                XmlDocument xDoc = new XmlDocument();
                return xDoc.CreateCDataSection(TmpDes);
            }
            set
            {
                TmpDes = value?.Value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("AddCategorys")]
        public AddCategorys AddCategorys { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("adds")]
        public Adds Adds { get; set; }

        /// <summary>
        /// These three point values are excluded from XML; they only hold values assigned at
        /// runtime and notify bindings when they change.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PointDefault
        {
            get
            {
                return _pointDefault;
            }
            set
            {
                _pointDefault = value;
                RaisePropertiesChanged("PointDefault");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string PointLow
        {
            get
            {
                return _pointLow;
            }
            set
            {
                _pointLow = value;
                RaisePropertiesChanged("PointLow");
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string PointHigh
        {
            get
            {
                return _pointHigh;
            }
            set
            {
                _pointHigh = value;
                RaisePropertiesChanged("PointHigh");
            }
        }
        /// <summary>
        /// A new content starts selected with Status 1; DisplayName is left as "TEvalReviewContent"
        /// by the second assignment.
        /// </summary>
        public ReviewContent()
		{
            Methodkey = string.Empty;
            Defaultkey = string.Empty;
            Text = string.Empty;
            Tokenref = string.Empty;
            DisplayName = string.Empty;
            Selected = true;
            Status = 1;
            DisplayName = "TEvalReviewContent";
            TmpDes = string.Empty;
            this.AddCategorys = new AddCategorys();
            this.Adds = new Adds();
		}

        private string _pointDefault;

        private string _pointLow;

        private string _pointHigh;
    }

}
