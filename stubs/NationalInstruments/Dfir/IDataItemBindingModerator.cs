// Stand-in for the host framework's moderator of a data item binding: carries the item's values to what it is bound to.
using System;

namespace NationalInstruments.Dfir
{
    public interface IDataItemBindingModerator
    {
        /// <summary>Whether the moderator takes values of <paramref name="clrType"/> wrapped as native data.</summary>
        bool SupportsNativeDataWrapper(Type clrType);
    }
}
