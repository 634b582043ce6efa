/*
 * Extension that reads HTTP content as a string, decoding the content stream with the encoding the
 * caller passes and disposing the reader once the whole body is read.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace FendeVio.Services.Web
{
    public static class HttpContentExtension
    {
        public static async Task<string> ReadAsStringAsync(this HttpContent content, Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(await content.ReadAsStreamAsync(), encoding))
                return reader.ReadToEnd();
        }
    }
}
