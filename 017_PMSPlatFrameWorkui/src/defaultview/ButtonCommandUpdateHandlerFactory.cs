/*
 * Registry of BarButtonInfo.UpdateHandler delegates keyed by token, kept like the command
 * factories: the first handler registered for a token stays, and removing an absent token is
 * ignored.
 */
using System.Collections.Generic;
using PMSActons.ViewModel;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class ButtonCommandUpdateHandlerFactory
    {
        Dictionary<string, BarButtonInfo.UpdateHandler> Factory { get; } = new Dictionary<string, BarButtonInfo.UpdateHandler>();


        public void RegisterFactory(string aToken, BarButtonInfo.UpdateHandler aCreate)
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

        /// <summary>
        /// Returns the registered handler for the token without calling it, or null if none is
        /// registered.
        /// </summary>
        public BarButtonInfo.UpdateHandler CreateButtonCommand(string aToken)
        {
            BarButtonInfo.UpdateHandler create;
            Factory.TryGetValue(aToken, out create);
            return create;
        }

        /// <summary>
        /// Exposes the live dictionary.
        /// </summary>
        public Dictionary<string, BarButtonInfo.UpdateHandler> ReturnActions()
        {
            return Factory;
        }


    }
}
