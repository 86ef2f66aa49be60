/*
 * Registry of input actions keyed by token; a later registration under an existing token is
 * ignored, and unregistering an absent token does nothing.
 */
using System;
using System.Collections.Generic;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class InputCommandFactory
    {
        private Dictionary<string, Action> Factory { get; } = new Dictionary<string, Action>();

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
        /// Returns the stored delegate without running it, or null for an unknown token.
        /// </summary>
        public Action CreateInputCommand(string aToken)
        {
            Action create;
            Factory.TryGetValue(aToken, out create);
            return create;
        }

        /// <summary>
        /// The live dictionary is returned, not a copy.
        /// </summary>
        public Dictionary<string, Action> ReturnActions()
        {
            return Factory;
        }
    }
}
