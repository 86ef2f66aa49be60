/*
 * Reads a single review definition and exposes its parts and its score thresholds. ZbReviewManager
 * either deserializes a ZbReview from a UTF-8 XML file or receives one through Init, then hands
 * out its method, point, adds and contents, returning null whenever no review is held.
 * ZbAddsManager looks up or updates add entries by exact key, and the point_default, point_low and
 * point_high values are read from the review's own adds that way.
 */
using ServiceContract.drarolia.Public;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ServiceContract.drarolia.zb.Review
{
    public class ZbReviewManager
    {
        private readonly String _reviewFileName = null;
        private ZbReview _rw = null;

        /// <summary>
        /// Leaves _rw null, so every getter returns null until Init supplies a review.
        /// </summary>
        public ZbReviewManager()
        {

        }
        public ZbReviewManager(String filename)
        {
            _reviewFileName = filename;
            // Loads the review immediately. A missing file leaves _rw null instead of throwing.
            this._rw = this.CreateReviewValue();
        }

        /// <summary>
        /// 创建用于预览的审查点对象
        /// </summary>
        /// <returns></returns>
        private ZbReview CreateReviewValue()
        {
            // No file means no review, so the getters below fall back to null.
            if (!System.IO.File.Exists(_reviewFileName))
                return null;
            return XmlSerializerHelper.XmlDeserializeFromFile<ZbReview>(_reviewFileName, Encoding.UTF8, true);
        }

        /// <summary>
        /// Replaces any review held so far, including one loaded from the file.
        /// </summary>
        public void Init(ZbReview review)
        {
            _rw = review;
        }
        /// <summary>
        /// 获取审查方法对象
        /// </summary>
        /// <returns></returns>
        public ZbReviewMethod GetReviewMethod()
        {
           return this._rw?.ReviewMethod;
        }

        /// <summary>
        /// 获取审查点对象
        /// </summary>
        /// <returns></returns>
        public ZbReviewPoint GetReviewPoint()
        {
            return this._rw?.ReviewPoint;
        }

        /// <summary>
        /// 获取每个审查点所包含的adds替换列表
        /// </summary>
        /// <returns></returns>
        public ZbAdds GetDefaultAdds()
        {
            return this._rw?.Adds;
        }

        /// <summary>
        /// 获取章节集合
        /// </summary>
        public ZbReviewContentsManager GetReviewContents()
        {
            // Always returns a new wrapper, even when no review is held; its RwContents and list
            // are then null.
            return new ZbReviewContentsManager(this._rw?.ReviewContents);
        }

        /// <summary>
        /// 得到审查点中默认审查通过的分数
        /// </summary>
        /// <returns></returns>
        public string GetPointDefaultValue()
        {
            // Returns null when the review has no adds element or no entry keyed exactly
            // point_default.
            return ZbAddsManager.GetAddValueByKey(this.GetDefaultAdds(), "point_default"); 
        }

        public string GetPointLowValue()
        {
            return ZbAddsManager.GetAddValueByKey(this.GetDefaultAdds(), "point_low");
        }

        public string GetPointHighValue()
        {
            return ZbAddsManager.GetAddValueByKey(this.GetDefaultAdds(), "point_high");
        }


    }


    /// <summary>
    /// 审查章节内容管理对象
    /// </summary>
    public class ZbReviewContentsManager
    {
        /// <summary>
        /// 章节对象
        /// </summary>
        public ZbReviewContents RwContents { get; set; }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rwContents"></param>
        public ZbReviewContentsManager(ZbReviewContents rwContents)
        {
            this.RwContents = rwContents;
        }

        /// <summary>
        /// 获取所有章节
        /// </summary>
        /// <returns></returns>
        public List<ZbReviewContent> GetReviewContentList()
        {
            return this.RwContents?.RcList;
        }

    }

    /// <summary>
    /// 审查点的替换属性集合的读取与修改
    /// </summary>
    public static class ZbAddsManager
    {
        /// <summary>
        /// 根据key来查询对应的值
        /// </summary>
        /// <param name="adds"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetAddValueByKey(ZbAdds adds, string key)
        {
            // string.Equals here is ordinal and case-sensitive, and with duplicate keys the first
            // entry wins. Every entry's Key must be non-null for the lookup to run.
            return adds?.AddList.FirstOrDefault(p => p.Key.Equals(key))?.Value;
        }

        /// <summary>
        /// 根据key来修改对应的值
        /// </summary>
        /// <param name="adds"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetAddValueByKey(ZbAdds adds, string key, string value)
        {
            // Only the first entry with this key is changed. A null adds or an unknown key returns
            // silently, so this never creates entries.
            Add add = adds?.AddList.FirstOrDefault(p => p.Key.Equals(key));
            if (add == null) return;
            // Goes through the Add.Value setter, so bound views receive a Value change
            // notification.
            add.Value = value;
        }
    }
}
