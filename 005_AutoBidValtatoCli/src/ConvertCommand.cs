using System;
using System.IO;
using System.Reflection;

namespace AutoBidValtatoCli
{
    /// <summary>
    /// The host form <c>convert --backend word|kwps|wps --source DOCX --output PDF</c> that AutoBidTool's PDF converter starts:
    /// the document is opened read-only in the office application of that backend (COM, no window) and exported as PDF.
    /// </summary>
    internal static class ConvertCommand
    {
        public static int Run(string backend, string source, string output)
        {
            string progId = backend == "word" ? "Word.Application" : backend == "kwps" ? "Kwps.Application" : backend == "wps" ? "Wps.Application" : null;
            if (progId == null || string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(output) || !File.Exists(source))
            {
                Console.Error.WriteLine("用法: AutoBidValtatoCli.exe convert --backend word|kwps|wps --source DOCX --output PDF");
                return 2;
            }
            Type type = ComProgId.GetType(progId);
            if (type == null)
            {
                Console.Error.WriteLine("转换后端不可用：未注册 " + progId + "。");
                return 3;
            }
            object application = Activator.CreateInstance(type);
            object document = null;
            try
            {
                Set(application, "Visible", false);
                Set(application, "DisplayAlerts", 0);
                object documents = Get(application, "Documents");
                document = Call(documents, "Open", Path.GetFullPath(source), false, true);
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(output)));
                Call(document, "ExportAsFixedFormat", Path.GetFullPath(output), 17);
                Console.WriteLine(output);
                return 0;
            }
            finally
            {
                if (document != null) { try { Call(document, "Close", false); } catch { } }
                try { Call(application, "Quit"); } catch { }
            }
        }

        private static object Get(object target, string name) { return target.GetType().InvokeMember(name, BindingFlags.GetProperty, null, target, null); }
        private static void Set(object target, string name, object value) { target.GetType().InvokeMember(name, BindingFlags.SetProperty, null, target, new[] { value }); }
        private static object Call(object target, string name, params object[] args) { return target.GetType().InvokeMember(name, BindingFlags.InvokeMethod, null, target, args); }
    }
}
