/*
 * Builds a console's module tree from a data context's configuration. Build goes through each file
 * directory and skips any whose token contains one of the listed fragments. Each kept directory
 * gets a fresh GUID module reference and its own module context, and BuildModuleNodes then adds
 * its nodes recursively. The data context is attached to the console last, and Build returns true
 * on every path that does not throw.
 */
using System.Linq;
using ServiceContract.drarolia;
using ServiceContract.drarolia.tb;

namespace IxraDor
{
    internal class ConsoleBuilderService : ITbConsleBuilder
    {
        /// <summary>
        /// Nodes with a blank ModuleRef get a new GUID before they are added, so every added node
        /// has a reference. The recursion follows only the first Nodes collection in each node's
        /// NodesList; later collections are not visited.
        /// </summary>
        private void BuildModuleNodes(Node pnode, Nodes nodes, ITbModuleContext zbModuleContext)
        {
            if (nodes == null || zbModuleContext == null)
                return;
            foreach (Node node in nodes.NodeList)
            {
                if (string.IsNullOrWhiteSpace(node.ModuleRef))
                {
                    node.ModuleRef = System.Guid.NewGuid().ToString();
                }
                zbModuleContext.AddModuleNode(pnode, node);
                if (node.NodesList.Count>0)
                {
                    BuildModuleNodes(node, node.NodesList.FirstOrDefault(), zbModuleContext);
                }
            }
        }

        public bool Build(ITbConsole console, ITbDataContext dataContext)
        {
            foreach (FileDirectory nodes in dataContext.Configuration.FileDirectorys.DirectoryList)
            {
                if (nodes.Token.Contains("bus") || nodes.Token.Contains("tec")|| nodes.Token.Contains("cre")
                      || nodes.Token.Contains("zg") || nodes.Token.Contains("qt"))//投标文件中将维护项过滤
                    continue;
                nodes.ModuleRef = System.Guid.NewGuid().ToString();
                var tbModuleContext = console.AddModuleContext(nodes);
                BuildModuleNodes(null ,nodes.NodesList.FirstOrDefault(), tbModuleContext);
            }
            //设置数据集
            console.TbDataContext = dataContext;
            return true;
        }

        public void ReBuildBc(ITbConsole console, ITbDataContext dataContext)
        {
        }
    }
}
