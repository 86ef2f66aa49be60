/*
 * Implements IInputCommand as a pass-through to a private InputCommandFactory created with the
 * instance. Registrations are therefore per instance and follow the factory's first-wins and
 * null-on-miss rules.
 */
using System;
using System.Collections.Generic;

namespace PMSPlatFrameWork.ui.defaultview
{
    public class InputCommandFrameForm : IInputCommand
    {

        public void RegisterInputCommandFactory(string aToken, Action aCreate)
        {
            InputCommandFactory.RegisterFactory(aToken, aCreate);
        }

        public void UnRegisterInputCommandFactory(string aToken)
        {
            InputCommandFactory.UnRegisterFactory(aToken);
        }

        public Action CreateInputCommand(string Token)
        {
            return InputCommandFactory.CreateInputCommand(Token);
        }

        /// <summary>
        /// Returns the factory's own dictionary rather than a copy.
        /// </summary>
        public Dictionary<string, Action> GetAllAction()
        {
            return InputCommandFactory.ReturnActions();
        }

        private InputCommandFactory InputCommandFactory { get; } =new InputCommandFactory();
    }
}
