namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
  using System.Xml.Serialization;


  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class 人材机价格指数差额调整法表记录 {
    private string 序号Field;

    private string 名称Field;

    private string 规格型号Field;

    private string 定值权重AField;

    private string 定值权重BField;

    private string 基本价格指数Field;

    private string 现行价格指数Field;

    private string 备注Field;
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 序号
    {
      get
      {
        return this.序号Field;
      }
      set
      {
        this.序号Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 名称
    {
      get
      {
        return this.名称Field;
      }
      set
      {
        this.名称Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 规格型号
    {
      get
      {
        return this.规格型号Field;
      }
      set
      {
        this.规格型号Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 定值权重A
    {
      get
      {
        return this.定值权重AField;
      }
      set
      {
        this.定值权重AField = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 定值权重B
    {
      get
      {
        return this.定值权重BField;
      }
      set
      {
        this.定值权重BField = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 基本价格指数
    {
      get
      {
        return this.基本价格指数Field;
      }
      set
      {
        this.基本价格指数Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 现行价格指数
    {
      get
      {
        return this.现行价格指数Field;
      }
      set
      {
        this.现行价格指数Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 备注
    {
      get
      {
        return this.备注Field;
      }
      set
      {
        this.备注Field = value;
      }
    }
  }
}
