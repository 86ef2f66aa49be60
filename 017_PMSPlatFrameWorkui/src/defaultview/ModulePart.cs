/*
 * Module part adding nothing beyond its view-part base and interface.
 */
namespace PMSPlatFrameWork.ui.defaultview
{
    public class ModulePart : EasyViewPart,IModulePart
    {
        public ModulePart()
        {
        }
    }
}
