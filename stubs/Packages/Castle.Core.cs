// Stand-in for a member of Castle.Core 4: the public IsNullOrEmpty extension of
// Castle.Core.Internal, which Castle.Core 5 (the version Abp needs here) no longer offers.
using System.Collections;

namespace Castle.Core.Internal
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty(this IEnumerable @this)
        {
            return @this == null || !@this.GetEnumerator().MoveNext();
        }
    }
}
