/*
 * Wraps one ZbReviewContent and answers score and attachment queries about it. The score getters
 * look up fixed keys in the content's Adds through ZbAddsManager. GetAddCategory finds an
 * attachment category by tokenref through AddCategorysManager.
 */
namespace ServiceContract.drarolia.zb.Review
{
    public class ZbReviewContentManager
    {
        //评审要点数据
        public ZbReviewContent RwContent { get; set; } = null;
        //属性数据
        private readonly ZbAdds _adds;
        //增加类型数据
        private readonly AddCategorys _addCategorys;

        public ZbReviewContentManager(ZbReviewContent rwContent)
        {
            // Adds and AddCategorys are captured once here, so assigning RwContent later does not
            // change what the getters read. A null content leaves both null.
            RwContent = rwContent;
            _adds = RwContent?.Adds;
            _addCategorys = RwContent?.AddCategorys;
        }

        //获取专家段属性
        public ZbAdds GetReviewContentAdds()
        {
            return _adds;
        }

        //获取评审要点附件helper
        public AddCategorys GetReviewContentAddCategorys()
        {
            return _addCategorys;
        }

        //获取默认分
        public string GetPointDefaultValue()
        {
            return ZbAddsManager.GetAddValueByKey(_adds, "point_default");
        }

        //获取分值下限
        public string GetPointLowValue()
        {
            return ZbAddsManager.GetAddValueByKey(_adds, "point_low");
        }

        //获取分值上限
        public string GetPointHighValue()
        {
            return ZbAddsManager.GetAddValueByKey(_adds, "point_high");
        }

        public string GetPartPointValue()
        {
            return ZbAddsManager.GetAddValueByKey(_adds, "point");
        }

        #region 附件管理
        //获取附件
        public AddCategory GetAddCategory(string tokenref)
        {
            return AddCategorysManager.GetAddCategoryByTokenref(_addCategorys, tokenref);
        }
        #endregion 附件管理

    }
}
