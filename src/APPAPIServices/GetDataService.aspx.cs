/*
 * Dispatches every request to an API handler picked by the "method" request value. A static
 * ApiServersMapping is built once per application domain and maps method names to IHandleResponse
 * handlers. Each request merges form and query-string fields into one dictionary and hands them,
 * with any uploaded files, to the handler before calling Output. A string or StringBuilder result
 * is written as JSON, or as JSONP when a callback value passes ValidateCallback. An OutpuFile
 * result is streamed as raw bytes, and an unknown method gets an ok=false JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Raldatro.Application.Api;
using RaldatroKit.SQLUtlis;
using Raldatro.LocationService.Infrastructure;
using Raldatro.GpsModel.Responses;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Application.Api.FormatOutput.Data;
using Raldatro.Authe.Orgnization;
using System.Web.Hosting;
using Raldatro.Framework.Log;
using System.Text;
using Raldatro.Authe;
namespace Raldatro.APPAPIServices
{
    public partial class GetDataService : RaldatroWebHttpPage
    {
        static ApiServers ApiServer { get; set; }
        static GetDataService()
        {
            try
            {
                // Built once in the static constructor and shared by all requests; if construction
                // throws, the error is only logged and ApiServer is left unassigned.
                ApiServer = new ApiServersMapping();
            }
            catch (Exception e)
            {
                Logger.Fatal(e.Message, e);

            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            var method = Requests("method");
            IHandleResponse apiser;
            // Parameters are gathered before the method lookup, so a name sent in both form and
            // query string throws here even when the method is unknown.
            var parameters = GetResponseData();
            if (!ApiServer.TryGetValue(method, out apiser))
            {
                var apiPars = new
                {
                    ok = "false",
                    msg = string.Format("不支持接口[{0}]", method)
                }.ToJson();
                Responses(apiPars);
            }
            else
            {
                // Setup runs in this order: response factory, then form and query values already
                // passed through ValidateQuery, then files, and Output only last.
                apiser.SetResponse(new DataSimpleFactory());
                foreach (var pk in parameters)
                {
                    apiser.AddParameter(pk.Key, pk.Value);
                }
                foreach (var filekey in HttpContext.Current.Request.Files.AllKeys)
                {
                    var file = HttpContext.Current.Request.Files[filekey];
                    var fileStream = file.InputStream;
                    // Each upload is read into a byte array sized from the stream length and
                    // registered under its form field name.
                    var fileBytes = new byte[fileStream.Length];
                    fileStream.Read(fileBytes, 0, fileBytes.Length);
                    apiser.AddParamFileData(filekey, new ParametFileData
                    {
                        FileName = file.FileName,
                        FileData = fileBytes,
                    });
                }
                var outObjc = apiser.Output();
                // A string is written by this first test; the if/else-if below then does nothing,
                // since a string is neither StringBuilder nor OutpuFile. Any other result type
                // writes nothing.
                if (outObjc is string) Responses(outObjc as string);
                if (outObjc is StringBuilder) Responses(outObjc as StringBuilder);
                else if (outObjc is OutpuFile)
                {
                    var outFile = outObjc as OutpuFile;
                    // An empty attachment argument makes OutputStream skip the Content-Disposition
                    // header.
                    OutputStream(outFile.FileName, outFile.FileData, outFile.ContentType, "");
                }
            }
        }

        /// <summary>
        /// 获取提交的数据
        /// </summary>
        private Dictionary<string, string> GetResponseData()
        {
            var parameters = new Dictionary<string, string>();
            // Form fields go in first, then query-string fields, and blank keys are skipped;
            // Dictionary.Add throws if the same name comes from both sources.
            foreach (var pk in HttpContext.Current.Request.Form.AllKeys)
            {
                if (string.IsNullOrEmpty(pk))
                {
                    continue;
                }
                parameters.Add(pk, HttpContext.Current.Request.Form[pk].ValidateQuery());
            }
            foreach (var pk in HttpContext.Current.Request.QueryString.AllKeys)
            {
                if(string.IsNullOrEmpty(pk))
                {
                    continue;
                }
                parameters.Add(pk, HttpContext.Current.Request.QueryString[pk].ValidateQuery());
            }
            return parameters;
        }

        protected void Responses(StringBuilder json)
        {
            var callback = HttpContext.Current.Request["callback"].ValidateCallback();
            // With a callback such as cb, the body becomes cb(<json>) with type
            // application/javascript; without one the JSON is written unchanged as
            // application/json.
            Response.ContentType = callback == null ? "application/json" : "application/javascript";
            if (!String.IsNullOrEmpty(callback))
                Response.Write(String.Format("{0}({1})", callback, json));
            else
                Response.Write(json);
        }

        protected void Responses(string json)
        {
            var callback = HttpContext.Current.Request["callback"].ValidateCallback();
            Response.ContentType = callback == null ? "application/json" : "application/javascript";
            if (!String.IsNullOrEmpty(callback))
                Response.Write(String.Format("{0}({1})", callback, json));
            else
                Response.Write(json);
        }
        /// <summary>
        /// Sends the bytes straight to the response stream with status 200; a non-empty attachment
        /// is put in front of "filename= " in Content-Disposition.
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
    }
}
