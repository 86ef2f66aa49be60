/*
 * Changes the token of the node titled 投标函附录 under the bus directory to PDF模块, in either a tender
 * or a bidding configuration, and then saves the data context. StartDataDoTemp does nothing.
 */
using ServiceContract.drarolia.tb;
using ServiceContract.drarolia.zb;
using System.Linq;

namespace ServiceContract.drarolia.DataDoTemp
{
	public	class DataDoTemp
	{
        public static void StartDataDoTemp(ITbDataContext tbDataContext)
		{

		}
		
		public static void TbTbhflTokenToPdf(ITbDataContext tbDataContext)
		{
            // NodesList[0] takes the first node list of the bus directory. When no bus directory
            // exists, ?. yields null and only Save runs.
            Node bus = tbDataContext.Configuration.FileDirectorys.DirectoryList.Find(
				a => a.Token.Equals("bus"))?.NodesList[0].NodeList.Find(a => a.Text.Equals("投标函附录"));
            if (bus != null)
            {
                bus.Token = "PDF模块";
            }
            tbDataContext.Save();
		}

        public static void ZbTbhflTokenToPdf(IZbDataContext zbDataContext)
        {
            foreach (var item in zbDataContext.Configuration.TbDirectorys.DirectoryList)
            {
                if (item.Token.Equals("bus"))
                {
                    var bus = item.NodesList[0].NodeList.FirstOrDefault(a => a.Text.Equals("投标函附录"));
                    if (bus != null)
                    {
                        bus.Token = "PDF模块";
                    }
                }
            }

            zbDataContext.Save();
        }
    }
}
