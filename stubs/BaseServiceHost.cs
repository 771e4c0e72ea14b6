// Stand-in for the REST server that BaseServiceClient calls: an HttpListener on 127.0.0.1 (a free port)
// serving BaseServiceClient's routes by calling a real IBaseService. A DTO the service does not find
// comes back as 404, and an exception in the service as 500 with its message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Application.Interfaces;

namespace Ralrolio.Stubs
{
    public class BaseServiceHost<TDto> : IDisposable where TDto : BaseDto
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string route;
        private readonly IBaseService<TDto> service;

        public BaseServiceHost(string route, IBaseService<TDto> service)
        {
            this.route = route;
            this.service = service;

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
            probe.Stop();

            listener.Prefixes.Add(Address.ToString());
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Address { get; private set; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            object result;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = reader.ReadToEnd();

                result = Dispatch(context.Request.HttpMethod, context.Request.Url.AbsolutePath.Trim('/').Split('/'), body);
                context.Response.StatusCode = result == null ? 204 : 200;
            }
            catch (KeyNotFoundException ex)
            {
                result = ex.Message;
                context.Response.StatusCode = 404;
            }
            catch (Exception ex)
            {
                result = (ex.InnerException ?? ex).Message;
                context.Response.StatusCode = 500;
            }

            if (result != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        /// <summary>
        /// segments: the route, then the action and the id, as BaseServiceClient builds them.
        /// </summary>
        private object Dispatch(string method, string[] segments, string body)
        {
            if (segments[0] != route) throw new KeyNotFoundException("No route " + segments[0]);

            var action = segments.Length > 1 ? segments[1] : string.Empty;
            if (method == "DELETE")
            {
                service.Delete(int.Parse(action));
                return null;
            }

            switch (method + " " + action)
            {
                case "GET ":
                    return service.GetAll();
                case "GET GetById":
                    return Found(service.GetById(int.Parse(segments[2])));
                case "GET Clone":
                    return Found(service.Clone(int.Parse(segments[2])));
                case "GET GetFirstId":
                    return service.GetFirstId();
                case "PUT ":
                    return service.SaveOrUpdate(JsonConvert.DeserializeObject<TDto>(body));
                case "POST ":
                    return service.NewDto();
                case "POST BeforeDelete":
                    service.BeforeDelete(int.Parse(segments[2]));
                    return null;
                case "POST Validate":
                    return service.Validate(JsonConvert.DeserializeObject<TDto>(body));
                case "POST CheckDuplicateEntity":
                    service.CheckDuplicateEntity(JsonConvert.DeserializeObject<TDto>(body));
                    return null;
                default:
                    throw new KeyNotFoundException("No action " + method + " " + action);
            }
        }

        private static TDto Found(TDto dto)
        {
            if (dto == null) throw new KeyNotFoundException("Not found");
            return dto;
        }
    }
}
