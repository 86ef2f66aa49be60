/*
 * Enumerations for the bid workflow model: activity kinds, activity extend type, review method,
 * vote handling, vote data source and summary category. Where XmlEnum is present, XmlSerializer
 * writes and reads the given text instead of the member name. So EasyWorkFlowActivityType appears
 * as the strings "0" to "10", and ActivityPsType and ActivityVoteFrom appear as their code words.
 * ActivityExtendType, ActivityVoteType and ActivityStatDescType have no XmlEnum and serialize by
 * member name. Description attributes carry display text that can be read through reflection.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;


namespace ServiceContract.drarolia.BidTbzc
{
    /// <summary>
    /// 工作流活动类型
    /// </summary>
    [Serializable]
    public enum EasyWorkFlowActivityType
    {
        /// <summary>
        /// 初始化活动，业务过程的第一个活动
        /// </summary>
        [XmlEnum("0")]
        [Description("初始化活动，业务过程的第一个活动")]
        AtInitial = 0,
        /// <summary>
        /// 常规交互活动: 实际的业务环节，在前台对应实际的应用逻辑，完成此活动需要实际人员的参与。在所有活动类型中，只有INTERACTION活动才需要与实际人员交互。
        /// </summary>
        [XmlEnum("1")]
        [Description( "常规交互活动: 实际的业务环节，在前台对应实际的应用逻辑，完成此活动需要实际人员的参与。在所有活动类型中，只有INTERACTION活动才需要与实际人员交互。")]
        AtInteraction = 1,
        /// <summary>
        /// 常规自动活动: 同样对应实际的业务环节，但是实际的应用逻辑位于后台，由工作流引擎自动调用完成
        /// </summary>
        [XmlEnum("2")]
        [Description( "常规自动活动: 同样对应实际的业务环节，但是实际的应用逻辑位于后台，由工作流引擎自动调用完成")]
        AtAutomation = 2,
        /// <summary>
        /// 与分支活动: 不针对具体业务环节，此活动将同时派生出若干后继活动。AUTO_EXECUTIVE指明相应应用逻辑的执行体
        /// </summary>
        [XmlEnum("3")]
        [Description("与分支活动: 不针对具体业务环节，此活动将同时派生出若干后继活动。AUTO_EXECUTIVE指明相应应用逻辑的执行体" )]
        AtAndBranch = 3,
        /// <summary>
        /// 与汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行与汇聚同步。此活动将进行活动的前依赖规则检查，只有所有的前依赖规则均被满足，才可流向后继活动
        /// </summary>
        [XmlEnum("4")]
        [Description("与汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行与汇聚同步。此活动将进行活动的前依赖规则检查，只有所有的前依赖规则均被满足，才可流向后继活动")]
        AtAndMerge = 4,
        /// <summary>
        /// 或分支活动: 此活动将根据判断选择一个后继活动
        /// </summary>
        [XmlEnum("5")]
        [Description("或分支活动: 此活动将根据判断选择一个后继活动" )]
        AtOrBranch = 5,
        /// <summary>
        /// 或汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行或汇聚同步。它同样将进行活动的前依赖规则检查，但是在前依赖规则只要存在一条满足指定条件的，就可以流向后继活动
        /// </summary>
        [XmlEnum("6")]
        [Description("或汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行或汇聚同步。它同样将进行活动的前依赖规则检查，但是在前依赖规则只要存在一条满足指定条件的，就可以流向后继活动")]
        AtOrMeger = 6,
        /// <summary>
        /// 投票汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行或汇聚同步。它同样将进行活动的前依赖规则检查，但是在前依赖规则只要存在一条满足指定条件的，就可以流向后继活动。OR_MERGE_FLAG用于指定或汇聚条件。
        /// </summary>
        [XmlEnum("7")]
        [Description("投票汇聚活动: 是一同步活动，不针对具体业务环节，流经此处的任务将进行或汇聚同步。它同样将进行活动的前依赖规则检查，但是在前依赖规则只要存在一条满足指定条件的，就可以流向后继活动。OR_MERGE_FLAG用于指定或汇聚条件。" )]
        AtVoteMerger = 7,
        /// <summary>
        /// 哑活动: 不针对具体业务环节，它可以作为某些活动的虚拟后继活动，还可以使用它来构造更为复杂的业务规则。若哑活动有后继活动，则可以立即流向后继活动
        /// </summary>
        [XmlEnum("8")]
        [Description("哑活动: 不针对具体业务环节，它可以作为某些活动的虚拟后继活动，还可以使用它来构造更为复杂的业务规则。若哑活动有后继活动，则可以立即流向后继活动")]
        AtDummy = 8,
        /// <summary>
        /// 终结活动: 表明相应业务过程的终结，不针对具体业务环节
        /// </summary>
        [XmlEnum("9")]
        [Description("终结活动: 表明相应业务过程的终结，不针对具体业务环节" )]
        AtCompletion = 9,
        /// <summary>
        /// 用户自定义活动的值
        /// </summary>
        [XmlEnum("10")]
        [Description("用户自定义活动" )]
        AtUser = 10
    }

    /// <summary>
    ///  ActivityExtendType取值
    /// </summary>
    [Serializable]
    public enum ActivityExtendType
    {
        /// <summary>
        /// Each enum's zero member is also default(T), so an unset field of this type reads as
        /// AeSystem.
        /// </summary>
        [Description("系统活动")]
        AeSystem = 0,

        [Description("常规活动")]
        AeManual = 1,
    }
    /// <summary>
    /// 评审制度
    /// </summary>
    [Serializable]
    public enum ActivityPsType
    {

        /// <summary>
        /// Empty maps to an empty string, so an attribute written with no text deserializes to
        /// Empty rather than failing. Text that matches none of these mappings makes XmlSerializer
        /// throw.
        /// </summary>
        [XmlEnum("")]
        [Description("无")]
        Empty = 0,

        /// <summary>
        /// The numeric values and the XML text are independent. Changing a number alters stored
        /// integers but not the XML. Renaming a member keeps the XML, because XmlEnum fixes the
        /// text.
        /// </summary>
        [XmlEnum("mtd_sel_pass")]
        [Description("通过制")]
        mtd_sel_pass = 1,

        [XmlEnum("mtd_sel_passex")]
        [Description("扩展通过制")]
        mtd_sel_passex = 2,

        [XmlEnum("mtd_text_score")]
        [Description("打分制度")]
        mtd_text_score = 3,

        [XmlEnum("mtd_sel_ranking")]
        [Description("推荐候选人制度")]
        mtd_sel_ranking = 4,

        [XmlEnum("mtd_sel_rw")]
        [Description("入围制度")]
        mtd_sel_rw = 5,


    }
    /// <summary>
    /// 表决类型：直接汇总/表决
    /// </summary>
    public enum ActivityVoteType
    {
        /// <summary>
        /// 直接汇总
        /// </summary>
        [Description("直接汇总")]
        None = 0,
        /// <summary>
        /// 如果专家评审意见不一致出发表决结果
        /// </summary>
        [Description("专家评审不一致就发起表决")]
        Execute = 1,
        /// <summary>
        /// 少数服从多数，汇总结果
        /// </summary>
        [Description("少数服从多数汇总结果")]
        Default = 2
    }
    /// <summary>
    /// 评审数据来源
    /// </summary>
    [Serializable]
    public enum ActivityVoteFrom
    {
        /// <summary>
        /// As with ActivityPsType, Empty is both the zero default and the mapping for empty
        /// attribute text.
        /// </summary>
        [XmlEnum("")]
        [Description("空")]
        Empty = 0,
        
        [XmlEnum("Content")]
        [Description("评审内容")]
        Content = 1,

        [XmlEnum("Factor")]
        [Description("评审因素")]
       Factor = 2
    }
    /// <summary>
    /// 汇总类型
    /// </summary>
    public enum ActivityStatDescType
    {
        /// <summary>
        /// There is no XmlEnum here, so serialized values are member names such as "Bus" or "Tec".
        /// Renaming a member breaks the reading of XML written earlier.
        /// </summary>
        [Description("无汇总")]
        Empty = 0,

        [Description("有汇总")]
        Has = 1,

        [Description("商务标")]
        Bus = 2,

        [Description("技术标")]
        Tec = 3,

        [Description("资信标")]
        Cre = 4,
        [Description("其他")]
        Qt = 5
    }
}
