/*
 * Adds a ReadAsStringAsync overload that reads the whole HttpContent stream and decodes it with a
 * caller-chosen encoding, not the charset in the response headers.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ValvoTec.FendeVio.Licensing.Web
{
    public static class HttpContentExtension
    {
        public static async Task<string> ReadAsStringAsync(this HttpContent content, Encoding encoding)
        {
            using (var stream = new StreamReader(await content.ReadAsStreamAsync(), encoding))
            {
                var text = stream.ReadToEnd();
                return text;
            }
        }
    }

}
