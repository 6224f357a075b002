/*
 * Holds the shapes the API exchanges: the reply envelope and uploaded or outgoing files.
 */
namespace Raldatro.Application.Api.FormatOutput
{
    /// <summary>
    /// 接口统一返回
    /// </summary>
    public class ResponseData
    {
        /// <summary>
        /// Holds the text "true" or "false" rather than a boolean.
        /// </summary>
        public string success { get; set; }
        public int code { get; set; }
        public string msg { get; set; }
        public object data { get; set; }

        /// <summary>
        /// Code is left untouched, so a new object reports 0.
        /// </summary>
        public ResponseData Success(string msg, object data = null)
        {
            success = "true";
            this.msg = msg;
            this.data = data;
            return this;
        }

        /// <summary>
        /// Data is left untouched, and code is 0 when the caller passes none, as the
        /// device-not-found reply does.
        /// </summary>
        public ResponseData Fail(string msg, int code = 0)
        {
            success = "false";
            this.msg = msg;
            this.code = code;
            return this;
        }
    }

    /// <summary>
    /// 上传的文件
    /// </summary>
    public class ParametFileData
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
    }

    /// <summary>
    /// 输出的文件
    /// </summary>
    public class OutpuFile
    {
        public string FileName { get; set; }
        public byte[] FileData { get; set; }
        public string ContentType { get; set; }
    }
}
