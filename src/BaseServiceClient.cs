/*
 * Blocking HTTP client base for one DTO type: each call sends a request on the shared HttpClient
 * to a route derived from the subclass name, waits on .Result, throws on a non-success status
 * through EnsureSuccessStatusCode, and reads the JSON body back as TDto, a list, a bool or an int.
 * Methods marked NoInlining add their own name as a URL segment via GetCurrentMethodName, while
 * GetAll, SaveOrUpdate, NewDto and Delete address the route directly, with Delete appending only
 * the id. Every method that returns a single DTO calls EnableNotifying on it before handing it
 * back.
 */
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Ralrolio.Core.Application
{
    public abstract class BaseServiceClient<TDto> where TDto : BaseDto
    {
        public HttpClient Client { get; set; }

        public String Route { get; set; }

        public BaseServiceClient()
        {

            Client = VariablesAccesibles.Client;
            // Takes the text after the last dot of ToString (the full type name unless overridden)
            // and drops "ServiceClient", so Ns.OrderServiceClient gives Route "Order".
            Route = this.ToString().Substring(this.ToString().LastIndexOf(".") + 1).Replace("ServiceClient", "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TDto GetById(int entityId)
        {
            // For entityId 5 and Route "Order" this requests Order/GetById/5; Clone below builds
            // Order/Clone/5 the same way.
            HttpResponseMessage response = Client.GetAsync(Route + "/" + GetCurrentMethodName() + "/" + entityId).Result;
            response.EnsureSuccessStatusCode();
            // Parse the dto object
            TDto dto = response.Content.ReadAsAsync<TDto>().Result;
            dto.EnableNotifying();
            return dto;
        }

        public IList<TDto> GetAll()
        {
            // HTTP GET
            HttpResponseMessage response = Client.GetAsync(Route).Result;
            response.EnsureSuccessStatusCode();
            // Parse the list of dtos
            IList<TDto> dtos = response.Content.ReadAsAsync<IList<TDto>>().Result;
            return dtos;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TDto Clone(int entityId)
        {
            HttpResponseMessage response = Client.GetAsync(Route + "/" + GetCurrentMethodName() + "/" + entityId).Result;
            response.EnsureSuccessStatusCode();

            // Parse the dto object
            TDto dto = response.Content.ReadAsAsync<TDto>().Result;
            dto.EnableNotifying();

            return dto;
        }

        public TDto SaveOrUpdate(TDto dto)
        {
            // HTTP PUT
            var response = Client.PutAsJsonAsync(Route, dto).Result;
            response.EnsureSuccessStatusCode();

            // The DTO sent back by the server replaces the local reference, so callers must use
            // the return value; the argument object is not updated.
            dto = response.Content.ReadAsAsync<TDto>().Result;
            dto.EnableNotifying();

            return dto;
        }

        public void Delete(int entityId)
        {
            HttpResponseMessage response = Client.DeleteAsync(Route + "/" + entityId).Result;
            response.EnsureSuccessStatusCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeDelete(int entityId)
        {
            // The id travels twice, in the URL as Order/BeforeDelete/5 and again as the JSON body.
            HttpResponseMessage response = Client.PostAsJsonAsync(Route + "/" + GetCurrentMethodName() + "/" + entityId, entityId).Result;

            response.EnsureSuccessStatusCode();
        }

        public TDto NewDto()
        {
            TDto dto = default(TDto);
            // Posts TDto's default value to the bare route and takes the DTO the server sends back
            // as the new instance.
            HttpResponseMessage response = Client.PostAsJsonAsync(Route, dto).Result;
            dto = response.Content.ReadAsAsync<TDto>().Result;
            response.EnsureSuccessStatusCode();
            dto.EnableNotifying();
            return dto;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean Validate(TDto dto)
        {
            HttpResponseMessage response = Client.PostAsJsonAsync(Route + "/" + GetCurrentMethodName(), dto).Result;
            response.EnsureSuccessStatusCode();
            // Only a success response reaches this line, so false comes from the response body,
            // while request failures surface as exceptions.
            return response.Content.ReadAsAsync<Boolean>().Result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CheckDuplicateEntity(TDto dto)
        {
            HttpResponseMessage response = Client.PostAsJsonAsync(Route + "/" + GetCurrentMethodName(), dto).Result;
            // No body is read: the outcome is only the status code, and a non-success status
            // throws.
            response.EnsureSuccessStatusCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Int32 GetFirstId()
        {
            HttpResponseMessage response = Client.GetAsync(Route + "/" + GetCurrentMethodName()).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsAsync<Int32>().Result;
        }

        /// <summary>
        /// Frame 1 is the caller, so this must be called directly from the public method; a wrapper
        /// would yield the wrong name. This method and its callers are kept from being inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public String GetCurrentMethodName()
        {
            StackTrace stackTrace = new StackTrace();
            MethodBase methodBase = stackTrace.GetFrame(1).GetMethod();
            return methodBase.Name;
        }
    }
}
