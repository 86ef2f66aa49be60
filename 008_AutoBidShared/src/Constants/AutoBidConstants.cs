using System.Text;

namespace AutoBidShared.Constants
{
    public static class AutoBidConstants
    {
        /// <summary>
        /// Topics shared with the cloud side. Every company lives under autobid/company/&lt;code&gt;/
        /// (the service's presence topics use the same prefix).
        /// </summary>
        public static class MqttTopics
        {
            public const string Root = "autobid/company/";

            public static string CompanyTaskReady(string companyCode)
            {
                return Root + CleanTopicSegment(companyCode) + "/task/ready";
            }

            public static string CompanyTaskStatus(string companyCode, string taskId)
            {
                return Root + CleanTopicSegment(companyCode) + "/task/" + CleanTopicSegment(taskId) + "/status";
            }

            // One topic level: no separators, wildcards or control characters.
            public static string CleanTopicSegment(string value)
            {
                var sb = new StringBuilder();
                foreach (char c in (value ?? "").Trim())
                {
                    if (c == '/' || c == '+' || c == '#' || char.IsControl(c) || char.IsWhiteSpace(c))
                    {
                        continue;
                    }
                    sb.Append(c);
                }
                return sb.ToString();
            }
        }
    }
}
