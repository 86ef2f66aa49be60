/*
 * Models the toolbar XML configuration: a root "ToolBar" element holds repeated "ButtonGroup"
 * elements, and each group holds repeated "Button" elements whose settings are attributes.
 * XmlSerializer fills these classes through their public setters.
 * ToolBarCommandViewModel.SetToolbar then orders groups by GroupIndex and buttons by CommandIndex,
 * and it and the menu view model match buttons to registered actions by Token.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// 工具按钮列表
/// </summary>
[System.Serializable]
[XmlRoot(Namespace = "", IsNullable = false, ElementName = "ToolBar")]
public class ToolBarList
{
    private List<ButtonGroup> _buttonGroups;

    /// <summary>
    /// Each ButtonGroup element becomes one list entry, with no wrapping element; SetToolbar copes
    /// with a null list.
    /// </summary>
    [XmlElement("ButtonGroup")]
    public List<ButtonGroup> ButtonGroups
    {
        get { return this._buttonGroups; }
        set { this._buttonGroups = value; }
    }
}

/// <summary>
/// 下拉按钮组
/// </summary>
[System.Serializable]
public class ButtonGroup
{
    private List<ButtonCommand> _buttonGroups;
    private int _groupIndex;
    private string _name;

    [XmlElement("Button")]
    public List<ButtonCommand> ButtonGroups
    {
        get { return this._buttonGroups; }
        set { this._buttonGroups = value; }
    }
    [XmlAttribute]
    public string Name
    {
        get { return this._name; }
        set { this._name = value; }
    }
    [XmlAttribute]
    public int GroupIndex
    {
        get { return this._groupIndex; }
        set { this._groupIndex = value; }
    }
}

/// <summary>
/// 下拉按钮组成员
/// </summary>
[System.Serializable]
public class ButtonCommand
{
    /// <summary>
    /// Token is the key into ButtonActions and ButtonUpdateHandlers, compared case-sensitively. A
    /// token with no action stops SetToolbar from adding that button and any later button in its
    /// group.
    /// </summary>
    private string _token;
    private string _text;
    private string _largerImage;
    private string _smallImage;
    /// <summary>
    /// When false, SetToolbar skips the button, but only after its token has passed the action
    /// check.
    /// </summary>
    private bool _visible;
    /// <summary>
    /// Sets the button's initial IsEnabled, and the initial Enable of any menu item with the same
    /// Token.
    /// </summary>
    private bool _enable;
    private string _hint;
    private int _commandIndex;

    [XmlAttribute]
    public string Token
    {
        get { return this._token; }
        set { this._token = value; }
    }
    [XmlAttribute]
    public string Text
    {
        get { return this._text; }
        set { this._text = value; }
    }
    [XmlAttribute]
    public string LargerImage
    {
        get { return _largerImage; }
        set { this._largerImage = value; }
    }
    [XmlAttribute]
    public string SmallImage
    {
        get { return _smallImage; }
        set { this._smallImage = value; }
    }
    [XmlAttribute]
    public bool Visible
    {
        get { return _visible; }
        set { this._visible = value; }
    }
    [XmlAttribute]
    public bool Enable
    {
        get { return _enable; }
        set { this._enable = value; }
    }
    [XmlAttribute]
    public string Hint
    {
        get { return _hint; }
        set { this._hint = value; }
    }
    /// <summary>
    /// Orders buttons within a group, as GroupIndex orders the groups; equal values keep their XML
    /// order because OrderBy is stable.
    /// </summary>
    [XmlAttribute]
    public int CommandIndex
    {
        get { return _commandIndex; }
        set { this._commandIndex = value; }
    }
}
