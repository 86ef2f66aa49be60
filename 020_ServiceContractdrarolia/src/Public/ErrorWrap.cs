/*
 * Reports an exception in two ways: it uploads machine details, application version data and the
 * message with stack trace through AutoForbidVersion.CollectionLog, then writes the same text to
 * the caller's logger at Error level. The upload is a synchronous HTTP call with a 3-second
 * timeout, and it finishes before the local entry is written.
 */
using System;
using System.Reflection;
using log4net;
using ServiceContract.drarolia.version;

namespace ServiceContract.drarolia.Public
{
    #region 异常包装捕捉
    public class ErrorWrap
    {
        /// <summary>
        /// 日志类
        /// </summary>
        public static readonly ILog MyLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static void Log(ILog log, Exception e, string theMsg = "")
        {
            if (log == null)
            {
                // With a null logger, only this warning is written; nothing is uploaded or logged
                // for the exception.
                MyLog.Warn("log  is null!");
                return;
            }
            //获取用户ip
            string ip = AppHelper.GetClientInternetIpAddress2();
            //mac地址
            string mac = AppHelper.GetNetwordAdapter();
            //主板码
            string bord = AppHelper.GetHardBoard();
            //硬盘码
            string disk = AppHelper.GetHardDiskId();
            //操作系统版本
            string systemver = AppHelper.GetSystemOs();
            //异常信息
            string msg = (theMsg ?? "")+ e?.Message;
            //获取版本号
            IVersion appVer = AppHelper.AppVer;
            // If AppVer is null, every version field stays null and is sent as a JSON null.
            string areaname = appVer?.AreaName;
            string areacode = appVer?.AreaNo;
            string versionno = appVer?.VerNo;
            // The inner version is filled from VerNo as well, so versionno and softinnerver always
            // carry the same value.
            string softinnerver = appVer?.VerNo;
            string softaliasname = appVer?.AliasName;
            string softexename = appVer?.SoftName;
            //调用异常上传接口
            bool errorcollection = AutoForbidVersion.CollectionLog(areaname, areacode, versionno, softinnerver, softaliasname, softexename, ip, mac, bord, disk, systemver, msg + e?.StackTrace);
            // Only a successful upload adds an entry here; a false result adds none.
            if (errorcollection)
            {
                MyLog.Info("日志收集成功！");
            }
            // Written whatever the upload result; with a null e, the text is just theMsg.
            log.Error(msg + e?.StackTrace);
        }
    }
    #endregion
}
