/*
 * Pairs a filter name with the sequence of string values given for it.
 */
using System.Collections.Generic;

namespace QuataTix.Models.Helpers
{
    public class FilterModel
    {
        public string Name { get; set; }
        public IEnumerable<string> Values { get; set; }
    }
}
