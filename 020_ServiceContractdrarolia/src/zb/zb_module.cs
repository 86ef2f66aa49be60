/*
 * Declares the page-module contract and the context each module receives. A module is initialised,
 * refreshed and saved against an IZbModuleContext, which exposes its labels, parent and child
 * links, the console, the data context and node-based child management. IZbModuleStatus carries
 * one edited flag.
 */
namespace ServiceContract.drarolia.zb
{
	/// <summary>
	/// 接口功能说明：主菜单中的页面类需实现此类接口，并加入到数据库中
	///         </summary>      
	public interface IZbModule
	{
		void Init(IZbModuleContext zbModuleContext);
		void SetBtState(bool inputButton);
		void UpdateModule(IZbModuleContext zbModuleContext);
		bool SaveData(IZbModuleContext zbModuleContext);

	}
	/// <summary>
	/// 接口功能说明：该类用于当一个页面类实现 IZbModule的时候定义竖列菜单中的标签值
	///         </summary>      
	public interface IZbModuleContext
	{
		void Init(string token, string label, string refer, string desc);
		string Token { get; }
		string Label { get; }
		string Ref { get; }
		string Desc { get; }
		object Data { get; set; }
		/// <summary>
		/// Parent and child are single settable references, so this property links a context to at
		/// most one child.
		/// </summary>
		IZbModuleContext ParentModuleContext { get; set; }
		IZbModuleContext ChildModuleContext { get; set; }
		IZbConsole GetConsole();
		IZbDataContext GetDataContex();
		string RootModuleRef { get; set; }
		string SubjectRef { get; set; }
		Node GetCurrentNode();
		Node GetParentNode();
		IZbModuleContext AddModuleNode(Node pndoe, Node node);
		IZbModuleContext AddModuleChildNode(Node node);
		void RemoveModuleChildNodes();
		void SetFocus();
	}

	public interface IZbModuleStatus
	{
		bool Edited { get; set; }
	}

}
