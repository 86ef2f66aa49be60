/*
 * Registry of button actions keyed by token, where the first registration for a token wins and
 * unknown tokens look up as null.
 */
using System;
using System.Collections.Generic;
using PMSActons.ViewModel;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class ButtonCommandFactory
    {

         Dictionary<string, Action> Factory { get; } = new Dictionary<string, Action>();
       
        public void RegisterFactory(string aToken, Action aCreate)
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
        /// Hands back the stored delegate without invoking it.
        /// </summary>
        public Action CreateButtonCommand(string aToken)
        {
            Action create;
            Factory.TryGetValue(aToken, out create);
            return create;
        }

        /// <summary>
        /// Returns the live dictionary, so callers' changes alter the registry itself.
        /// </summary>
        public Dictionary<string, Action> ReturnActions()
        {
            return Factory;
        }
    }
}
