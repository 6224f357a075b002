/*
 * Serves app API calls as a generic HTTP handler. The "method" query value selects a handler from
 * a mapping built once in the static constructor. Form fields, query fields and uploaded files are
 * passed to that handler as parameters. The handler's Output decides the reply: text is written
 * directly, wrapped in the callback name when one is given, and a file object is streamed with its
 * own content type. The mapping and response factory are static and shared by all requests.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Text;
using System.Web.Services;
using Raldatro.Application.Api;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Application.Api.FormatOutput.Data;
using Raldatro.Framework.Log;
using Raldatro.GpsModel.Responses;
using Raldatro.LocationService.Infrastructure;
using RaldatroKit.SQLUtlis;

namespace Raldatro.APPAPIServices
{
    /// <summary>
    /// 应用程序API请求的入口
    /// </summary>
    public class DataService : IHttpHandler
    {
        /// <summary>
        /// Built once per application domain. If construction throws, the error is only logged and
        /// the property stays null.
        /// </summary>
        private static ApiServers ApiServer { get; set; }

        private static DataSimpleFactory DataFactory { get; set; }

        //api请求处理服务工厂
        static DataService()
        {
            try
            {
                ApiServer = new ApiServersMapping();
                DataFactory = new DataSimpleFactory();
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.Message, ex);
            }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            string methodName = context.Request.QueryString["method"];
            // ValidateCallback screens the JSONP callback name. An empty result means a plain JSON
            // reply.
            string callback = context.Request.QueryString["callback"].ValidateCallback();

            IHandleResponse handlResult;

            //检查method名称
            if (!ApiServer.TryGetValue(methodName, out handlResult))
            {
                // An unknown method name is answered with an error object, JSONP-wrapped when a
                // callback exists, and the error is logged.
                var formatError = new { success = "false", error = string.Format("不支持接口【{0}】", methodName) }.ToJson();
                if (!string.IsNullOrEmpty(callback))
                {
                    context.Response.Write(string.Format("{0}({1})", callback, formatError));
                }
                else
                {
                    context.Response.Write(formatError);
                }
                Logger.Error(formatError, null);
                return;
            }

            // The shared static factory is handed to the handler before any parameter or file is
            // added.
            handlResult.SetResponse(DataFactory);

            List<string> keys = new List<string>();

            // Form keys are collected before query keys, so a key present in both is added twice.
            keys.AddRange(HttpContext.Current.Request.Form.AllKeys);
            keys.AddRange(HttpContext.Current.Request.QueryString.AllKeys);

            foreach (string strKey in keys)
            {
                if (string.IsNullOrEmpty(strKey)) { continue; }/*返回 true,则忽略 false则正常处理*/
                else
                {
                    // The value comes from Params, which merges query string, form, cookies and
                    // server variables. It passes through ValidateQuery before reaching the
                    // handler.
                    var value = ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request.Params[strKey]);

                    handlResult.AddParameter(strKey, value);
                }
            }

            //获取文件信息
            foreach (string filekey in HttpContext.Current.Request.Files.AllKeys)
            {
                HttpPostedFile file = HttpContext.Current.Request.Files[filekey];
                System.IO.Stream stream = file.InputStream;
                
                // Each upload is read wholly into memory as a byte array sized by the stream
                // length.
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                handlResult.AddParamFileData(filekey, new ParametFileData()
                {
                    FileName = file.FileName,
                    FileData = data,
                });
            }

            // Output may return a string, a StringBuilder or an OutpuFile. Any other result,
            // including null, leaves the response body empty.
            var result = handlResult.Output();

            //如果输出的类型是string 则返回字符串
            if (result is string || result is StringBuilder)
            {
                if (!string.IsNullOrEmpty(callback))
                {
                    context.Response.Write(string.Format("{0}({1})", callback, result));
                }
                else
                {
                    context.Response.Write(result);
                }


            }
            else if (result is OutpuFile)
            {
                OutpuFile outFile = result as OutpuFile;

                // The file's own content type replaces the application/json set at the start. No
                // attachment header is sent because the disposition argument is empty.
                OutputStream(outFile.FileName, outFile.FileData, outFile.ContentType, "");
            }
        }

        public void OutputStream(string fileName, byte[] fileByte, string ContentType, string attachment = "")
        {
            // Headers are set before the bytes are written. Content-Disposition is added only when
            // attachment text is given, placed before the file name.
            HttpContext.Current.Response.CacheControl = "public";
            if (!string.IsNullOrEmpty(attachment))
                HttpContext.Current.Response.AppendHeader("Content-Disposition", attachment + "filename= " + fileName);

            HttpContext.Current.Response.StatusCode = 200;
            HttpContext.Current.Response.AddHeader("Accept-Ranges", "bytes");
            HttpContext.Current.Response.AddHeader("Connection", "keep-alive");

            HttpContext.Current.Response.ContentType = ContentType;

            //顺序流输出

            HttpContext.Current.Response.OutputStream.Write(fileByte, 0, fileByte.Length);

        }

        public bool IsReusable
        {
            get
            {
                // Returning true lets ASP.NET reuse one instance across requests. The class keeps
                // only static state.
                return true;
            }
        }

    }
}
