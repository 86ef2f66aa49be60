/*
 * Two message shapes with the same section number and bill code; QdInformation sends
 * SendBindingQdInfo on binding changes.
 */
namespace ServiceContract.drarolia.InputSSWC.RateInformation
{
    public class SendBindingQdInfo
    {
        public string BdNumber { get; set; }

        public string QdBm { get; set; }
    }


    public class TrueSendBindingQdInfo
    {
        public string BdNumber { get; set; }

        public string QdBm { get; set; }
    }
}
