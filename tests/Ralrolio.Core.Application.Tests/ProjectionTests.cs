/*
 * Tests that UserActivity entities project into DTOs through the ProjectedAs and
 * ProjectedAsCollection extensions, and that they round-trip through DataTables via
 * CopyToDataTable and ToListEntities. The constructor resolves the type adapter from the
 * container, which must happen before any mapping call. The Activity helper supplies one fixed
 * entity, so each assertion can check known values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralrolio.Core.Application.Dto;
using Ralrolio.Core.Application.Dto.Audit;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.CrossCutting.Unity;
using Ralrolio.Stubs;
using Unity;
using Xunit;

namespace Ralrolio.Core.Application.Tests
{
    /// <summary>
    /// Row type mapped from UserActivity with a subset of its member names, used as the
    /// CopyToDataTable target; DurationInUse keeps the entity's raw long here rather than a
    /// TimeSpan.
    /// </summary>
    [MapFrom(typeof(UserActivity))]
    public class ActivityRow : BaseObject
    {
        public string User { get; set; }
        public long DurationInUse { get; set; }
        public DateTime? ClosingDate { get; set; }
    }

    public class ProjectionTests
    {
        private readonly ITypeAdapter adapter;

        public ProjectionTests()
        {
            // The program's start: building the container configures the static mapper, which
            // CopyToDataTable calls directly.
            adapter = ContainerBootstrapper.Container.Resolve<ITypeAdapter>();
        }

        /// <summary>
        /// Id 3, DurationInUse 90000 and no ClosingDate are the values the assertions below check
        /// against.
        /// </summary>
        private static UserActivity Activity(string user)
        {
            return new UserActivity { Id = 3, User = user, ViewName = "Nominas", OpeningDate = new DateTime(2026, 1, 5, 10, 0, 0), DurationInUse = 90000 };
        }

        [Fact]
        public void An_entity_is_projected_into_the_dto_that_maps_from_it()
        {
            var dto = Activity("ana").ProjectedAs<UserActivityDto>();
            Assert.Equal(3, dto.Id);
            Assert.Equal("ana", dto.User);
            // 90000 on the entity becomes 90 seconds on the DTO, so the stored number is read as
            // milliseconds.
            Assert.Equal(TimeSpan.FromSeconds(90), dto.DurationInUseTime);
            Assert.Null(dto.ClosingDate);

            // The Type-taking overload returns object, hence the cast.
            var byType = (UserActivityDto)Activity("eva").ProjectedAs(typeof(UserActivityDto));
            Assert.Equal("eva", byType.User);
        }

        [Fact]
        public void Projecting_with_a_repository_reads_the_stored_entity_again()
        {
            var repository = new InMemoryRepositoryFactory();
            var stored = Activity("ana");
            // Resetting Id to 0 lets SaveOrUpdate treat the entity as new; the assigned Id is then
            // read back from stored.
            stored.Id = 0;
            repository.SaveOrUpdate(stored);

            // The bare entity carries only the Id, yet User comes out "ana", so this overload
            // reads the stored entity from the repository by Id instead of using the bare one's
            // empty members.
            var dto = (UserActivityDto)new UserActivity { Id = stored.Id }.ProjectedAs(typeof(UserActivityDto), repository);

            Assert.Equal("ana", dto.User);
        }

        [Fact]
        public void Lists_and_queries_are_projected_item_by_item()
        {
            var activities = new List<UserActivity> { Activity("ana"), Activity("eva") };

            // The list overload needs no adapter, while the IQueryable overload takes one
            // explicitly; both keep source order.
            Assert.Equal(new[] { "ana", "eva" }, activities.ProjectedAsCollection<UserActivity, UserActivityDto>().Select(x => x.User));
            Assert.Equal(new[] { "ana", "eva" }, activities.AsQueryable().ProjectedAsCollection<UserActivity, UserActivityDto>(adapter).Select(x => x.User));
        }

        [Fact]
        public void Data_tables_give_back_the_values_they_were_made_from()
        {
            var table = new[] { Activity("ana") }.CopyToDataTable<UserActivity, ActivityRow>();
            // The table is named after the row type, not the entity.
            Assert.Equal("ActivityRow", table.TableName);
            var row = table.ToListEntities<ActivityRow>().Single();
            Assert.Equal("ana", row.User);
            Assert.Equal(90000L, row.DurationInUse);
            Assert.Null(row.ClosingDate);

            // The single-entity overload builds a table of the entity's own type, and a null
            // entity gives a null table rather than an empty one.
            var single = Activity("eva").CopyToDataTable();
            Assert.Equal("eva", single.ToListEntities<UserActivity>().Single().User);
            Assert.Null(((UserActivity)null).CopyToDataTable());
        }
    }
}
