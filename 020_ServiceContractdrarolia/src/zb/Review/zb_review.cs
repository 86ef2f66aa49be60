/*
 * Enumerates how review items are judged: pass/fail or fixed text, and ordinary or
 * highest/lowest/missing-item scoring, with Description attributes holding display labels.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ServiceContract.drarolia.zb.Review
{
    public enum PassType
    {
        [Description("通过/不通过(普通)")]
        mtd_sel_pass,
        [Description("固定文字方式(开标情况评审界面)")]
        mtd_text_fixed,
    }

    public enum ScoreType
    {
        [Description("适用普通打分(商务标得分及其他手动填写分值)")]
        mtd_text_score,
        [Description("适用技术标打分(最高最低缺项）")]
        mtd_text_scorehlm,
    }
}
