/*
 * Records one use of a view by a user: its opening and closing dates, the time in use and the
 * Empresa value. Each setter returns early when the value is unchanged, so repeated assignments
 * raise no notification and, under tracking, do not set HasChanges.
 */
using System;
using Ralrolio.Core.Application.Dto.Base;
using Ralrolio.Core.Domain.Entities;
using Ralrolio.Core.Domain.Entities.Audit;
using Ralrolio.Core.Infraestructure.Utils;

namespace Ralrolio.Core.Application.Dto.Audit
{
    [MapFrom(typeof(UserActivity))]
    public class UserActivityDto : BaseDto
    {
        private string user;
        private string viewName;
        private DateTime openingDate;
        private DateTime? closingDate;
        private long durationInUse;
        private string empresa;

        public string User
        {
            get => user;
            set
            {
                if (value == user) return;
                user = value;
                NotifyOfPropertyChange("User");
            }
        }

        public string ViewName
        {
            get => viewName;
            set
            {
                if (value == viewName) return;
                viewName = value;
                NotifyOfPropertyChange("ViewName");
            }
        }

        public DateTime OpeningDate
        {
            get => openingDate;
            set
            {
                if (value == openingDate) return;
                openingDate = value;
                NotifyOfPropertyChange("OpeningDate");
            }
        }

        public DateTime? ClosingDate
        {
            // Read through the ValueOrNull extension; the setter compares against the raw field,
            // and two nulls count as equal, so clearing an already null date raises nothing.
            get => this.closingDate.ValueOrNull();
            set
            {
                if (value == closingDate) return;
                closingDate = value;
                NotifyOfPropertyChange("ClosingDate");
            }
        }

        public long DurationInUse
        {
            get => durationInUse;
            set
            {
                if (value == durationInUse) return;
                durationInUse = value;
                NotifyOfPropertyChange("DurationInUse");
            }
        }

        public TimeSpan DurationInUseTime
        {
            // Reads durationInUse as milliseconds: 90000 becomes 00:01:30. Values past
            // Int32.MaxValue, about 24.8 days, make Convert.ToInt32 throw OverflowException.
            // Nothing is raised for this property when DurationInUse changes.
            get => new TimeSpan(0, 0, 0, 0, Convert.ToInt32(durationInUse));
        }

        public string Empresa
        {
            get => empresa;
            set
            {
                if (empresa == value) return;
                empresa = value;
                NotifyOfPropertyChange("Empresa");
            }
        }
    }
}
