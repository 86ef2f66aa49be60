/*
 * Reads and writes field values inside a Configuration object. Summarys holds titles, each title
 * holds sub-lists, and each sub-list holds token-keyed items. SingTenders holds one flat list of
 * token-keyed entries. Lookups match tokens regardless of case, except GetSummaryValue, which
 * compares title and item tokens exactly. All helpers return null or do nothing when the
 * configuration or the relevant section is null. EnsureSingTenderValue joins the two sections: it
 * looks a token up in Summarys and creates or refreshes the matching SingTenders entry with that
 * item's text.
 */
using System.Linq;
using ServiceContract.drarolia;

namespace AutoBidBrareliaCli
{
    internal static class FieldWriter
    {
        /// <summary>
        /// 按标题token和字段token读取Summarys嵌套结构中字段的Value
        /// </summary>
        public static string GetSummaryValue(Configuration configuration, string titleToken, string itemToken)
        {
            if (configuration == null || configuration.Summarys == null)
            {
                return null;
            }

            var title = configuration.Summarys.SummaryTitleList
                .FirstOrDefault(t => t.Token.Equals(titleToken));

            // An empty title is skipped at once, and a title without the item falls through to
            // null.
            if (title != null && title.SummaryItemList.Count > 0)
            {
                var item = title.SummaryItemList.SelectMany(s => s.SummaryItemList)
                    .FirstOrDefault(i => i.Token.Equals(itemToken));

                if (item != null)
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// 不依赖标题token，直接遍历所有字段按item token查找Value。
        /// </summary>
        public static string GetSummaryValueByToken(Configuration configuration, string itemToken)
        {
            if (configuration == null || configuration.Summarys == null)
            {
                return null;
            }

            foreach (var title in configuration.Summarys.SummaryTitleList)
            {
                foreach (var subList in title.SummaryItemList)
                {
                    var item = subList.SummaryItemList.FirstOrDefault(
                        i => string.Equals(i.Token, itemToken, System.StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        return item.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置Summarys嵌套结构中字段的Value（按token搜索所有标题下的所有字段）
        /// </summary>
        public static void SetSummaryValue(Configuration configuration, string token, string value)
        {
            if (configuration == null || configuration.Summarys == null)
            {
                return;
            }

            foreach (var summaryTitle in configuration.Summarys.SummaryTitleList)
            {
                foreach (var subList in summaryTitle.SummaryItemList)
                {
                    var item = subList.SummaryItemList.FirstOrDefault(i => string.Equals(i.Token, token, System.StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        item.Value = value;
                    }
                }
            }
        }

        /// <summary>
        /// 查找Summarys嵌套结构中指定token的SummaryItem
        /// </summary>
        public static SummaryItem FindSummaryItem(Configuration configuration, string token)
        {
            if (configuration == null || configuration.Summarys == null)
            {
                return null;
            }

            foreach (var summaryTitle in configuration.Summarys.SummaryTitleList)
            {
                foreach (var subList in summaryTitle.SummaryItemList)
                {
                    var item = subList.SummaryItemList.FirstOrDefault(i => string.Equals(i.Token, token, System.StringComparison.OrdinalIgnoreCase));
                    if (item != null)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 设置SingTenders列表中顶级投标字段的Value
        /// </summary>
        public static void SetSingTenderValue(Configuration configuration, string token, string value)
        {
            if (configuration == null || configuration.SingTenders == null)
            {
                return;
            }

            var tender = configuration.SingTenders.SingTenderList
                .FirstOrDefault(i => string.Equals(i.Token, token, System.StringComparison.OrdinalIgnoreCase));

            if (tender != null)
            {
                tender.Value = value;
            }
        }

        /// <summary>
        /// Creates the entry when missing. Its Text and Description come from the matching summary
        /// item's Text, or from the token when no summary item exists. The value is then always
        /// set.
        /// </summary>
        public static void EnsureSingTenderValue(Configuration configuration, string token, string value)
        {
            if (configuration == null || configuration.SingTenders == null)
            {
                return;
            }

            var tender = configuration.SingTenders.SingTenderList
                .FirstOrDefault(i => string.Equals(i.Token, token, System.StringComparison.OrdinalIgnoreCase));
            var summaryItem = FindSummaryItem(configuration, token);

            if (tender == null)
            {
                tender = new SingTender
                {
                    Token = token,
                    Text = summaryItem == null ? token : summaryItem.Text,
                    Description = summaryItem == null ? token : summaryItem.Text,
                    DisplayName = summaryItem == null ? null : summaryItem.DisplayName
                };
                configuration.SingTenders.SingTenderList.Add(tender);
            }

            tender.Value = value;
            // Existing entries are also re-synced from the summary item, so their Text,
            // Description and DisplayName follow Summarys rather than keeping older values.
            if (summaryItem != null)
            {
                tender.Text = summaryItem.Text;
                tender.Description = summaryItem.Text;
                tender.DisplayName = summaryItem.DisplayName;
            }
        }
    }
}
