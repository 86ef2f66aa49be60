using System;
using System.Linq;
using ServiceContract.drarolia;
using ServiceContract.drarolia.Consts;

namespace AutoBidTool.Brarelia
{
    /// <summary>Keeps the bid configuration as the client tool writes it: the TbGuid also stands as the Tb_Guid summary item.</summary>
    internal static class ClientParity
    {
        public static void EnsureTbGuid(Configuration configuration)
        {
            if (configuration == null || configuration.Summarys == null) return;
            SummaryTitle file = configuration.Summarys.SummaryTitleList.FirstOrDefault(a => a.Token.Equals(PmsConsts.NodeTokenFileInfo));
            if (file == null || file.SummaryItemList.Count == 0)
            {
                Logger.Warn("FileInfo summary node not found; Tb_Guid was not written to SummaryItem.");
                return;
            }
            SummaryItem item = file.SummaryItemList[0].SummaryItemList.FirstOrDefault(a => a.Token.Equals("Tb_Guid"));
            if (item != null)
            {
                item.Value = configuration.TbGuid;
                return;
            }
            file.SummaryItemList[0].SummaryItemList.Add(new SummaryItem
            {
                Token = "Tb_Guid",
                Text = "投标GUID",
                Value = configuration.TbGuid,
                IsReadOnly = "1",
                Kind = "string",
                Required = "0",
                Visible = "1",
                DisplayName = PmsConsts.TbSummaryItemDisplayName
            });
        }
    }
}
