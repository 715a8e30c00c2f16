using System;
using jalneRo;

namespace WorkOrder.Model
{
    public class SearchModel
    {
        public WOSearchType SearchType { get; set; }
        public WORole Role { get; set; }
        public string? Keyword { get; set; }

        /// <summary>
        /// Two filter-parameter searches always match, whatever their keywords. Otherwise they
        /// match only when a keyword is present and both keywords are equal ordinally. Role is
        /// never compared.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is SearchModel m)
            {
                if (m.SearchType == WOSearchType.ByFilterParameter
                   && this.SearchType == WOSearchType.ByFilterParameter)
                    return true;

                if (!m.Keyword.IsEmpty() || !this.Keyword.IsEmpty())
                    return m.Keyword.Coalesce("").Equals(this.Keyword.Coalesce(""));
            }
            return false;
        }

        /// <summary>
        /// Filter-parameter searches match each other whatever their keywords, and keyword searches
        /// by keyword, so only a constant hash agrees with Equals for every pair.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
}
