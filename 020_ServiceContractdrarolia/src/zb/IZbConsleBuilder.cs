/*
 * Contract for populating a console from a data context: Build reports success as a bool, while
 * ReBuildBc returns nothing.
 */
namespace ServiceContract.drarolia.zb
{
    /// <summary>              
    /// 接口功能说明：需依次遍历数据库中的所有实现IZbModule的对象，并调用对应的Init方法执行判断，如该对象
    ///               满足实现条件，则会返回对应对象实例。
    ///         </summary>      
    public interface IZbConsleBuilder
    {
        bool Build(IZbConsole console,IZbDataContext dataContext);
        void ReBuildBc(IZbConsole console, IZbDataContext dataContext);
    }
}
