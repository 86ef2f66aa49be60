/*
 * Exposes button command registration through IButtonCommand by forwarding every call to a private
 * ButtonCommandFactory, so each instance keeps its own registry.
 */
using System;
using System.Collections.Generic;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class ButtonCommandFrameForm : IButtonCommand
    {

        public void RegisterButtonCommandFactory(string aToken, Action aCreate)
        {
            buttonfac.RegisterFactory(aToken, aCreate);
        }

        public void UnRegisterButtonCommandFactory(string aToken)
        {
            buttonfac.UnRegisterFactory(aToken);
        }

        public Action CreateButtonCommand(string Token)
        {
            return buttonfac.CreateButtonCommand(Token);
        }

        /// <summary>
        /// Callers get the factory's live dictionary, so edits to it change what
        /// CreateButtonCommand returns.
        /// </summary>
        public Dictionary<string, Action> GetAllAction()
        {
            return buttonfac.ReturnActions();
        }
        private ButtonCommandFactory buttonfac { get; } = new ButtonCommandFactory();
    }
}
