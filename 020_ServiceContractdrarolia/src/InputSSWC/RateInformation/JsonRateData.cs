/*
 * Plain data holders for rate values tied to a guid and a section name, each JsonRateSet pairing a
 * token with a price and a rate as strings.
 */
using System;
using System.Collections.Generic;

namespace ServiceContract.drarolia.InputSSWC.RateInformation
{
    public class JsonRateData
    {
        public List<JsonRateSet> JsonRateSet { get; set; }

        public string Guid { get; set; }

        public string BdName { get; set; }


        public JsonRateData() {
            // The list starts empty, so callers can add sets without a null check.
            JsonRateSet = new List<JsonRateSet>();
        }
    }

    public class JsonRateSet
    {
        public string Token { get; set; }

        public string Price { get; set; }

        public string Rate { get; set; }
        /// <summary>
        /// 自定义的存储是否已经绑定需求清单，0-未添加>0-对应清单编码+序号
        /// </summary>
        public string CheckTag { get; set; }
    }
}
