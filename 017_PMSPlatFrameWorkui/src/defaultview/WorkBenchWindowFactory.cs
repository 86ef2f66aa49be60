/*
 * Maps tokens to delegates that build workbench windows, then attaches each created window to the
 * workbench and, if it is also a view part, stamps the token as both its token and its reference.
 */
using System.Collections.Generic;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class WorkBenchWindowFactory
    {
        private Dictionary<string, CreateNewWorkBenchWindow> Factory { get; } =new Dictionary<string, CreateNewWorkBenchWindow>();

        /// <summary>
        /// The first registration for a token wins; later ones are ignored.
        /// </summary>
        public void RegisterFactory(string aToken, string aDesc, CreateNewWorkBenchWindow aCreate)
        {
            if (!Factory.ContainsKey(aToken))
            {
                Factory.Add(aToken, aCreate);
            }
        }

        public void UnRegisterFactory(string aToken)
        {
            if (Factory.ContainsKey(aToken))
            {
                Factory.Remove(aToken);
            }
        }

        public IWorkBenchWindow CreateWorkBenchWindow(IWorkBench workbench, string aToken, string aParameter, bool aMdi)
        {
            CreateNewWorkBenchWindow create;
            // An unregistered token leaves create null, so the result is null and no setup
            // follows.
            Factory.TryGetValue(aToken, out create);
            var result = create?.Invoke(workbench, aParameter, aMdi);

            result?.InitWorkBench(workbench);

            var win = result as IEasyViewPart;
            if (win != null)
            {
                // With reference equal to token, a second window for the same token matches
                // CheckViewExists and gets no new tab.
                win.ViewToken = aToken;
                win.ViewRef = aToken;
            }

            return result;
        }
    }
}
