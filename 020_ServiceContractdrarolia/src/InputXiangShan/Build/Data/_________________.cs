namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
  using System.Xml.Serialization;

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class 浙江省建设工程计价成果文件数据标准 {
    
    private 建设项目信息表 建设项目信息表Field;
    
    private 建设项目招标信息表 建设项目招标信息表Field;
    
    private 建设项目招标控制价信息表 建设项目招标控制价信息表Field;
    
    private 建设项目投标报价信息表 建设项目投标报价信息表Field;

    private 建设项目竣工结算价信息表 建设项目竣工结算价信息表Field;

    private System.Collections.Generic.List<项目附加信息表记录> 项目附加信息表Field;

    private 项目数据信息 项目数据信息Field;

    public 建设项目信息表 建设项目信息表
    {
      get
      {
        return this.建设项目信息表Field;
      }
      set
      {
        this.建设项目信息表Field = value;
      }
    }
    public 建设项目招标信息表 建设项目招标信息表
    {
      get
      {
        return this.建设项目招标信息表Field;
      }
      set
      {
        this.建设项目招标信息表Field = value;
      }
    }
    public 建设项目招标控制价信息表 建设项目招标控制价信息表
    {
      get
      {
        return this.建设项目招标控制价信息表Field;
      }
      set
      {
        this.建设项目招标控制价信息表Field = value;
      }
    }
    public 建设项目投标报价信息表 建设项目投标报价信息表
    {
      get
      {
        return this.建设项目投标报价信息表Field;
      }
      set
      {
        this.建设项目投标报价信息表Field = value;
      }
    }

    public 建设项目竣工结算价信息表 建设项目竣工结算价信息表
    {
      get
      {
        return this.建设项目竣工结算价信息表Field;
      }
      set
      {
        this.建设项目竣工结算价信息表Field = value;
      }
    }
    [System.Xml.Serialization.XmlArrayItemAttribute("项目附加信息表记录", IsNullable=false)]
    public System.Collections.Generic.List<项目附加信息表记录> 项目附加信息表
    {
      get
      {
        return this.项目附加信息表Field;
      }
      set
      {
        this.项目附加信息表Field = value;
      }
    }
    public 项目数据信息 项目数据信息
    {
      get
      {
        return this.项目数据信息Field;
      }
      set
      {
        this.项目数据信息Field = value;
      }
    }
  }
}
