using System.Net;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace EltaDor.SmoothYoutubeDownloader.Utils
{
    public static class WebUtil
    {
        /// <summary>
        /// Accepts an SSL connection only when the platform reports no
        /// certificate problem, via a callback method on
        /// System.Net.ServicePointManager.CertificatePolicy.
        /// </summary>
        public class AcceptServerNameMismatch : ICertificatePolicy
        {
            /// <summary>
            /// These codes are above int.MaxValue, so the enum is backed by long. The int problem
            /// argument carries the same bits as a negative number, so comparing against it needs
            /// unchecked((int)value).
            /// </summary>
            public enum CertificateProblem : long
            {
                CertEXPIRED = 0x800B0101,
                CertVALIDITYPERIODNESTING = 0x800B0102,
                CertROLE = 0x800B0103,
                CertPATHLENCONST = 0x800B0104,
                CertCRITICAL = 0x800B0105,
                CertPURPOSE = 0x800B0106,
                CertISSUERCHAINING = 0x800B0107,
                CertMALFORMED = 0x800B0108,
                CertUNTRUSTEDROOT = 0x800B0109,
                CertCHAINING = 0x800B010A,
                CertREVOKED = 0x800B010C,
                CertUNTRUSTEDTESTROOT = 0x800B010D,
                CertREVOCATION_FAILURE = 0x800B010E,
                CertCN_NO_MATCH = 0x800B010F,
                CertWRONG_USAGE = 0x800B0110,
                CertUNTRUSTEDCA = 0x800B0112
            }

            #region ICertificatePolicy Members
            /// <summary>
            /// Only a problem code of 0 is accepted. Every nonzero code rejects the connection,
            /// CertCN_NO_MATCH included.
            /// </summary>
            public bool CheckValidationResult(ServicePoint sp,
                System.Security.Cryptography.X509Certificates.X509Certificate
                cert, WebRequest request, int problem)
            {
                if (problem == 0)
                {
                    return true;
                }

                return false;

            }
            #endregion
        }

        /// <summary>
        /// Download the image at the url.
        /// </summary>
        /// <param name="url">the url of the image</param>
        /// <returns></returns>
        public static Bitmap FetchImage(string url)
        {
            // Any failure is swallowed and the method returns null, so callers must check for
            // null. The request is always aborted and the response and stream closed, whether or
            // not the download worked.
            Bitmap bitmap = null;
            WebRequest req = null;
            WebResponse res = null;
            Stream stream = null;
            try
            {
                //// prepare the web page we will be asking for
                req = WebRequest.Create(url);
                // The timeout is in milliseconds.
                req.Timeout = 20000; // 20 seconds

                // execute the request
                res = req.GetResponse();

                // we will read data via the response stream; the bitmap is a copy, since an image
                // read from a stream needs that stream for as long as it lives
                stream = res.GetResponseStream();
                using (Bitmap image = new Bitmap(stream))
                    bitmap = new Bitmap(image);
            }
            catch
            {
            }
            finally
            {
                // cleanup
                if (req != null)
                {
                    req.Abort();
                }
                if (res != null)
                {
                    res.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return bitmap;
        }

        /// <summary>
        /// This gives milliseconds since 1970-01-01, measured from local time (DateTime.Now), not
        /// UTC. Adding 0.5 rounds instead of truncating, so 1234.5 ms becomes 1235.
        /// </summary>
        public static long GetJSTime()
        {
            System.DateTime st = new System.DateTime(1970, 1, 1);
            return (long)((System.DateTime.Now - st).TotalMilliseconds + 0.5);
        }

        public static string GetUrlParam(string url, string paramName)
        {
            // The key is searched for as "&" + name + "=", e.g. "&fmt=" for paramName "fmt", with
            // "&" as the end marker.
            return TextUtil.JustAfter(url, "&" + paramName + "=", "&");
        }
    }
}
