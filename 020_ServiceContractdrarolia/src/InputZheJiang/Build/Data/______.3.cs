using System;
using System.Xml;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace ServiceContract.drarolia.InputZheJiang.Build.Data
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public enum 建设项目信息表地区级别
    {
        地市级,

        省级,

        国控制省际边界地区,
    }


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public enum 建设项目信息表计税方式
    {
        一般计税方法,

        简易计税方法,
    }
}

#pragma warning restore 1591
