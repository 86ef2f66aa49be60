/*
 * Contract for the project console that hosts module contexts. It holds the data context, creates
 * module contexts from token, label, ref and hint strings or from a FileDirectory, and finds them
 * by ref. It also tracks a per-module edited flag and saves UI data into a given data context.
 */
using ServiceContract.drarolia.InputSSWC.Data;
using ServiceContract.drarolia.zb.Review;
using ServiceContract.drarolia.Public;

namespace ServiceContract.drarolia.zb
{
	/// <summary>
	/// 接口name:proj接口
	/// 1、实现接口的类加入project菜单中
	/// 2、该接口实现类负责project菜单的事件响应
	/// </summary>
	public interface IZbConsole
	{
		void UpdateActiveView();
		/// <summary>
		/// Settable, so a console can be pointed at a different data context after it is created.
		/// </summary>
		IZbDataContext ZbDataContext { get; set; }
		void ActiveViewPartUpdateModeule();
		IZbModuleContext AddModuleContext(string token, string label, string refer, string hint);
		IZbModuleContext AddModuleContext(FileDirectory fileDirectory);
		IZbModuleContext ZbModuleContext { get;}

		/// <summary>
		/// 全屏
		/// </summary>
		bool FullScreen { get; set; }

		void SaveUiData(IZbDataContext datacontext);

		void SetModuleEdited(string moduleref, bool edited);

		IZbModuleContext GetModuleContextByRef(string refer);

		/// <summary>
		/// 当前含有分册目录下的module
		/// </summary>
		IZbModuleContext ActiveDirectoryModuleContext { get; }

		/// <summary>
		/// 隐藏左侧导航界面
		/// </summary>
		/// <param name="hide"></param>
		/// <param name="animation"></param>
		void SetNavBarVisible(bool hide, bool animation);

		bool ParamReadOnly{get;set;}

		Node GetSelectNode();
	}

}
