/*
 * Dispatches an app API call, named by the method request value, to a handler looked up in an
 * ApiServersMapping. ProcessingRequest gives the handler the response factory, every form and
 * query-string value after ValidateQuery, and each uploaded file as bytes. It then writes the
 * handler's output either as JSON or JSONP text or as a raw file. Unknown methods and exceptions
 * both go to MethodCount.SendMessageEmail and return a Fail JSON message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Text;

using Raldatro.GpsBasicsBll.Optimization;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsModel.AppResponse;
using Raldatro.GpsModel;
using Raldatro.Application.Api;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Application.Api.FormatOutput.Data;

using System.Diagnostics;
using Raldatro.Framework.Log;
using Raldatro.GpsModel.Responses;
using RaldatroKit.SQLUtlis;
using Raldatro.XMLSystem;

namespace Raldatro.APPAPIServices.utils
{
    public partial class APPCommandService : System.Web.UI.Page
    {
        /// <summary>
        /// Static, so every request to this page shares it, and each Page_Load replaces it.
        /// </summary>
        private static ApiServers ApiServer { get; set; }
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A failure here is only logged and processing continues. On first use the mapping
                // is then null, so the lookup throws and ProcessingRequest's catch returns a
                // failure.
                ApiServer = new ApiServersMapping();
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.Message, ex);
            }
            string method = Request["method"];
            ProcessingRequest(method);
        }
        public void ProcessingRequest(string method)
        {
            MethodCount methodCount = new MethodCount();
            try
            {
                IHandleResponse handleResponse;
                DataSimpleFactory dataSimple = new DataSimpleFactory();
                // An unsupported method is logged with this class's full name, passed to
                // SendMessageEmail and answered with a Fail message; no handler runs.
                if (!ApiServer.TryGetValue(method, out handleResponse))
                {
                    System.Reflection.MethodBase m = new StackTrace(0).GetFrame(0).GetMethod();
                    Logger.Info(string.Format("[错误日志]{0}:{1}接口不支持", m.ReflectedType.FullName, method), null);

                    methodCount.SendMessageEmail(method, string.Format("APPAPI{0}接口不支持", method));

                    Responses(dataSimple.Fail(string.Format("不支持接口【{0}】", method)).ToJson());
                    return;
                }
                //客户端附加数据
                var responseData = GetResponseData();
                handleResponse.SetResponse(dataSimple);
                foreach (var item in responseData)
                {
                    handleResponse.AddParameter(item.Key, item.Value);
                }
                #region 文件处理
                // Each uploaded file is read into a buffer sized by its stream length and handed
                // over under its form key with its file name.
                foreach (var key in HttpContext.Current.Request.Files.AllKeys)
                {
                    HttpPostedFile file = HttpContext.Current.Request.Files[key];
                    var reader = file.InputStream;
                    byte[] ByteArray = new byte[reader.Length];
                    reader.Read(ByteArray, 0, ByteArray.Length);
                    handleResponse.AddParamFileData(key, new ParametFileData() { FileName = file.FileName, FileData = ByteArray });
                }
                #endregion
                object obj = handleResponse.Output();

                // A string result is written as JSON or JSONP, and an OutpuFile is streamed with
                // its own content type. Any other result writes nothing.
                if (obj is string)
                {
                    Responses(obj as string);
                }
                else if (obj is OutpuFile)
                {
                    OutpuFile file = obj as OutpuFile;
                    OutputStream(file.FileName, file.FileData, file.ContentType);
                }
            }
            catch (Exception ex)
            {
                DataSimpleFactory dataSimple = new DataSimpleFactory();

                methodCount.SendMessageEmail(method, string.Format("APPAPI{0}", ex.Message));


                // The failure text carries the exception message and the method request value.
                Responses(dataSimple.Fail("失败:" + ex.Message + "," + UrlQuery("method")).ToJson());
            }
        }

        /// <summary>
        /// Merges form fields and then query-string values into one dictionary, skipping null or
        /// empty keys. Dictionary.Add throws on a repeated key, so a name sent in both the form and
        /// the query string raises an exception that ProcessingRequest turns into a failure reply.
        /// </summary>
        private Dictionary<string, string> GetResponseData()
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            var Form_keys = HttpContext.Current.Request.Form.AllKeys;
            for (int i = 0; i < Form_keys.Length; i++)
            {
                if (string.IsNullOrEmpty(Form_keys[i]))
                {
                    continue;
                }
                parameters.Add(Form_keys[i], ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request.Form[Form_keys[i]]));
            }

            var QueryString_keys = HttpContext.Current.Request.QueryString.AllKeys;
            for (int i = 0; i < QueryString_keys.Length; i++)
            {
                if (string.IsNullOrEmpty(QueryString_keys[i]))
                {
                    continue;
                }
                parameters.Add(QueryString_keys[i], ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request.QueryString[QueryString_keys[i]]));
            }

            return parameters;
        }

        /// <summary>
        /// Writes the bytes directly with status 200 and the given content type. A
        /// Content-Disposition header is added only for a non-empty attachment, and the caller in
        /// this class passes none.
        /// </summary>
        public void OutputStream(string fileName, byte[] fileByte, string ContentType, string attachment = "")
        {

            HttpContext.Current.Response.CacheControl = "public";
            if (!string.IsNullOrEmpty(attachment))
                HttpContext.Current.Response.AppendHeader("Content-Disposition", attachment + "filename= " + fileName);
            HttpContext.Current.Response.StatusCode = 200;
            HttpContext.Current.Response.AddHeader("Accept-Ranges", "bytes");
            HttpContext.Current.Response.AddHeader("Connection", "keep-alive");
            HttpContext.Current.Response.ContentType = ContentType;
            HttpContext.Current.Response.OutputStream.Write(fileByte, 0, fileByte.Length);
        }
        /// <summary>
        /// 判断版本
        /// </summary>
        [System.Web.Services.WebMethod(Description = "取版本号")]
        void getVersion()
        {
            // Redirects to downloadios.txt under the configured appDownloadUrl when type is ios,
            // and to download.txt for any other or missing type.
            if (Request["type"] == "ios")
            {
                Response.Redirect(XMLAPI.confings("appDownloadUrl") + "app/downloadios.txt");
            }
            else
            {
                Response.Redirect(XMLAPI.confings("appDownloadUrl") + "app/download.txt");
            }
        }
        /// <summary>
        /// Returns the validated request value, or an empty string if reading or validating throws.
        /// </summary>
        private string UrlQuery(string para)
        {
            try
            {
                return ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request[para]);
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// When ValidateCallback leaves a callback, wraps the body as callback(json) for JSONP;
        /// otherwise writes the body alone.
        /// </summary>
        protected void Responses(StringBuilder json)
        {
            string callback = Request["callback"].ValidateCallback();
            Response.ContentType = callback == null ? "application/json" : "application/javascript";

            if (!string.IsNullOrEmpty(callback))
            {
                Response.Write(callback + "(" + json + ")");
            }
            else
            {
                Response.Write(json);
            }
        }
        /// <summary>
        /// Same behaviour as the StringBuilder overload, for a string body.
        /// </summary>
        protected void Responses(string json)
        {
            string callback = Request["callback"].ValidateCallback();
            Response.ContentType = callback == null ? "application/json" : "application/javascript";

            if (!string.IsNullOrEmpty(callback))
            {

                Response.Write(callback + "(" + json + ")");
            }
            else
            {
                Response.Write(json);
            }
        }
    }
}
