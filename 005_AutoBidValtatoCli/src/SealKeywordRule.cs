namespace AutoBidValtatoCli
{
    /// <summary>One keyword seal: seal type 1 company, 2 legal representative; the seal is placed at the keyword shifted by ShiftX/ShiftY.</summary>
    internal sealed class SealKeywordRule
    {
        public int SealType;
        public string Keyword;
        public int ShiftX;
        public int ShiftY;
    }
}
