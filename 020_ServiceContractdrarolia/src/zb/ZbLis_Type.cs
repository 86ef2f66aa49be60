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
        Bftkzjprj,
        // 其他版本使用的名称
        ZbV3,
        AddZb,
        KzjPrjFile,
        ZbFile,
        PMSZB,
        PMSTBS,
        BcFile,
        控制价,
        控制价单位工程,
        CreyptFile,
        NoCreyptFile,
        墙面与饰线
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
        FtKzjfile,
        ZbGqptzb
    }

   
    public enum EditMode
    {        
        EmEdit,
        EmBrowser,
        Exclusive,
        Concurrent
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
