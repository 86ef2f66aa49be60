/*
 * Declares an empty class that holds no state or behaviour.
 */
using System.Windows.Threading;


namespace PMSPlatFrameWork.ui.defaultview
{
    public class SendCloseImfomation
    {
       
        
    }
}
