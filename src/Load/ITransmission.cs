/*
 * Contract for sending a byte payload to a URL for one transfer record.
 */
using System.Text;
using valrarex.Models;

namespace valrarex.Load
{
    public interface ITransmission
    {
        void Load(string url, ref byte[] datas, string method, Load_File_Model LFM, string contentType = "application/json", Encoding encoding = null);
    }
}
