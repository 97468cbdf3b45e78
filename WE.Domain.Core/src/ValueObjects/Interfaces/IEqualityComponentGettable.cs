/*
 * Declares one method that returns the values used as equality components; the values may be null.
 */
using System.Collections.Generic;

namespace WE.Domain.Core.ValueObjects.Interfaces
{
    public interface IEqualityComponentGettable
    {
        IEnumerable<object?> GetEqualityComponents();
    }
}
