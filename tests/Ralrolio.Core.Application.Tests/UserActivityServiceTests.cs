/*
 * Tests the user activity service resolved from the container over the fixture's Repository and
 * Authorization. It covers creation, reading, cloning, update and delete, validation before
 * saving, duplicate refusal and swapping the repository. It also covers the filter by view, user
 * and time range. ActivityServiceProbe reaches the service's protected helpers: delete hooks,
 * syncing entity lists from DTOs, and copying references. Save builds every activity on one fixed
 * day with Empresa "Lugo".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Application.Dto.MenuOption;
using Ralrolio.Core.Application.Interfaces;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Domain.Entities.MenuOption;
using Ralrolio.Core.Domain.Exceptions;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Core.Infraestructure.Utils.Threading;
using Ralrolio.Core.Infraestructure.Validation;
using Ralrolio.Stubs;
using Unity;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    public class UserActivityServiceTests : CallerFixture
    {
        /// <summary>
        /// Openings and closings are whole or fractional hours added to this day, so overlaps read
        /// as plain hour numbers.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 1, 5);

        private readonly IUserActivityService service;

        public UserActivityServiceTests()
        {
            service = ContainerBootstrapper.Container.Resolve<IUserActivityService>();
        }

        /// <summary>
        /// opening and closing are hours after Day; a null closing leaves the activity open.
        /// </summary>
        private UserActivityDto Save(string user, string view, int opening, int? closing = null)
        {
            var dto = service.NewDto();
            dto.User = user;
            dto.ViewName = view;
            dto.OpeningDate = Day.AddHours(opening);
            dto.ClosingDate = closing.HasValue ? Day.AddHours(closing.Value) : (DateTime?)null;
            dto.Empresa = "Lugo";
            return service.SaveOrUpdate(dto);
        }

        [Fact]
        public void The_container_gives_the_services_over_the_callers_repository()
        {
            Assert.IsType<UserActivityService>(service);
            // The audit service shares the very same repository instance as the fixture.
            Assert.Same(Repository, ((AuditService)ContainerBootstrapper.Container.Resolve<IAuditService>()).RepositoryFactory);
            Assert.IsType<EntityDuplicateChecker>(ContainerBootstrapper.Container.Resolve<IEntityDuplicateChecker>());
            // The bootstrapper's own Resolve gives null for the unregistered dispatcher instead of
            // throwing.
            Assert.Null(ContainerBootstrapper.Resolve<IDispatcher>());
        }

        [Fact]
        public void Activities_are_created_read_cloned_updated_and_deleted()
        {
            Assert.True(service.NewDto().IsNew);
            var saved = Save("ana", "Nominas", 10, 11);
            Assert.True(saved.Id > 0);
            Assert.Equal("ana", service.GetById(saved.Id).User);

            var clone = service.Clone(saved.Id);
            Assert.True(clone.IsNew);
            // Clone leaves the identifying User empty and marks the DTO new, but keeps Empresa.
            Assert.Null(clone.User);
            Assert.Equal("Lugo", clone.Empresa);

            saved.Empresa = "Madrid";
            // Saving an existing DTO updates its row; GetAll still returns a single activity.
            service.SaveOrUpdate(saved);
            Assert.Equal("Madrid", service.GetAll().Single().Empresa);
            Assert.Equal(saved.Id, service.GetFirstId());

            var probe = new ActivityServiceProbe(Repository, Authorization);
            // The probe records the Id passed to the before-delete step. After the delete the
            // store is empty and GetFirstId falls back to 0.
            probe.Delete(saved.Id);
            Assert.Equal(new[] { saved.Id }, probe.BeforeDeleted);
            Assert.Empty(service.GetAll());
            Assert.Equal(0, service.GetFirstId());
        }

        [Fact]
        public void Saving_validates_first_and_refuses_duplicates()
        {
            var invalid = service.NewDto();
            invalid.ViewName = "Nominas";
            // The validation message names the missing member, User.
            Assert.Contains("User", Assert.Throws<ValidationException>(() => service.SaveOrUpdate(invalid)).Message);

            var saved = Save("ana", "Nominas", 10);
            var again = service.Clone(saved.Id);
            again.User = "ana";
            again.ViewName = "Nominas";
            // The clone is refilled with the saved one's user, view and opening, so it passes
            // field validation but counts as a duplicate.
            again.OpeningDate = saved.OpeningDate;
            Assert.True(service.Validate(again));
            Assert.Throws<DuplicateException>(() => service.CheckDuplicateEntity(again));
            // SaveOrUpdate runs the duplicate check itself, and its message includes the user.
            Assert.Contains("ana", Assert.Throws<DuplicateException>(() => service.SaveOrUpdate(again)).Message);
            // Re-saving the stored activity is not treated as a duplicate of itself.
            service.SaveOrUpdate(saved);
            Assert.Single(service.GetAll());

            saved.User = null;
            // Validation also guards updates; Validate alone saves nothing, so the stored User
            // remains "ana".
            Assert.Throws<ValidationException>(() => service.SaveOrUpdate(saved));
            saved.User = "eva";
            Assert.True(service.Validate(saved));
            Assert.Equal("ana", service.GetById(saved.Id).User);
        }

        [Fact]
        public void Another_repository_takes_the_saves_once_given()
        {
            var other = new InMemoryRepositoryFactory();
            // After this call, saves go to the given repository instead of the fixture's.
            service.WithRepositoryFactory(other);

            Save("ana", "Nominas", 10);

            Assert.Empty(Repository.GetAll<UserActivity>());
            Assert.Single(other.GetAll<UserActivity>());
        }

        [Fact]
        public void Entity_collections_follow_their_dtos()
        {
            var probe = new ActivityServiceProbe(Repository, Authorization);
            var kept = Repository.GetById<UserActivity>(Save("ana", "Nominas", 10).Id);
            var dropped = Repository.GetById<UserActivity>(Save("eva", "Nominas", 10).Id);
            var keptDto = kept.ProjectedAs<UserActivityDto>();
            keptDto.Empresa = "Madrid";
            var dtos = new List<UserActivityDto> { keptDto, new UserActivityDto { User = "noa", ViewName = "Ventas" } };

            var entities = new List<UserActivity> { kept, dropped };
            // With false, entities are matched to DTOs by Id. kept is updated, dropped leaves the
            // list, and an entity is added for the Id-less "noa". The repository still holds both
            // saved rows, and noa is not stored.
            probe.FillFromDtos(entities, dtos, false);
            Assert.Equal(new[] { "ana", "noa" }, entities.Select(x => x.User));
            Assert.Equal("Madrid", kept.Empresa);
            Assert.Equal(2, Repository.GetAll<UserActivity>().Count());

            entities = new List<UserActivity> { kept, dropped };
            // With true, an entity no longer in the DTOs is also deleted from the repository.
            probe.FillFromDtos(entities, new List<UserActivityDto> { keptDto }, true);
            Assert.Equal(new[] { kept.Id }, Repository.GetAll<UserActivity>().Select(x => x.Id));
        }

        [Fact]
        public void A_reference_is_kept_cleared_or_read_by_the_id_in_the_dto()
        {
            var probe = new ActivityServiceProbe(Repository, Authorization);
            var logo = new File { Nombre = "logo" };
            Repository.SaveOrUpdate(logo);
            var current = new File { Id = 5 };
            var option = new ContextualMenuOption { Icon = current };

            // Three cases: a different Id loads the File from the repository, the same Id as the
            // current reference (5) keeps that instance, and a null Icon clears it.
            Assert.Equal("logo", probe.CopyReference<ContextualMenuOption, ContextualMenuOptionDto, File>(option, new ContextualMenuOptionDto { Icon = new FileDto { Id = logo.Id } }, "Icon").Nombre);
            Assert.Same(current, probe.CopyReference<ContextualMenuOption, ContextualMenuOptionDto, File>(option, new ContextualMenuOptionDto { Icon = new FileDto { Id = 5 } }, "Icon"));
            Assert.Null(probe.CopyReference<ContextualMenuOption, ContextualMenuOptionDto, File>(option, new ContextualMenuOptionDto(), "Icon"));
        }

        [Fact]
        public void Activities_are_filtered_by_view_user_and_overlapping_range_open_ones_included()
        {
            // Nominas 10 to 11 for ana, Nominas 12 to 13 for eva, and Ventas for ana open from 9
            // with no closing.
            Save("ana", "Nominas", 10, 11);
            Save("eva", "Nominas", 12, 13);
            Save("ana", "Ventas", 9);

            Assert.Equal(new[] { "Nominas", "Ventas" }, service.GetViewNames().OrderBy(x => x));
            // The range 10.5 to 12 picks up eva even though she opens exactly at 12, so boundary
            // touches count as overlap.
            Assert.Equal(new[] { "ana", "eva" }, service.GetAllFiltered("Nominas", null, Day.AddHours(10.5), Day.AddHours(12)).Select(x => x.User));
            // The open Ventas activity counts as running through any range after its opening.
            Assert.Equal(new[] { "Nominas", "Ventas" }, service.GetAllFiltered(null, "ana", Day.AddHours(10.5), Day.AddHours(10.75)).Select(x => x.ViewName));
            Assert.Equal(new[] { "Ventas" }, service.GetAllFiltered(null, null, Day.AddHours(14), Day.AddHours(15)).Select(x => x.ViewName));
            // A range ending before every opening matches nothing, including the open activity.
            Assert.Empty(service.GetAllFiltered(null, null, Day.AddHours(8), Day.AddHours(8.5)));
        }
    }
}
