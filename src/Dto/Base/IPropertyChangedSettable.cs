/*
 * Declares how an object takes and later releases a PropertyChangedEventHandler handed in by its
 * caller.
 */
using System.ComponentModel;

namespace Ralrolio.Core.Application.Dto.Base
{
    public interface IPropertyChangedSettable
    {
        void SetPropertyChanged(PropertyChangedEventHandler propertyChanged);
        void UnsetPropertyChanged(PropertyChangedEventHandler propertyChanged);
    }
}
