namespace ServiceContract.drarolia.InputXiangShan.Build.Data
{
  using System.Xml.Serialization;


  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
  public class 建设项目信息表 {
    
    private string 项目编号Field;
    
    private string 项目名称Field;
    
    private string 工程地市Field;

    private string 工程县区Field;

    private string 工程地点Field;

    private int 投资类型Field;

    private int 清单类型Field;

    private int 计价依据Field;

    private int 文件类型Field;

    private int 工程类别Field;

    private int 工程类型Field;

    private int 工程分类Field;

    private int 结构类型Field;

    private string 工程特征Field;

    private decimal 建筑面积或其他专业指标Field;

    private int 造价金额Field;

    private string 编制说明内容Field;

    private string 软件名称及版本Field;

    private 建设项目信息表地区级别 地区级别Field;

    private 建设项目信息表计税方式 计税方式Field;

    private string 接口版本Field;

    private string 地区Field;

    private string 预算锁号Field;

    private string 锁的SN号码Field;

    private string 备注Field;
    public 建设项目信息表()
    {
      this.接口版本Field = "2.0";
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 项目编号
    {
      get
      {
        return this.项目编号Field;
      }
      set
      {
        this.项目编号Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 项目名称
    {
      get
      {
        return this.项目名称Field;
      }
      set
      {
        this.项目名称Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 工程地市
    {
      get
      {
        return this.工程地市Field;
      }
      set
      {
        this.工程地市Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 工程县区
    {
      get
      {
        return this.工程县区Field;
      }
      set
      {
        this.工程县区Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 工程地点
    {
      get
      {
        return this.工程地点Field;
      }
      set
      {
        this.工程地点Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 投资类型
    {
      get
      {
        return this.投资类型Field;
      }
      set
      {
        this.投资类型Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 清单类型
    {
      get
      {
        return this.清单类型Field;
      }
      set
      {
        this.清单类型Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 计价依据
    {
      get
      {
        return this.计价依据Field;
      }
      set
      {
        this.计价依据Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 文件类型
    {
      get
      {
        return this.文件类型Field;
      }
      set
      {
        this.文件类型Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 工程类别
    {
      get
      {
        return this.工程类别Field;
      }
      set
      {
        this.工程类别Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 工程类型
    {
      get
      {
        return this.工程类型Field;
      }
      set
      {
        this.工程类型Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 工程分类
    {
      get
      {
        return this.工程分类Field;
      }
      set
      {
        this.工程分类Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 结构类型
    {
      get
      {
        return this.结构类型Field;
      }
      set
      {
        this.结构类型Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 工程特征
    {
      get
      {
        return this.工程特征Field;
      }
      set
      {
        this.工程特征Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public decimal 建筑面积或其他专业指标
    {
      get
      {
        return this.建筑面积或其他专业指标Field;
      }
      set
      {
        this.建筑面积或其他专业指标Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int 造价金额
    {
      get
      {
        return this.造价金额Field;
      }
      set
      {
        this.造价金额Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 编制说明内容
    {
      get
      {
        return this.编制说明内容Field;
      }
      set
      {
        this.编制说明内容Field = value;
      }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 软件名称及版本
    {
      get
      {
        return this.软件名称及版本Field;
      }
      set
      {
        this.软件名称及版本Field = value;
      }
    }


    [System.Xml.Serialization.XmlAttributeAttribute()]
    public 建设项目信息表地区级别 地区级别
    {
      get
      {
        return this.地区级别Field;
      }
      set
      {
        this.地区级别Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public 建设项目信息表计税方式 计税方式
    {
      get
      {
        return this.计税方式Field;
      }
      set
      {
        this.计税方式Field = value;
      }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 接口版本
    {
      get
      {
        return this.接口版本Field;
      }
      set
      {
        this.接口版本Field = value;
      }
    }


    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 地区
    {
      get
      {
        return this.地区Field;
      }
      set
      {
        this.地区Field = value;
      }
    }


    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 预算锁号
    {
      get
      {
        return this.预算锁号Field;
      }
      set
      {
        this.预算锁号Field = value;
      }
    }


    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string 锁的SN号码
    {
      get
      {
        return this.锁的SN号码Field;
      }
      set
      {
        this.锁的SN号码Field = value;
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
