// Stand-in for the Timevale PDF plug-in library's seal reader (PlugInLib.PDFClass in Libs\PlugInLib.dll), as 011's
// PdfSealInspector calls it: GetSealNum counts the PDF's signatures that verify, by the seal type that the local CA agent
// stand-in writes into each signature (its Location: "1" company seal, "2" legal seal).
using iTextSharp.text.pdf;

namespace PlugInLib
{
    public class PDFClass
    {
        /// <summary>The number of valid seals of the type ("0" all, "1" company seal, "2" legal seal) in the PDF.</summary>
        public int GetSealNum(string pdfPath, string option, string sealType)
        {
            var reader = new PdfReader(pdfPath);
            try
            {
                AcroFields fields = reader.AcroFields;
                int count = 0;
                foreach (string name in fields.GetSignatureNames())
                {
                    var signature = fields.VerifySignature(name);
                    if (signature.Verify() && (sealType == "0" || sealType == signature.Location))
                        count++;
                }
                return count;
            }
            finally
            {
                reader.Close();
            }
        }
    }
}
