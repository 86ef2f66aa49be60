using System.Collections.Generic;
using AutoBidTool.Selsarix;
using Xunit;

namespace AutoBid.Tests
{
    /// <summary>The Selsarix quote rules the generation rests on (SelsarixQuoteCalculator as SelsarixBidGenerator.SelectQuote calls it).</summary>
    public sealed class SelsarixRulesTests
    {
        private static Dictionary<string, object> Info(params string[] pairs)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2) values[pairs[i]] = pairs[i + 1];
            return values;
        }

        [Fact]
        public void Quote_BandFollowsTheBaseAndTheRates_AndASavedQuoteIsReusedOnlyInsideIt()
        {
            var info = Info("quote_method", "risk_discount", "risk_discount_rate_min", "2", "risk_discount_rate_max", "4.5", "quote_base_amount", "200000");
            SelsarixQuoteResult lowest = SelsarixQuoteCalculator.Calculate(info, 999999m, null, (min, max) => min);
            Assert.Equal(191000m, lowest.Amount);
            Assert.Equal(196000L, lowest.MaximumIntegerAmount);
            Assert.Equal("quote_base_amount", lowest.Source);

            SelsarixQuoteResult reused = SelsarixQuoteCalculator.Calculate(info, 999999m, 195000m, (min, max) => min);
            Assert.True(reused.Reused);
            Assert.Equal(195000m, reused.Amount);
            Assert.Equal("LP_QUOTE_STATE_CONFLICT", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(info, 999999m, 197000m, null)).Code);
        }

        [Fact]
        public void Quote_InvalidInputsAreRefused()
        {
            Assert.Equal("LP_QUOTE_FIXED_AMOUNT_INVALID", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(Info("quote_method", "fixed_amount", "fixed_quote_amount", "100001"), 100000m, null, null)).Code);
            Assert.Equal("LP_QUOTE_RATE_RANGE_INVALID", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(Info("quote_method", "maximum_discount", "maximum_discount_rate_min", "5", "maximum_discount_rate_max", "3"), 100000m, null, null)).Code);
            Assert.Equal("LP_QUOTE_RANGE_EMPTY", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(Info("quote_method", "maximum_discount", "maximum_discount_rate_min", "1.2", "maximum_discount_rate_max", "1.5"), 99m, null, null)).Code);
            Assert.Equal("LP_QUOTE_BASE_MISSING", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(Info("quote_method", "fixed_discount", "fixed_discount_rate", "3"), 0m, null, null)).Code);
            Assert.Equal("LP_QUOTE_METHOD_UNSUPPORTED", Assert.Throws<SelsarixException>(() => SelsarixQuoteCalculator.Calculate(Info("quote_method", "lowest"), 100000m, null, null)).Code);
        }
    }
}
