/*
 * Base for the DTOs, adding change tracking on top of property notification. While TrackChanges is
 * on, each NotifyOfPropertyChange marks the object HasChanges and runs Validate, and
 * NotifyCollectionChanged marks items added or removed. The enable and disable methods switch
 * TrackChanges or IsNotifying across the object graph by reflection, following BaseDto-typed
 * properties and ObservableCollection<> or IList<> properties, with a visited list so loops end.
 * When VariablesAccesibles.PerformanceImprovement is set, types carrying MapFrom start with
 * IsNotifying off and the enable calls run on a background task.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Ralrolio.Core.Domain;
using Ralrolio.Core.Domain.Entities;
using Caliburn.Micro;

namespace Ralrolio.Core.Application.Dto.Base
{
    public abstract class BaseDto : BaseDtoWithTypeId<int>, IPropertyChangedSettable
    {
        private bool hasChanges;
        private bool isRemoved;
        private bool isAdded;
        private bool trackChanges;

        public BaseDto()
        {
            if (VariablesAccesibles.PerformanceImprovement)
                DisableNotifyIfIsMapFromAttribute();
        }

        private void DisableNotifyIfIsMapFromAttribute()
        {
            // With inherit set to false, only a MapFrom declared on the concrete type itself
            // counts, not one on a base class.
            var mapFromAttributes = this.GetType().GetCustomAttributes(typeof(MapFromAttribute), false);
            if (mapFromAttributes.FirstOrDefault() != null) IsNotifying = false;
        }

        /// <summary>
        /// An Id of 0 or any negative value counts as new; 1 and above do not.
        /// </summary>
        public override bool IsNew => Id <= 0;

        public virtual bool HasChanges
        {
            get { return hasChanges; }
            set
            {
                hasChanges = value;
                // Raising the notification re-enters NotifyOfPropertyChange, which under tracking
                // skips re-setting the flag for this name but still runs Validate.
                NotifyOfPropertyChange("HasChanges");
            }
        }

        protected void SetHasChanges(bool value)
        {
            // Changes the flag without any notification or Validate call, unlike the HasChanges
            // setter.
            hasChanges = value;
        }

        /// <summary>
        /// Derived DTOs override this to report changes inside their child objects;
        /// HasChangesWithAggregates ORs it with the object's own flag.
        /// </summary>
        public virtual bool AggregatesHasChanges => false;

        public bool HasChangesWithAggregates => HasChanges || AggregatesHasChanges;

        public bool IsAdded
        {
            get { return isAdded; }
            set
            {
                if (isAdded == value) return;
                // Any real change of the flag, to true or to false, marks the object changed, and
                // that happens before the field is written.
                HasChanges = true;
                isAdded = value;
            }
        }

        public bool IsRemoved
        {
            get { return isRemoved; }
            set
            {
                if (value == isRemoved) return;
                // Any change of IsRemoved, to true or to false, also sets IsAdded to false through
                // its setter.
                HasChanges = true;
                IsAdded = false;
                isRemoved = value;
            }
        }

        public bool TrackChanges
        {
            get { return trackChanges; }
            set
            {
                if (value == trackChanges) return;
                // Only a plain field write with no notification; the graph walks below set it
                // object by object.
                trackChanges = value;
            }
        }

        public override void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            // The tracking work runs before the base notification and does not look at
            // IsNotifying, so a DTO with notifications off still collects HasChanges and
            // validates.
            if (TrackChanges)
            {
                if (!HasChanges && propertyName != nameof(HasChanges))
                {
                    // HasChanges calls back into this method: the guard stops the recursion, and
                    // the property name lets the flag be cleared, e.g. after saving.
                    HasChanges = true;
                }
                Validate();
            }
            base.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// SetPropertyChanged and avoids duplicated event subscription. Use when if you are not sure if
        /// the property has been already subscribed (when it is added in other place of the application)
        /// </summary>
        /// <param name="propertyChanged"></param>
        public void SetPropertyChanged(PropertyChangedEventHandler propertyChanged)
        {
            PropertyChanged -= propertyChanged;
            PropertyChanged += propertyChanged;
        }

        /// <summary>
        /// Unsubscribes the handler from the property changes.
        /// </summary> 
        /// <param name="propertyChanged"></param>
        public void UnsetPropertyChanged(PropertyChangedEventHandler propertyChanged)
        {
            PropertyChanged -= propertyChanged;
        }

        /// <summary>
        /// Sets the changes tracking of the property changes and collection changes.        
        /// </summary>
        public async void EnableTrackChanges()
        {
            // With the performance switch on, the walk runs on a thread-pool task and this async
            // void method returns to the caller before it finishes, so TrackChanges may still be
            // false right after the call; any exception from the walk is swallowed.
            if (VariablesAccesibles.PerformanceImprovement)
            {
                try
                {
                    await Task.Run(() => SetTrackChanges(true));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                SetTrackChanges(true);
            }
        }

        /// <summary>
        ///  Unsets the changes tracking of the property changes and collection changes.   
        /// </summary>
        public void DisableTrackChanges()
        {
            SetTrackChanges(false);
        }

        /// <summary>
        /// Disables the notifying of the property changes and the collection changes.        
        /// </summary>
        public void DisableNotifying()
        {
            SetNotifying(false);
        }

        /// <summary>
        /// Enables the notifying of the property changes and the collection changes.        
        /// </summary>
        public async void EnableNotifying()
        {
            if (VariablesAccesibles.PerformanceImprovement)
            {
                try
                {
                    // Same background pattern as EnableTrackChanges: IsNotifying may still be off
                    // when the call returns, and failures are swallowed.
                    await Task.Run(() => SetNotifying(true));
                }
                catch (Exception)
                {
                }
            }
            else
            {
                SetNotifying(true);
            }
        }

        private void SetNotifying(bool isNotifying)
        {
            // Starts a fresh visited list; each object is added to it before its children are
            // walked, so a child that points back to an ancestor ends the recursion.
            InternalSetNotifying(this, isNotifying, new System.Collections.Generic.List<BaseDto>());
        }

        private void InternalSetNotifying(BaseDto dto, bool isNotifying, System.Collections.Generic.List<BaseDto> parents)
        {
            dto.IsNotifying = isNotifying;
            parents.Add(dto);
            SetIsNotifyingAgregates(dto, isNotifying, parents);
            SetIsNotifyingList(dto, isNotifying, parents);
        }

        private void SetIsNotifyingList(BaseDto dto, bool isNotifying, System.Collections.Generic.List<BaseDto> parents)
        {
            // Only properties whose generic definition is exactly ObservableCollection<> or
            // IList<> qualify; the IsGenericType test comes first because IsList calls
            // GetGenericTypeDefinition, which throws on non-generic types. A property declared as
            // List<T> or ICollection<T> is not walked.
            var listaProperties = dto.GetType().GetProperties().Where(x => x.PropertyType.IsGenericType && IsList(x));
            foreach (var property in listaProperties)
            {
                // A property named ToValidate, or one with no getter, is skipped.
                if (property.Name == "ToValidate" || !property.CanRead)
                {
                    continue;
                }
                var listProperty = property.GetValue(dto);
                if (listProperty == null)
                {
                    continue;
                }
                var list = ((System.Collections.IList)listProperty);
                foreach (var item in list)
                {
                    var baseDto = item as BaseDto;
                    if (baseDto == null)
                    {
                        continue;
                    }
                    // Every BaseDto in the list gets its added and removed markers cleared,
                    // whether notifying is being turned on or off; when a marker really changes,
                    // the item's setters also set its HasChanges to true.
                    baseDto.IsAdded = false;
                    baseDto.IsRemoved = false;
                    // A child whose flag already matches is not descended into, so objects below
                    // it keep whatever state they have.
                    if (baseDto.IsNotifying != isNotifying && !parents.Contains(baseDto))
                    {
                        InternalSetNotifying(baseDto, isNotifying, parents);
                    }
                }
            }
        }

        private void SetIsNotifyingAgregates(BaseDto dto, bool isNotifying, System.Collections.Generic.List<BaseDto> parents)
        {
            // Follows properties declared as BaseDto or a subclass; a BaseDto held in a property
            // typed as object or an interface is not reached. Unlike list items, aggregates keep
            // their IsAdded and IsRemoved markers.
            var dtoProperties = dto.GetType().GetProperties()
                                   .Where(x => typeof(BaseDto).IsAssignableFrom(x.PropertyType));
            foreach (var dtoProperty in dtoProperties)
            {
                if (!dtoProperty.CanRead)
                {
                    continue;
                }
                var dtoPropertyValue = dtoProperty.GetValue(dto);
                if (dtoPropertyValue == null)
                {
                    continue;
                }
                var aggregate = (BaseDto)dtoPropertyValue;
                if (aggregate.IsNotifying != isNotifying && !parents.Contains(aggregate))
                {
                    InternalSetNotifying(aggregate, isNotifying, parents);
                }
            }
        }

        /// <summary>
        /// The signature matches NotifyCollectionChangedEventHandler. Nothing happens unless
        /// tracking is on; then any collection change, including a Reset that carries no item
        /// lists, marks this owner changed.
        /// </summary>
        protected virtual void NotifyCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            if (!TrackChanges) return;

            HasChanges = true;

            if (notifyCollectionChangedEventArgs.NewItems != null)
            {                
                // Each BaseDto in NewItems gets IsAdded = true followed by IsRemoved = false, and
                // each one in OldItems below gets IsAdded = false followed by IsRemoved = true;
                // other items are skipped. A Replace fills both lists, so both loops run.
                foreach (var item in notifyCollectionChangedEventArgs.NewItems)
                {
                    if (!(item is BaseDto)) continue;
                    (item as BaseDto).IsAdded = true;
                    (item as BaseDto).IsRemoved = false;
                }
            }
            if (notifyCollectionChangedEventArgs.OldItems != null)
            {
                foreach (var item in notifyCollectionChangedEventArgs.OldItems)
                {
                    if (!(item is BaseDto)) continue;
                    (item as BaseDto).IsAdded = false;
                    (item as BaseDto).IsRemoved = true;
                }
            }
        }

        private void SetTrackChanges(bool trackChanges)
        {
            InternalSetTrackChanges(this, trackChanges, new System.Collections.Generic.List<BaseDto>());
        }

        /// <summary>
        /// Static twin of InternalSetNotifying for the TrackChanges flag, with the same visited
        /// list, aggregate-then-list order and skip rules.
        /// </summary>
        private static void InternalSetTrackChanges(BaseDto dto, bool trackChanges, System.Collections.Generic.IList<BaseDto> parents)
        {
            dto.TrackChanges = trackChanges;
            parents.Add(dto);
            SetTrackChangesAgregates(dto, trackChanges, parents);
            SetTrackChangesList(dto, trackChanges, parents);
        }

        private static void SetTrackChangesAgregates(BaseDto dto, bool trackChanges, System.Collections.Generic.IList<BaseDto> parents)
        {
            var dtoProperties = dto.GetType().GetProperties()
                                 .Where(x => typeof(BaseDto).IsAssignableFrom(x.PropertyType));
            foreach (var dtoProperty in dtoProperties)
            {
                if (!dtoProperty.CanRead)
                {
                    continue;
                }
                var dtoPropertyValue = dtoProperty.GetValue(dto);
                if (dtoPropertyValue == null)
                {
                    continue;
                }
                var aggregate = (BaseDto)dtoPropertyValue;
                if (aggregate.TrackChanges != trackChanges && !parents.Contains(aggregate))
                {
                    InternalSetTrackChanges(aggregate, trackChanges, parents);
                }
            }
        }

        private static void SetTrackChangesList(BaseDto dto, bool trackChanges, System.Collections.Generic.IList<BaseDto> parents)
        {
            var listaProperties = dto.GetType().GetProperties().Where(x => x.PropertyType.IsGenericType && IsList(x));
            foreach (var property in listaProperties)
            {
                // Same skip as the notifying walk: ToValidate, or an unreadable property.
                if (property.Name == "ToValidate" || !property.CanRead)
                {
                    continue;
                }
                var listProperty = property.GetValue(dto);
                if (listProperty == null)
                {
                    continue;
                }
                var list = ((System.Collections.IList)listProperty);
                foreach (var item in list)
                {
                    var baseDto = item as BaseDto;
                    if (baseDto == null)
                    {
                        continue;
                    }
                    // As in the notifying walk, list items lose their added and removed markers;
                    // these setters raise HasChanges, which runs Validate on items whose tracking
                    // was already on.
                    baseDto.IsAdded = false;
                    baseDto.IsRemoved = false;
                    if (baseDto.TrackChanges != trackChanges && !parents.Contains(baseDto))
                    {
                        InternalSetTrackChanges(baseDto, trackChanges, parents);
                    }
                }
            }
        }

        private static bool IsList(System.Reflection.PropertyInfo property)
        {
            return property.PropertyType.GetGenericTypeDefinition() == typeof(System.Collections.ObjectModel.ObservableCollection<>)
                   || property.PropertyType.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>);
        }


        public virtual string EntityName
        {
            get
            {
                // Takes the runtime type name after its last dot and drops its last three
                // characters: for "Ralrolio.Core.Application.Dto.Audit.AuditDto" the length is 8 -
                // 3 = 5, giving "Audit". Derived types may override it.
                var result = this.GetType().ToString();
                var lastIndex = result.LastIndexOf(".");
                return result.Substring(lastIndex + 1, result.Length - lastIndex - 4);
            }
        }

        protected decimal? LimpiaDato(decimal? dato)
        {
            // Zero, including 0.00m, becomes null; null and every non-zero value pass through: 0m
            // gives null, 5.5m gives 5.5m.
            return dato == 0 ? (decimal?)null : dato;
        }

        public virtual string ToStringObject()
        {
            // Virtual; returns the phrase "el elemento" followed by ToString(), which derived
            // types may override.
            return $"el elemento {ToString()}";
        }
    }
}
