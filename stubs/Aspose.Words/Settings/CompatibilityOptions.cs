// Stand-in for Aspose.Words.Settings.CompatibilityOptions: the layout compatibility switches of w:compat
// in word/settings.xml. Each property is one element (its name with a lower-case first letter).
using System;
using System.Collections.Generic;

namespace Aspose.Words.Settings
{
    public class CompatibilityOptions
    {
        internal readonly SortedDictionary<string, bool> Values = new SortedDictionary<string, bool>(StringComparer.Ordinal);

        internal CompatibilityOptions()
        {
        }

        public bool AdjustLineHeightInTable
        {
            get { return Get("AdjustLineHeightInTable"); }
            set { Set("AdjustLineHeightInTable", value); }
        }

        public bool AlignTablesRowByRow
        {
            get { return Get("AlignTablesRowByRow"); }
            set { Set("AlignTablesRowByRow", value); }
        }

        public bool AllowSpaceOfSameStyleInTable
        {
            get { return Get("AllowSpaceOfSameStyleInTable"); }
            set { Set("AllowSpaceOfSameStyleInTable", value); }
        }

        public bool ApplyBreakingRules
        {
            get { return Get("ApplyBreakingRules"); }
            set { Set("ApplyBreakingRules", value); }
        }

        public bool AutoSpaceLikeWord95
        {
            get { return Get("AutoSpaceLikeWord95"); }
            set { Set("AutoSpaceLikeWord95", value); }
        }

        public bool AutofitToFirstFixedWidthCell
        {
            get { return Get("AutofitToFirstFixedWidthCell"); }
            set { Set("AutofitToFirstFixedWidthCell", value); }
        }

        public bool BalanceSingleByteDoubleByteWidth
        {
            get { return Get("BalanceSingleByteDoubleByteWidth"); }
            set { Set("BalanceSingleByteDoubleByteWidth", value); }
        }

        public bool DoNotBreakWrappedTables
        {
            get { return Get("DoNotBreakWrappedTables"); }
            set { Set("DoNotBreakWrappedTables", value); }
        }

        public bool DoNotExpandShiftReturn
        {
            get { return Get("DoNotExpandShiftReturn"); }
            set { Set("DoNotExpandShiftReturn", value); }
        }

        public bool DoNotLeaveBackslashAlone
        {
            get { return Get("DoNotLeaveBackslashAlone"); }
            set { Set("DoNotLeaveBackslashAlone", value); }
        }

        public bool DoNotSnapToGridInCell
        {
            get { return Get("DoNotSnapToGridInCell"); }
            set { Set("DoNotSnapToGridInCell", value); }
        }

        public bool DoNotSuppressParagraphBorders
        {
            get { return Get("DoNotSuppressParagraphBorders"); }
            set { Set("DoNotSuppressParagraphBorders", value); }
        }

        public bool DoNotUseEastAsianBreakRules
        {
            get { return Get("DoNotUseEastAsianBreakRules"); }
            set { Set("DoNotUseEastAsianBreakRules", value); }
        }

        public bool DoNotUseHTMLParagraphAutoSpacing
        {
            get { return Get("DoNotUseHTMLParagraphAutoSpacing"); }
            set { Set("DoNotUseHTMLParagraphAutoSpacing", value); }
        }

        public bool DoNotUseIndentAsNumberingTabStop
        {
            get { return Get("DoNotUseIndentAsNumberingTabStop"); }
            set { Set("DoNotUseIndentAsNumberingTabStop", value); }
        }

        public bool DoNotVertAlignCellWithSp
        {
            get { return Get("DoNotVertAlignCellWithSp"); }
            set { Set("DoNotVertAlignCellWithSp", value); }
        }

        public bool DoNotWrapTextWithPunct
        {
            get { return Get("DoNotWrapTextWithPunct"); }
            set { Set("DoNotWrapTextWithPunct", value); }
        }

        public bool ForgetLastTabAlignment
        {
            get { return Get("ForgetLastTabAlignment"); }
            set { Set("ForgetLastTabAlignment", value); }
        }

        public bool GrowAutofit
        {
            get { return Get("GrowAutofit"); }
            set { Set("GrowAutofit", value); }
        }

        public bool LayoutRawTableWidth
        {
            get { return Get("LayoutRawTableWidth"); }
            set { Set("LayoutRawTableWidth", value); }
        }

        public bool LayoutTableRowsApart
        {
            get { return Get("LayoutTableRowsApart"); }
            set { Set("LayoutTableRowsApart", value); }
        }

