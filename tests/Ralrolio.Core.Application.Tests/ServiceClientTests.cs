/*
 * Runs the user activity service behind a BaseServiceHost on the "UserActivity" route. It then
 * drives every operation through a UserActivityServiceClient over HTTP. The shared static
 * HttpClient is pointed at the host before the client is used. Errors raised on the service side
 * reach the caller as HttpRequestException, not as the service's own exception types. The calls
 * are ordered because each step depends on the one before: save, read, clone, duplicate check,
 * then delete.
 */
using System;
using System.Linq;
using System.Net.Http;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Stubs;
using Unity;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    // A caller's client of the user activity service: its route is its name less "ServiceClient".
    public class UserActivityServiceClient : BaseServiceClient<UserActivityDto>
    {
    }

    public class ServiceClientTests : CallerFixture
    {
        [Fact]
        public void The_client_reaches_every_operation_of_the_service_over_http()
        {
            var service = ContainerBootstrapper.Container.Resolve<IUserActivityService>();
            // Disposing the host at the end of the using block stops it once the test is done.
            using (var host = new BaseServiceHost<UserActivityDto>("UserActivity", service))
            {
                VariablesAccesibles.Client = new HttpClient { BaseAddress = host.Address };
                var client = new UserActivityServiceClient();

                var dto = client.NewDto();
                Assert.True(dto.IsNew);
                dto.User = "ana";
                dto.ViewName = "Nominas";
                dto.OpeningDate = new DateTime(2026, 1, 5, 10, 0, 0);
                dto.Empresa = "Lugo";
                Assert.True(client.Validate(dto));
                // An empty DTO fails validation in the service, but across HTTP this surfaces only
                // as HttpRequestException.
                Assert.Throws<HttpRequestException>(() => client.Validate(new UserActivityDto()));

                var saved = client.SaveOrUpdate(dto);
                Assert.True(saved.Id > 0);
                // The opening date survives serialization both ways unchanged.
                Assert.Equal(dto.OpeningDate, saved.OpeningDate);
                Assert.Equal("Lugo", client.GetById(saved.Id).Empresa);
                Assert.Equal(new[] { saved.Id }, client.GetAll().Select(x => x.Id));
                Assert.Equal(saved.Id, client.GetFirstId());

                // The clone comes back unsaved (Id 0), with non-identifying values such as Empresa
                // copied.
                var clone = client.Clone(saved.Id);
                Assert.Equal(0, clone.Id);
                Assert.Equal("Lugo", clone.Empresa);

                // The stored entity is not a duplicate of itself, but the unsaved dto with the
                // same values is.
                client.CheckDuplicateEntity(saved);
                Assert.Throws<HttpRequestException>(() => client.CheckDuplicateEntity(dto));

                client.BeforeDelete(saved.Id);
                client.Delete(saved.Id);
                // After delete, reading the Id fails rather than returning null.
                Assert.Throws<HttpRequestException>(() => client.GetById(saved.Id));
                Assert.Empty(client.GetAll());
            }
        }
    }
}
