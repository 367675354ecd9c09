// Stand-in for the host framework's HashCodeHelper: combines hash codes, in order or order-invariantly.
using System.Collections;

namespace NationalInstruments.Core
{
    public static class HashCodeHelper
    {
        public static int CombineHashCodes(this int hashCode, int other) => unchecked(hashCode * 31 + other);

        /// <summary>Combines the hash codes of the items of <paramref name="items"/> in order.</summary>
        public static int CombineHashCodes(this int hashCode, IEnumerable items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    hashCode = CombineHashCodes(hashCode, item?.GetHashCode() ?? 0);
                }
            }
            return hashCode;
        }

        public static int CombineHashCodesOrderInvariant(this int hashCode, int other) => unchecked(hashCode + other * 486187739);

        /// <summary>Combines the hash codes of the items of <paramref name="items"/> whatever their order.</summary>
        public static int CombineHashCodesOrderInvariant(this int hashCode, IEnumerable items)
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    hashCode = CombineHashCodesOrderInvariant(hashCode, item?.GetHashCode() ?? 0);
                }
            }
            return hashCode;
        }
    }
}
