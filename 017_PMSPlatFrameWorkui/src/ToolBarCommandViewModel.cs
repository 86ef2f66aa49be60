/*
 * Turns ToolBarListAndCommands into Bars, one BarViewModel per configured group, and refreshes
 * button enablement. It talks to CustomMainWindowModel only through Messenger.Default. After
 * building, it sends the ToolBarListAndCommands so menu items can be wired. After each Update, it
 * sends the Bars collection so menu enablement can be copied. It also listens for BarViewModel
 * messages, and each button's UpdateStatus points back to Update, so either path triggers a full
 * refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using PMSActons;
using PMSActons.ViewModel;
using PMSActions;

namespace PMSPlatFrameWork.ui
{
    public class ToolBarCommandViewModel : ViewModelBase
    {

        public virtual ObservableCollection<BarViewModel> Bars { get; set; }

        public ToolBarCommandViewModel()
        {
            // Any BarViewModel sent through the default messenger, whatever its content, triggers
            // a full Update.
            Messenger.Default.Register<BarViewModel>(this, OnSetUpdataState);
            Bars = new ObservableCollection<BarViewModel>() { };
        }

        private void OnSetUpdataState( BarViewModel barView)
        {
            Update();
        }

         public delegate Action ButtonCommandHander();

        public static void ButtonCommandDelegate(ButtonCommandHander buttonCommand)
        {
            buttonCommand();
        }
        public void SetToolbar(ToolBarListAndCommands buttoncommandActions)
        {
            // Requires ToolBarList to be non-null. A null ButtonGroups returns early, and then no
            // message is sent to the menu.
            var toolBar = buttoncommandActions.ToolBarList.ButtonGroups;
            toolBar = toolBar?.OrderBy(a => a.GroupIndex).ToList();
            if (toolBar == null) return;

            for (int i = 0; i < toolBar.Count; i++)
            {
                // ViewModelSource.Create builds a DevExpress POCO proxy, so virtual properties
                // raise change notifications.
                var bar =
                    (BarViewModel)
                        ViewModelSource.Create <BarViewModel>(()=> new BarViewModel
                        {
                            Name = toolBar[i].Name
                        });
                // Groups with no Button elements are never added to Bars.
                if (toolBar[i].ButtonGroups != null)
                {
                    // The sorted list is written back into the configuration object, so SetCommand
                    // later searches it in CommandIndex order.
                    toolBar[i].ButtonGroups = toolBar[i].ButtonGroups.OrderBy(a => a.CommandIndex).ToList();
                    foreach (var buttonInfo in toolBar[i].ButtonGroups)
                    {
                        // An unregistered token is skipped, so later buttons in the group are
                        // still shown. A null Token makes ContainsKey throw
                        // ArgumentNullException.
                        if (!buttoncommandActions.ButtonActions.ContainsKey(buttonInfo.Token))
                            continue;

                        if (!buttonInfo.Visible)
                            continue;

                        var pmsbarButtonInfo =
                            (BarButtonInfo)
                                ViewModelSource.Create(() => new BarButtonInfo(buttoncommandActions.ButtonActions[buttonInfo.Token])
                                {
                                    Caption = buttonInfo.Text,
                                    LargeGlyph = PMSImageHelper.GetPMSImage(buttonInfo.LargerImage),
                                    SmallGlyph = PMSImageHelper.GetPMSImage(buttonInfo.SmallImage),
                                    Token = buttonInfo.Token
                                });
                        // Update handlers are optional here, unlike in SetCommand.
                        if (buttoncommandActions.ButtonUpdateHandlers.ContainsKey(buttonInfo.Token))
                        {
                            pmsbarButtonInfo.UpdateEvent +=
                                buttoncommandActions.ButtonUpdateHandlers[buttonInfo.Token];
                        }

                        // This is the configured starting state, until the next Update
                        // re-evaluates it.
                        pmsbarButtonInfo.IsEnabled = buttonInfo.Enable;
                        // Lets a button request a refresh of every button and of the menu.
                        pmsbarButtonInfo.UpdateStatus = Update;
                        bar.Commands.Add(pmsbarButtonInfo);

                    }
                    this.Bars.Add(bar);
                }
            }
            // Sent only after all bars exist, so SetCommand receives the configuration with its
            // buttons already sorted.
            Messenger.Default.Send<ToolBarListAndCommands>(buttoncommandActions);
            RaisePropertyChanged("CustomStyle");
        }

        /// <summary>
        /// Calls each button's Update, then broadcasts Bars, which SetEnable copies onto matching
        /// menu items.
        /// </summary>
        public void Update()
        {
            foreach (var bar in Bars)
            {
                foreach (var commands in bar.Commands)
                {
                    commands.Update();
                }
            }
            Messenger.Default.Send<ObservableCollection<BarViewModel>>(Bars);
            RaisePropertyChanged("CustomStyle");
        }
    }
}
