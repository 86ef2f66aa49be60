/*
 * Bundles the parsed toolbar configuration with token-keyed actions and update handlers for
 * SetToolbar and SetCommand.
 */
using System;
using System.Collections.Generic;
using PMSActons;
using PMSActons.ViewModel;
public class ToolBarListAndCommands
{
    public  ToolBarList ToolBarList { get;  set; }
    public Dictionary<string, Action> ButtonActions { get; set; }
    public Dictionary<string, BarButtonInfo.UpdateHandler> ButtonUpdateHandlers { get; set; }
}
