/*
 * Exposes the app's data API as an ASMX web service whose methods write JSON or file bytes
 * directly to the response. GetDate reads the method name from the request and first redirects
 * voice downloads to an external file address when one is configured. It then calls
 * ProcessingRequest, which looks up a handler in a mapping built once at startup, feeds it form
 * values, query values and uploads, and writes its output. The other web methods call
 * ProcessingRequest with a fixed name, and two methods serve login-page pictures from the
 * repository and file store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Services;

using Raldatro.Application.Api;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Application.Api.FormatOutput.Data;
using Raldatro.Framework.Infrastructure;
using Raldatro.Framework.Log;
using Raldatro.GpsModel;
using Raldatro.GpsModel.Advertisings;
using Raldatro.GpsModel.Responses;
using Raldatro.LocationService.Infrastructure;
using RaldatroKit.SQLUtlis;

namespace APPAPIServices
{
    /// <summary>
    /// GetDateServices 的摘要说明
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    public partial class GetDateServices : System.Web.Services.WebService
    {

        /// <summary>
        /// Built in the static constructor along with FdfsUrl. A failure there is logged and leaves
        /// both unset.
        /// </summary>
        private static ApiServers ApiServer { get; set; }

        private static String FdfsUrl { get; set; }

        //api请求处理服务工厂
        static GetDateServices()
        {
            try
            {
                ApiServer = new ApiServersMapping();
                FdfsUrl = System.Configuration.ConfigurationManager.AppSettings["FdfsUrl"];
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex.Message, ex);
            }
        }

        public Tokens SessionObj { get; set; }       

        #region 请求分发
        [WebMethod(Description = "取数据接口")]
        public void GetDate()
        {
            // UrlQuery validates the value and yields an empty string if that throws.
            string method = UrlQuery("method");
            // Redirect runs first. When it redirects, Response.Redirect ends the request, so
            // ProcessingRequest is not reached.
            Redirect(method);
            ProcessingRequest(method);
        }

        private void Redirect(String method)
        {
            // Only DownVoice requests are considered, and only when FdfsUrl is configured.
            if (method != "DownVoice") return;

            var filename= HttpContext.Current.Request["FileName"];
            if (!String.IsNullOrEmpty(FdfsUrl))
            {
                var is_group = filename.IndexOf("group") > -1;
                if (is_group||filename.IndexOf("@")>-1)
                {
                    filename = filename.Replace("@", "/");

                    if(!is_group)
                        filename = "group1/win/" + filename;

                    HttpContext.Current.Response.Redirect(FdfsUrl +filename);
                }
            }

           
        }

        public void ProcessingRequest(String method)
        {
            try
            {
                IHandleResponse handlResult;
                // A fresh response factory is made per call, unlike the handler mapping, which is
                // shared.
                DataSimpleFactory dataFactory = new DataSimpleFactory();

                //检查method名称
                if (!ApiServer.TryGetValue(method, out handlResult))
                {
                    // 获取当前堆栈调用  
                    StackTrace st = new StackTrace(0);
                    // 获取第n个调用  
                    MethodBase mb = st.GetFrame(0).GetMethod();
                    // 获取调用调用类型
                    Logger.Error(string.Format("[错误日志]{0}:{1}接口不支持",mb.ReflectedType.FullName, method), null);

                    // Unknown names get a 500 failure object through Responses, which applies the
                    // JSONP wrapping.
                    Responses(dataFactory.Fail(string.Format("不支持接口【{0}】", method), 500).ToJson());
                    return;
                }

                //POST传递方式
                Dictionary<string, string> PostParam = GetResponseData();

                // The factory is attached to the handler before any parameter or file is added.
                handlResult.SetResponse(dataFactory);

                //Post参数
                foreach (KeyValuePair<string, string> param in PostParam)
                {
                    handlResult.AddParameter(param.Key, param.Value);
                }

                //文件
                foreach (string filekey in HttpContext.Current.Request.Files.AllKeys)
                {
                    HttpPostedFile file = HttpContext.Current.Request.Files[filekey];
                    System.IO.Stream stream = file.InputStream;

                    // Each upload is read wholly into memory, sized by the stream length.
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    handlResult.AddParamFileData(filekey, new ParametFileData()
                    {
                        FileName = file.FileName,
                        FileData = data,
                    });
                }

                // Only a string or an OutpuFile produces output. Unlike DataService, a
                // StringBuilder or null result writes nothing.
                var result = handlResult.Output();

                //如果输出的类型是string 则返回字符串
                if (result is string)
                {
                    Responses(result as string);
                }
                else if (result is OutpuFile)
                {
                    OutpuFile outFile = result as OutpuFile;

                    OutputStream(outFile.FileName, outFile.FileData, outFile.ContentType, "");
                }

            }
            catch (Exception ex)
            {
                DataSimpleFactory dataFactory = new DataSimpleFactory();
                // Any exception in lookup, parameter gathering or the handler becomes a 500
                // failure. It carries the exception message and the method name.
                Responses(dataFactory.Fail("失败:" + ex.Message + "," + UrlQuery("method").ToString(), 500).ToJson());
            }
        }
        private Dictionary<string, string> GetResponseData()
        {
            // Form values go in first, then query values. Dictionary.Add rejects duplicates, so a
            // key sent in both throws and the request ends in the catch of ProcessingRequest.
            Dictionary<string, string> lis = new Dictionary<string, string>();


            String[] post_key = HttpContext.Current.Request.Form.AllKeys;
            foreach (string strKey in post_key)
            {
                // Null or empty keys are skipped.
                if (string.IsNullOrEmpty(strKey)) { continue; }/*返回 true,则忽略 false则正常处理*/
                else lis.Add(strKey,ValidateQueryUtlis.ValidateQuery( HttpContext.Current.Request.Form[strKey]));              
            }

            String[] query_key = HttpContext.Current.Request.QueryString.AllKeys;
            foreach (string strKey in query_key)
            {
                if (string.IsNullOrEmpty(strKey)) { continue; }/*返回 true,则忽略 false则正常处理*/
                else lis.Add(strKey, ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request.QueryString[strKey]));
            }            

            return lis;
        }

        

        public void OutputStream(string fileName, byte[] fileByte, string ContentType, string attachment = "")
        {

            HttpContext.Current.Response.CacheControl = "public";
            // Content-Disposition is sent only when attachment text is given. Every call in this
            // class leaves it empty.
            if (!string.IsNullOrEmpty(attachment))
                HttpContext.Current.Response.AppendHeader("Content-Disposition", attachment + "filename= " + fileName);

            HttpContext.Current.Response.StatusCode = 200;
            HttpContext.Current.Response.AddHeader("Accept-Ranges", "bytes");
            HttpContext.Current.Response.AddHeader("Connection", "keep-alive");
            
            HttpContext.Current.Response.ContentType = ContentType;

            //顺序流输出

            HttpContext.Current.Response.OutputStream.Write(fileByte, 0, fileByte.Length);

        }
        #endregion
        [WebMethod(Description = "找回密码")]
        public void retrievePassword()
        {
            // Each wrapper passes a fixed method name straight to ProcessingRequest. It skips the
            // DownVoice redirect and ignores the method query value.
            ProcessingRequest("retrievePassword");
        }

        [WebMethod(Description = "设置设防撤防 断开油电")]
        public void setUserStatus()
        {
            ProcessingRequest("setUserStatus");
        }

        [WebMethod(Description = "重置密码,客户甲")]
        public void ResetPassword()
        {
            ProcessingRequest("ResetPassword");
        }       
        [WebMethod(Description = "azx用户注册")]
        public void azxuserRegisters()
        {
            ProcessingRequest("azxuserRegisters");
        }
        [WebMethod(Description = "客户乙用户注册")]
        public void cyterio_userRegisters()
        {
            ProcessingRequest("cyterio_userRegisters");
        }
        [WebMethod(Description = "用户注册 [客户甲也用]")]
        public void UserRegisters()
        {
            // Maps to the handler name RegisterUserItracker, not the web method's own name.
            ProcessingRequest("RegisterUserItracker");
        }
        [WebMethod(Description = "用户注册")]
        public void RegisterNew()
        {
            ProcessingRequest("RegisterNew");
        }
        [WebMethod(Description = "用户注册")]
        public void userRegisters()
        {
            ProcessingRequest("userRegisters");
        }
        [WebMethod(Description = "激活设备")]
        public void macActivatings()
        {
            ProcessingRequest("macActivatings");
        }

        [WebMethod(Description = "激活设备itracker")]
        public void macActivatingsItracker()
        {
            ProcessingRequest("macActivatingsItracker");
        }

        [WebMethod(Description = "激活设备")]
        public void macActivatingsBridatia()
        {
            ProcessingRequest("macActivatingsBridatia");
        }
        [WebMethod(Description = "用户登陆")]
        public void loginSystem()
        {
            ProcessingRequest("loginSystem");
        }
        [WebMethod(Description = "取版本号")]
        public void getVersion()
        {
            ProcessingRequest("getVersion");
        }

        [WebMethod(Description = "取APP版本号返回是否最新版本并下载地址[客户甲]")]
        public void getIsLastAppVersion()
        {
            ProcessingRequest("getIsLastAppVersion");
        }

        [WebMethod(Description = "取服务地址")]
        public void getAppUrl()
        {
            ProcessingRequest("getAppUrl");
        }
        [WebMethod(Description = "用户退出")]
        public void loginOut()
        {
            // The handler name is LoginOut with a capital L, unlike the web method name.
            ProcessingRequest("LoginOut");
        }

        [WebMethod(Description = "客户丙用户注册")]
        public void RegisterNewLx()
        {
            ProcessingRequest("RegisterNewLx");
        }

        private String UrlQuery(string para)
        {
            try
            {
                return ValidateQueryUtlis.ValidateQuery(HttpContext.Current.Request[para]);
            }
            catch
            {
                // Any exception from reading or validating the value yields an empty string.
                return "";
            }
        }


        /// <summary>
        /// json回调输出
        /// </summary>
        /// <param name="json"></param>
        protected void Responses(string json)
        {
            // The callback name is screened by ValidateCallback. A non-empty result wraps the JSON
            // as a JSONP call.
            string callback = HttpContext.Current.Request["callback"].ValidateCallback();
            HttpContext.Current.Response.ContentType = callback == null ? "application/json" : "application/javascript";
            if (!string.IsNullOrEmpty(callback))
            {
                HttpContext.Current.Response.Write(callback + "(" + json + ")");
            }
            else
            {
                HttpContext.Current.Response.Write(json);
            }
        }

        [WebMethod(Description = "返回登陆前图片")]
        public void GetLoginbeforePics()
        {
            var factory = new DataSimpleFactory();
            var service = ServiceLocator.Instance.GetService<IRepositoryFactory>();
            var pictureRepository = service.CreatePictureAdvertisement();
            // 请求路径
            var HostAddress = Raldatro.XMLSystem.XMLAPI.confings("LOGIN_SITE");
            //根据类型查
            var picList = pictureRepository.Query().Where(o => o.Type == PictureType.LOGN_BEFORE).OrderByDescending(o => o.AddTime).Take(2).ToList();
            if (picList.Count == 0)
            {
                // With no pictures, a success object without data is returned rather than an
                // error.
                Responses(factory.Success("").ToJson());
                return;
            }
            var result = new List<object>();
            int i = 0;
            foreach (var pic in picList)
            {
                // The counter matches the Take(2) limit above.
                if (i == 2)
                {
                    break;
                }
                // Each entry's url points at LoginbeforePicsDown on the configured LOGIN_SITE
                // host, with the picture name passed as PicName. AddTime and Order both hold the
                // same converted time.
                result.Add(new
                {
                    AddTime = pic.AddTime.GetTime(),
                    url = HostAddress + "/GetDateServices.asmx/LoginbeforePicsDown" + "?PicName=" + pic.PicName,
                    PicName = pic.PicName,
                    Order = pic.AddTime.GetTime()
                });
                i++;
            }

            Responses(factory.Success("", result.ToArray()).ToJson());
        }


        [WebMethod(Description = "下载")]
        public void LoginbeforePicsDown()
        {
            try
            {
                var PicName = UrlQuery("PicName");
                var service = ServiceLocator.Instance.GetService<IFileStoreFactory>();
                var picFile = service.CreateFileStore<PictureAdvertisement>();
                // The picture bytes come from the file store, keyed by the requested name.
                var pic = picFile.Get(PicName);

                var contextType = "image/";

                // The content type uses the text after the last dot only when that dot is not the
                // first character. "a.png" gives image/png, while "logo" or ".png" leaves just
                // image/.
                if (PicName.LastIndexOf(".") > 0)
                {
                    contextType += PicName.Substring(PicName.LastIndexOf(".") + 1);
                }

                OutputStream(PicName, pic, contextType);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
