/*
 * Contracts of the workbench that its implementations (EasyViewPart, ModulePart, CommandServer,
 * the command registries, DefalutMainFrameForm, WorkBenchWindowFactory) and the bundles use: view
 * parts, the command bar, commands and groups, the button, input and update registries, the main
 * platform service and the window-factory delegate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using PMSActons.ViewModel;
using PMSFramework.Core;

namespace PMSPlatFrameWork.ui
{
    public interface IEasyViewPart
    {
        int Index { get; set; }
        string ViewToken { get; set; }
        string ViewRef { get; set; }
        string ViewText { get; set; }
        string ViewDesc { get; set; }
        int GetViewPartIndex();
        bool FullScreen { get; set; }
        bool Active { get; set; }
        void UpdateViewPart();
    }

    public interface IModulePart : IEasyViewPart
    {
    }

    public interface ICommandBarPMS
    {
        bool Show { get; set; }
        ToolBarListAndCommands ButtonCommandActions { get; set; }
    }

    public interface ICommandGroupPMS
    {
        string Token { get; set; }
        int GroupIndex { get; set; }
        ICommandBarPMS Bar { get; }
    }

    public interface ICommandPMS
    {
        string Token { get; set; }
        string Text { get; set; }
        ImageSource LargerImage { get; set; }
        ImageSource SmallImage { get; set; }
        bool Visible { get; set; }
        bool Enable { get; set; }
        string Hint { get; set; }
        bool Execute();
        int CommandIndex { get; set; }
        ICommandGroupPMS Group { get; }
        ICommandBarPMS Bar { get; }
    }

    public interface ICommandServer
    {
        void RegisterCommand(string token, Type type);
        ICommandPMS CreateCommand(string token);
    }

    public interface IButtonCommand
    {
        void RegisterButtonCommandFactory(string aToken, Action aCreate);
        void UnRegisterButtonCommandFactory(string aToken);
        Action CreateButtonCommand(string Token);
        Dictionary<string, Action> GetAllAction();
    }

    public interface IInputCommand
    {
        void RegisterInputCommandFactory(string aToken, Action aCreate);
        void UnRegisterInputCommandFactory(string aToken);
        Action CreateInputCommand(string Token);
        Dictionary<string, Action> GetAllAction();
    }

    public interface IButtonCommandUpdate
    {
        void RegisterButtonCommandUpdateFactory(string aToken, BarButtonInfo.UpdateHandler aCreate);
        void UnRegisterButtonCommandUpdateFactory(string aToken);
        BarButtonInfo.UpdateHandler CreateButtonCommandUpdate(string Token);
        Dictionary<string, BarButtonInfo.UpdateHandler> GetAllUpdateHandler();
    }

    public delegate IWorkBenchWindow CreateNewWorkBenchWindow(IWorkBench workBench, string aParameter, bool aMdi);

    public interface IMainPlatForm
    {
        IBundleContext SysBundleContext { get; }
        IWorkBench GetActiveWorkBench();
        IWorkBenchWindows GetWorkBenchWindows();
        IWorkBenchWindow GetActiveWorkBenchWindow();
        void RegisterWorkBenchWindowFactory(string aToken, string aDescription, CreateNewWorkBenchWindow aCreate);
        void UnRegisterWorkBenchWindowFactory(string aToken);
        IWorkBenchWindow CreateWorkBenchWindow(IWorkBench workBench, string aToken, string aParameter);
        void DestroyWorkBenchWindow(IWorkBenchWindow aWorkBenchWindow);
        void AddPlatFormWorkListener(PlatFrameWorkLisener platFrameWorkLisener);
        void RemovePlatFormWorkListener(PlatFrameWorkLisener platFrameWorkLisener);
        void NotifyFrameworkEvent(PlatFrameWorkLisenerEvent e);
    }

    public interface INavItemGroup
    {
    }

    public interface INavItem
    {
    }
}
