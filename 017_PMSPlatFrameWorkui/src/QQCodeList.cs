/*
 * Holds process-wide static slots: the raw semicolon lists QqCode and Tel, and the first three
 * entries of each, which QQhelp_OnClick fills.
 */
namespace PMSPlatFrameWork.ui
{
    public static class QQCodeList
    {
        public static string QqCode { get; set; }

        public static string QqCode1 { get; set; }
        public static string QqCode2 { get; set; }
        public static string QqCode3 { get; set; }

        public static string Tel { get; set; }

        public static string Tel1 { get; set; }
        public static string Tel2 { get; set; }
        public static string Tel3 { get; set; }
    }
}