        public bool NoColumnBalance
        {
            get { return Get("NoColumnBalance"); }
            set { Set("NoColumnBalance", value); }
        }

        public bool NoExtraLineSpacing
        {
            get { return Get("NoExtraLineSpacing"); }
            set { Set("NoExtraLineSpacing", value); }
        }

        public bool NoLeading
        {
            get { return Get("NoLeading"); }
            set { Set("NoLeading", value); }
        }

        public bool NoSpaceRaiseLower
        {
            get { return Get("NoSpaceRaiseLower"); }
            set { Set("NoSpaceRaiseLower", value); }
        }

        public bool NoTabHangInd
        {
            get { return Get("NoTabHangInd"); }
            set { Set("NoTabHangInd", value); }
        }

        public bool SelectFldWithFirstOrLastChar
        {
            get { return Get("SelectFldWithFirstOrLastChar"); }
            set { Set("SelectFldWithFirstOrLastChar", value); }
        }

        public bool SpaceForUL
        {
            get { return Get("SpaceForUL"); }
            set { Set("SpaceForUL", value); }
        }

        public bool SpacingInWholePoints
        {
            get { return Get("SpacingInWholePoints"); }
            set { Set("SpacingInWholePoints", value); }
        }

        public bool SplitPgBreakAndParaMark
        {
            get { return Get("SplitPgBreakAndParaMark"); }
            set { Set("SplitPgBreakAndParaMark", value); }
        }

        public bool SubFontBySize
        {
            get { return Get("SubFontBySize"); }
            set { Set("SubFontBySize", value); }
        }

        public bool SuppressBottomSpacing
        {
            get { return Get("SuppressBottomSpacing"); }
            set { Set("SuppressBottomSpacing", value); }
        }

        public bool SuppressSpBfAfterPgBrk
        {
            get { return Get("SuppressSpBfAfterPgBrk"); }
            set { Set("SuppressSpBfAfterPgBrk", value); }
        }

        public bool SuppressSpacingAtTopOfPage
        {
            get { return Get("SuppressSpacingAtTopOfPage"); }
            set { Set("SuppressSpacingAtTopOfPage", value); }
        }

        public bool SuppressTopSpacing
        {
            get { return Get("SuppressTopSpacing"); }
            set { Set("SuppressTopSpacing", value); }
        }

        public bool SwapBordersFacingPgs
        {
            get { return Get("SwapBordersFacingPgs"); }
            set { Set("SwapBordersFacingPgs", value); }
        }

        public bool UlTrailSpace
        {
            get { return Get("UlTrailSpace"); }
            set { Set("UlTrailSpace", value); }
        }

        public bool UnderlineTabInNumList
        {
            get { return Get("UnderlineTabInNumList"); }
            set { Set("UnderlineTabInNumList", value); }
        }

        public bool UseAltKinsokuLineBreakRules
        {
            get { return Get("UseAltKinsokuLineBreakRules"); }
            set { Set("UseAltKinsokuLineBreakRules", value); }
        }

        public bool UseAnsiKerningPairs
        {
            get { return Get("UseAnsiKerningPairs"); }
            set { Set("UseAnsiKerningPairs", value); }
        }

        public bool UseFELayout
        {
            get { return Get("UseFELayout"); }
            set { Set("UseFELayout", value); }
        }

        public bool UseNormalStyleForList
        {
            get { return Get("UseNormalStyleForList"); }
            set { Set("UseNormalStyleForList", value); }
        }

        public bool UsePrinterMetrics
        {
            get { return Get("UsePrinterMetrics"); }
            set { Set("UsePrinterMetrics", value); }
        }

        public bool UseSingleBorderforContiguousCells
        {
            get { return Get("UseSingleBorderforContiguousCells"); }
            set { Set("UseSingleBorderforContiguousCells", value); }
        }

        public bool UseWord2002TableStyleRules
        {
            get { return Get("UseWord2002TableStyleRules"); }
            set { Set("UseWord2002TableStyleRules", value); }
        }

        public bool UseWord97LineBreakRules
        {
            get { return Get("UseWord97LineBreakRules"); }
            set { Set("UseWord97LineBreakRules", value); }
        }

        public bool WrapTrailSpaces
        {
            get { return Get("WrapTrailSpaces"); }
            set { Set("WrapTrailSpaces", value); }
        }

        private bool Get(string name)
        {
            bool value;
            return Values.TryGetValue(name, out value) && value;
        }

        private void Set(string name, bool value)
        {
            Values[name] = value;
        }
    }
}
