using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;

namespace AutoBidTool.Selsarix
{
    /// <summary>
    /// The quote from the task's project_info. The base is quote_base_amount, else the tender's budget (预算审核价).
    /// quote_method: fixed_amount (fixed_quote_amount), fixed_discount (fixed_discount_rate), maximum_discount
    /// (a whole-yuan amount drawn in the band of maximum_discount_rate_min..max) or risk_discount (risk_discount_rate_min..max).
    /// Rates are percent below the base. A quote saved by an earlier run of the same task is reused when it still lies in the band.
    /// </summary>
    internal static class SelsarixQuoteCalculator
    {
        internal static SelsarixQuoteResult Calculate(IDictionary<string, object> projectInfo, decimal tenderBudget, decimal? previous, Func<long, long, long> pick)
        {
            decimal taskBase = Amount(projectInfo, "quote_base_amount");
            decimal baseAmount = taskBase > 0 ? taskBase : tenderBudget;
            if (baseAmount <= 0) throw new SelsarixException("quote", "LP_QUOTE_BASE_MISSING", "临平报价缺少基准金额（任务 quote_base_amount 或发包文件预算审核价）。");
            string mode = SelsarixValues.String(projectInfo, "quote_method").ToLowerInvariant();
            var result = new SelsarixQuoteResult { Mode = mode, BaseAmount = baseAmount, Source = taskBase > 0 ? "quote_base_amount" : "tender_budget" };
            switch (mode)
            {
                case "fixed":
                case "fixed_amount":
                    decimal fixedAmount = Amount(projectInfo, "fixed_quote_amount");
                    if (fixedAmount <= 0 || fixedAmount > baseAmount)
                        throw new SelsarixException("quote", "LP_QUOTE_FIXED_AMOUNT_INVALID", "临平固定报价必须大于 0 且不超过基准金额。");
                    result.MinimumIntegerAmount = result.MaximumIntegerAmount = (long)decimal.Floor(fixedAmount);
                    result.Amount = fixedAmount;
                    break;
                case "fixed_discount":
                case "fixed_rate":
                    decimal rate = Rate(projectInfo, "fixed_discount_rate");
                    result.LowMinimumRate = result.HighMaximumRate = rate;
                    result.MinimumIntegerAmount = result.MaximumIntegerAmount = (long)decimal.Floor(baseAmount * (100 - rate) / 100);
                    result.Amount = result.MaximumIntegerAmount;
                    break;
                case "maximum_discount":
                case "risk_discount":
                    string prefix = mode == "risk_discount" ? "risk_discount_rate" : "maximum_discount_rate";
                    result.LowMinimumRate = Rate(projectInfo, prefix + "_min");
                    result.HighMaximumRate = Rate(projectInfo, prefix + "_max");
                    if (result.LowMinimumRate > result.HighMaximumRate)
                        throw new SelsarixException("quote", "LP_QUOTE_RATE_RANGE_INVALID", "临平下浮率下限大于上限。");
                    result.MinimumIntegerAmount = (long)decimal.Ceiling(baseAmount * (100 - result.HighMaximumRate) / 100);
                    result.MaximumIntegerAmount = (long)decimal.Floor(baseAmount * (100 - result.LowMinimumRate) / 100);
                    if (result.MinimumIntegerAmount > result.MaximumIntegerAmount || result.MaximumIntegerAmount <= 0)
                        throw new SelsarixException("quote", "LP_QUOTE_RANGE_EMPTY", "临平下浮率区间内没有整数报价。");
                    result.Amount = (pick ?? SecureBetween)(result.MinimumIntegerAmount, result.MaximumIntegerAmount);
                    break;
                default:
                    throw new SelsarixException("quote", "LP_QUOTE_METHOD_UNSUPPORTED", "临平报价方式不受支持：" + mode + "。");
            }
            if (previous.HasValue)
            {
                if (previous.Value < result.MinimumIntegerAmount || previous.Value > Math.Max(result.MaximumIntegerAmount, result.Amount))
                    throw new SelsarixException("quote", "LP_QUOTE_STATE_CONFLICT", "已保存的临平报价不在本次报价区间内。");
                result.Amount = previous.Value;
                result.Reused = true;
                result.Source = "persisted";
            }
            return result;
        }

        private static decimal Amount(IDictionary<string, object> values, string key)
        {
            string text = SelsarixValues.String(values, key).Replace(",", "");
            if (text.Length == 0) return 0;
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) || value < 0)
                throw new SelsarixException("quote", "LP_QUOTE_INPUT_INVALID", "临平报价参数无效：" + key + "。");
            return value;
        }

        private static decimal Rate(IDictionary<string, object> values, string key)
        {
            string text = SelsarixValues.String(values, key).TrimEnd('%');
            decimal value;
            if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out value) || value < 0 || value >= 100)
                throw new SelsarixException("quote", "LP_QUOTE_RATE_INVALID", "临平下浮率缺失或不在 0-100 之间：" + key + "。");
            return value;
        }

        private static long SecureBetween(long minimum, long maximum)
        {
            ulong span = (ulong)(maximum - minimum) + 1UL;
            byte[] bytes = new byte[8];
            ulong limit = ulong.MaxValue - (ulong.MaxValue % span);
            ulong value;
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                do { random.GetBytes(bytes); value = BitConverter.ToUInt64(bytes, 0); } while (value >= limit);
            return minimum + (long)(value % span);
        }
    }
}
