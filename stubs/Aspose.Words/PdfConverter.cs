// Stand-in part of Aspose.Words: PDF output through LibreOffice (`soffice --headless --convert-to pdf`),
// run with a private profile folder so concurrent conversions do not share one.
using System;
using System.Diagnostics;
using System.IO;

namespace Aspose.Words
{
    internal static class PdfConverter
    {
        private const int TimeoutMilliseconds = 180000;

        internal static void Convert(byte[] docx, string pdfPath)
        {
            string work = Path.Combine(Path.GetTempPath(), "aspose-pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            try
            {
                string input = Path.Combine(work, "document.docx");
                File.WriteAllBytes(input, docx);
                string profile = new Uri(Path.Combine(work, "profile")).AbsoluteUri;
                ProcessStartInfo start = new ProcessStartInfo(
                    "soffice",
                    "\"-env:UserInstallation=" + profile + "\" --headless --norestore --convert-to pdf --outdir \"" + work + "\" \"" + input + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                using (Process process = Process.Start(start))
                {
                    var output = process.StandardOutput.ReadToEndAsync();
                    var error = process.StandardError.ReadToEndAsync();
                    if (!process.WaitForExit(TimeoutMilliseconds))
                    {
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        throw new InvalidOperationException("LibreOffice did not finish the PDF conversion in time.");
                    }
                    process.WaitForExit();
                    string pdf = Path.Combine(work, "document.pdf");
                    if (!File.Exists(pdf))
                        throw new InvalidOperationException("LibreOffice did not write a PDF (exit " + process.ExitCode + "): " + error.Result + output.Result);
                    string directory = Path.GetDirectoryName(Path.GetFullPath(pdfPath));
                    if (!string.IsNullOrEmpty(directory))
                        Directory.CreateDirectory(directory);
                    File.Copy(pdf, pdfPath, true);
                }
            }
            finally
            {
                try { Directory.Delete(work, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
        }
    }
}
