using System;

namespace ServiceContract.drarolia.tb
{
    public enum WordEditMode
    {
        /// <summary>
        /// 全部只读
        /// </summary>
	    WeReadOnly,
        /// <summary>
        /// 全部可以修改
        /// </summary>
        WeModify,
        /// <summary>
        /// 仅填写
        /// </summary>
        WeFill
    }
    [Flags]
    public enum ReviewPart
    {
        /// <summary>
        /// 评审内容
        /// </summary>
        TbrpBus=1,
        /// <summary>
        /// 技术评审
        /// </summary>
        Tbrptec=2,
        /// <summary>
        /// 资格审查
        /// </summary>
        Tbrpcre=4,
        /// <summary>
        /// 澄清
        /// </summary>
        Tbrpzg=8,
        /// <summary>
        /// 清标
        /// </summary>
        Tbrpqt=16
    }
}
