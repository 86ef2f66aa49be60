namespace ServiceContract.drarolia.zb
{
    public enum BidFileType
    {
        /// <summary>
        /// 投标文件
        /// </summary>
        BftzbFile,
        /// <summary>
        /// 项目
        /// </summary>
        Bftzbprj,
        /// <summary>
        /// 添加文件
        /// </summary>
        Bftaddfile,
        /// <summary>
        /// 标段文件项目
        /// </summary>
        Bftaddprj,
        /// <summary>
        /// 范本
        /// </summary>
        Bftkzjfile,
        /// <summary>
        /// 范本项目
        /// </summary>
        Bftkzjprj
    }

    public enum WordEditMode{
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

    public enum PackFileType
    {
        FtUnkonw,
        FtZbprj,
        FtZbfile,
        FtTbprj,
        FtTbfile,
        FtAddfile,
        FtAddprj,
        FtKzjprj,
        FtKzjfile
    }

   
    public enum EditMode
    {        
        EmEdit,
        EmBrowser
    }

    public enum ReviewPart
    {
        ZbrpBus=1,
        Zbrptec=2,
        Zbrpcre=4,
        Zbrpzg=8,
        Zbrpqt=16
    }

 
}
