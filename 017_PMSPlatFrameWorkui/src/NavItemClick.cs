/*
 * Handler signature for a click on a single navigation item.
 */
namespace PMSPlatFrameWork.ui
{
    public delegate void NavItemClick(INavItem navItem);
}
