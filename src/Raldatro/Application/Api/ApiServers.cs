/*
 * Maps API method names to handler types and builds a fresh handler for each request. A caller
 * gets a handler from ApiServers.TryGetValue and passes it a DataSimpleFactory through
 * SetResponse. It then feeds request fields and files through AddParameter and AddParamFileData,
 * and calls Output for the reply. HandleResponseBase keeps those inputs per instance, so requests
 * share no state, and it resolves the caller's login session from the mds parameter.
 */
using System;
using System.Collections.Generic;
using Raldatro.Application.Api.FormatOutput;
using Raldatro.Application.Api.FormatOutput.Data;
using Raldatro.Authe;
using Raldatro.LocationService.Infrastructure;

namespace Raldatro.Application.Api
{
    /// <summary>
    /// 一个接口方法的处理
    /// </summary>
    public interface IHandleResponse
    {
        void SetResponse(DataSimpleFactory factory);
        void AddParameter(string name, string value);
        void AddParamFileData(string name, ParametFileData file);
        object Output();
    }

    /// <summary>
    /// 方法名到处理类型的映射，每次取得新的处理对象
    /// </summary>
    public class ApiServers
    {
        /// <summary>
        /// Names are case-sensitive keys, and registering a name again replaces the earlier type.
        /// </summary>
        private readonly Dictionary<string, Type> handlers = new Dictionary<string, Type>();

        protected void Register<T>(params string[] names) where T : IHandleResponse, new()
        {
            foreach (var name in names) handlers[name] = typeof(T);
        }

        public bool TryGetValue(string name, out IHandleResponse handler)
        {
            Type type;
            // A null or unknown name gives false with a null handler. Otherwise the parameterless
            // constructor guaranteed by Register's new() constraint builds a new instance, so a
            // handler never sees another request's parameters.
            handler = name != null && handlers.TryGetValue(name, out type) ? (IHandleResponse)Activator.CreateInstance(type) : null;
            return handler != null;
        }
    }

    /// <summary>
    /// 处理基类：保存请求参数与文件
    /// </summary>
    public abstract class HandleResponseBase : IHandleResponse
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        protected readonly Dictionary<string, ParametFileData> Files = new Dictionary<string, ParametFileData>();

        /// <summary>
        /// Stays null until SetResponse runs, and Output and NoSession read it, so SetResponse must
        /// come before Output.
        /// </summary>
        protected DataSimpleFactory Factory { get; private set; }

        public void SetResponse(DataSimpleFactory factory)
        {
            Factory = factory;
        }

        public void AddParameter(string name, string value)
        {
            // When a name repeats, the last value wins.
            parameters[name] = value;
        }

        public void AddParamFileData(string name, ParametFileData file)
        {
            Files[name] = file;
        }

        protected string Param(string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// 参数 mds 的会话，没有时为 null
        /// </summary>
        protected LogingSession Session
        {
            // Looked up again on every read; a missing or empty mds gives null.
            get { return TokenManags.Get(Param("mds")); }
        }

        /// <summary>
        /// 没有会话时的应答
        /// </summary>
        protected string NoSession()
        {
            // Code 401 sets a lost session apart from other failures, which default to code 0.
            return Factory.Fail("未登录或登录已失效", 401).ToJson();
        }

        public abstract object Output();
    }
}
