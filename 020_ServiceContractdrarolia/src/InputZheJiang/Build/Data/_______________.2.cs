namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
  using System.Xml.Serialization;


  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class 人材机造价信息差额调整法表记录 {
    private string 序号Field;

    private string 名称Field;

    private string 规格型号Field;

    private string 单位Field;

    private decimal 数量Field;

    private decimal 波动幅度Field;

    private decimal 可调幅度Field;

    private decimal 基准单价Field;

    private decimal 调整单价Field;

    private decimal 价差Field;

    private decimal 价差合计Field;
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
    public string 单位
    {
      get
      {
        return this.单位Field;
      }
      set
      {
        this.单位Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 数量
    {
      get
      {
        return this.数量Field;
      }
      set
      {
        this.数量Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 波动幅度
    {
      get
      {
        return this.波动幅度Field;
      }
      set
      {
        this.波动幅度Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 可调幅度
    {
      get
      {
        return this.可调幅度Field;
      }
      set
      {
        this.可调幅度Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 基准单价
    {
      get
      {
        return this.基准单价Field;
      }
      set
      {
        this.基准单价Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 调整单价
    {
      get
      {
        return this.调整单价Field;
      }
      set
      {
        this.调整单价Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 价差
    {
      get
      {
        return this.价差Field;
      }
      set
      {
        this.价差Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 价差合计
    {
      get
      {
        return this.价差合计Field;
      }
      set
      {
        this.价差合计Field = value;
      }
    }
  }
}
