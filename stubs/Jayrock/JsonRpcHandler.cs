// Stand-in for Jayrock's JSON-RPC service base (Jayrock.JsonRpc.Web.JsonRpcHandler and
// Jayrock.JsonRpc.JsonRpcMethodAttribute), which is not available here. A request posted as
// JSON-RPC {"id":..,"method":..,"params":[..] or {..}} is dispatched to the public method whose
// JsonRpcMethod attribute names it; the reply is {"id":..,"result":..,"error":..}. RBService's
// list lookups return a ListBox that the pages' script shows, so a web control in a result is
// written as its rendered HTML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.SessionState;
using System.Web.UI;

namespace Jayrock.JsonRpc
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        private readonly string name;

        public JsonRpcMethodAttribute(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }
    }
}

namespace Jayrock.JsonRpc.Web
{
    public abstract class JsonRpcHandler : IHttpHandler
    {
        private HttpContext context;

        public HttpSessionState Session
        {
            get { return context.Session; }
        }

        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            this.context = context;
            JavaScriptSerializer json = new JavaScriptSerializer();
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["result"] = null;
            reply["error"] = null;
            try
            {
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    body = reader.ReadToEnd();
                Dictionary<string, object> request = json.Deserialize<Dictionary<string, object>>(body);
                object id, method, parameters;
                request.TryGetValue("id", out id);
                reply["id"] = id;
                request.TryGetValue("method", out method);
                request.TryGetValue("params", out parameters);
                MethodInfo target = Find(Convert.ToString(method));
                if (target == null)
                    throw new MissingMethodException(string.Format("The method '{0}' was not found.", method));
                reply["result"] = Export(target.Invoke(this, Arguments(target, parameters)));
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                reply["error"] = new Dictionary<string, object> { { "name", "JSONRPCError" }, { "message", ex.Message } };
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(json.Serialize(reply));
        }

        private MethodInfo Find(string name)
        {
            foreach (MethodInfo candidate in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonRpcMethodAttribute attribute = (JsonRpcMethodAttribute)Attribute.GetCustomAttribute(candidate, typeof(JsonRpcMethodAttribute));
                if (attribute != null && attribute.Name == name)
                    return candidate;
            }
            return null;
        }

        /// <summary>Parameters by position (an array) or by name (an object), each converted to its type.</summary>
        private static object[] Arguments(MethodInfo target, object parameters)
        {
            ParameterInfo[] infos = target.GetParameters();
            object[] args = new object[infos.Length];
            IDictionary named = parameters as IDictionary;
            IList positional = parameters as IList;
            for (int i = 0; i < infos.Length; i++)
            {
                object value = null;
                if (named != null && named.Contains(infos[i].Name))
                    value = named[infos[i].Name];
                else if (positional != null && i < positional.Count)
                    value = positional[i];
                args[i] = value == null ? (infos[i].ParameterType.IsValueType ? Activator.CreateInstance(infos[i].ParameterType) : null)
                    : Convert.ChangeType(value, infos[i].ParameterType);
            }
            return args;
        }

        private static object Export(object result)
        {
            Control control = result as Control;
            if (control == null)
                return result;
            StringWriter html = new StringWriter();
            control.RenderControl(new HtmlTextWriter(html));
            return html.ToString();
        }
    }
}
