using System;

namespace AutoBidBrareliaCli
{
    // SignRule and the parsing of one rule; 010's Brarelia flows (the worker) link this file and hand the rules in as a list.
    internal sealed class SignRule
    {
        public int SealType;
        public string Keyword;
        public string Page;
        public int ShiftX;
        public int ShiftY;
        public bool UsePosition;
        public int SignType;

        public override string ToString()
        {
            if (UsePosition)
            {
                return "type=" + SealType + ", page=" + Page + ", position=(" + ShiftX + "," + ShiftY + "), signType=" + (SignType > 0 ? SignType : 1);
            }
            return "type=" + SealType + ", keyword=\"" + Keyword + "\", shift=(" + ShiftX + "," + ShiftY + ")";
        }
    }

    internal static partial class SignRuleParser
    {
        /// <summary>The request's sign-rule list (type:keyword[:x[:y]]), as --sign-rule is parsed.</summary>
        public static System.Collections.Generic.List<SignRule> ParseRules(System.Collections.Generic.List<string> rawRules)
        {
            System.Collections.Generic.List<SignRule> rules = new System.Collections.Generic.List<SignRule>();
            foreach (string rawRule in rawRules ?? new System.Collections.Generic.List<string>())
            {
                rules.Add(ParseSignRule(rawRule));
            }
            return rules;
        }

        private static SignRule ParseSignRule(string rawRule)
        {
            if (string.IsNullOrWhiteSpace(rawRule))
            {
                throw new ArgumentException("--sign-rule cannot be empty.");
            }

            string[] parts = rawRule.Split(new char[] { ':' }, 4);
            if (parts.Length < 2)
            {
                throw new ArgumentException("--sign-rule must be type:keyword[:x[:y]], for example company:keyword.");
            }

            int shiftX = 0;
            int shiftY = 0;
            if (parts.Length >= 3 && !int.TryParse(parts[2], out shiftX))
            {
                throw new ArgumentException("--sign-rule x offset must be an integer: " + rawRule);
            }
            if (parts.Length >= 4 && !int.TryParse(parts[3], out shiftY))
            {
                throw new ArgumentException("--sign-rule y offset must be an integer: " + rawRule);
            }

            int[] types = ParseSealTypes(parts[0]);
            if (types.Length != 1)
            {
                throw new ArgumentException("--sign-rule type must be one of company, legal, 1, 2: " + rawRule);
            }

            return new SignRule
            {
                SealType = types[0],
                Keyword = parts[1],
                ShiftX = shiftX,
                ShiftY = shiftY
            };
        }

        private static SignRule ParsePositionRule(string rawRule)
        {
            if (string.IsNullOrWhiteSpace(rawRule))
            {
                throw new ArgumentException("--sign-position cannot be empty.");
            }

            string[] parts = rawRule.Split(new char[] { ':' }, 4);
            if (parts.Length != 4)
            {
                throw new ArgumentException("--sign-position must be type:page:x:y, for example company:1:420:680.");
            }

            int x;
            if (!int.TryParse(parts[2], out x))
            {
                throw new ArgumentException("--sign-position x must be an integer: " + rawRule);
            }
            int y;
            if (!int.TryParse(parts[3], out y))
            {
                throw new ArgumentException("--sign-position y must be an integer: " + rawRule);
            }

            int[] types = ParseSealTypes(parts[0]);
            if (types.Length != 1)
            {
                throw new ArgumentException("--sign-position type must be one of company, legal, 1, 2: " + rawRule);
            }

            return new SignRule
            {
                SealType = types[0],
                Page = parts[1],
                ShiftX = x,
                ShiftY = y,
                UsePosition = true
            };
        }

        private static int[] ParseSealTypes(string type)
        {
            switch ((type ?? "").Trim().ToLowerInvariant())
            {
                case "company":
                case "corp":
                case "public":
                case "gongzhang":
                case "公章":
                case "1":
                    return new int[] { 1 };
                case "legal":
                case "faren":
                case "legalperson":
                case "法人":
                case "法人章":
                case "2":
                    return new int[] { 2 };
                case "both":
                case "all":
                case "全部":
                case "3":
                    return new int[] { 1, 2 };
                default:
                    throw new ArgumentException("Unknown --sign-type: " + type);
            }
        }
    }
}
