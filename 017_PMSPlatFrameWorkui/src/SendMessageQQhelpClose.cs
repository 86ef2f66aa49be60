/*
 * Defines an empty class with no fields, properties or methods.
 */
namespace PMSPlatFrameWork.ui
{
    public class SendMessageQQhelpClose
    {
    }
}
