/*
 * Builds a console's module tree from the data context's configuration. Each configured directory
 * whose token avoids the filtered substrings gets a fresh GUID reference and is registered on the
 * console as a module context. Its first node collection is then walked recursively, so each node
 * is added under its parent. The data context is attached to the console last.
 */
using System.Linq;
using ServiceContract.drarolia;
using ServiceContract.drarolia.zb;
using System;

namespace PMSZBService
{
    class ConsoleBuilderService : IZbConsleBuilder
    {
        /// <summary>
        /// Recurses depth-first. It only descends into the first collection in each node's
        /// NodesList, so any further collections are not walked. Nodes that already have a
        /// ModuleRef keep it.
        /// </summary>
        private void BuildModuleNodes(Node pnode, Nodes nodes, IZbModuleContext zbModuleContext)
        {
            if (nodes == null || zbModuleContext == null) return;

            foreach (var node in nodes.NodeList)
            {
                if (string.IsNullOrWhiteSpace(node.ModuleRef))
                {
                    node.ModuleRef = Guid.NewGuid().ToString();
                }
                zbModuleContext.AddModuleNode(pnode, node);
                if (node.NodesList.Count > 0)
                {
                    BuildModuleNodes(node, node.NodesList.FirstOrDefault(), zbModuleContext);
                }
            }
        }

        /// <summary>
        /// Returns true on every path that completes. When Configuration is null, no module is
        /// added, but the data context is still attached.
        /// </summary>
        public bool Build(IZbConsole console, IZbDataContext dataContext)
        {
            if (dataContext.Configuration != null)
            {
                foreach (var mod in dataContext.Configuration.FileDirectorys.DirectoryList)
                {
                    // 暂时增加一个屏蔽元素相关、资格公开的过滤条件
                    if (mod.Token.Contains("bus") || mod.Token.Contains("tec") ||
                        mod.Token.Contains("cre") || mod.Token.Contains("zg") || mod.Token.Contains("qt"))
                    {
                        continue;
                    }
                    mod.ModuleRef = Guid.NewGuid().ToString();
                    var moduleConsole = console.AddModuleContext(mod);
                    // A null parent marks the first-level nodes as direct children of the module.
                    BuildModuleNodes(null, mod.NodesList.FirstOrDefault(), moduleConsole);
                }
            }

            console.ZbDataContext = dataContext;
            return true;
        }

        public void ReBuildBc(IZbConsole console, IZbDataContext dataContext)
        {
        }
    }
}
