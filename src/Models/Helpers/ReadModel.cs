/*
 * Request shape holding a sequence of FilterModel entries, each a name with values.
 */
using System.Collections.Generic;

namespace QuataTix.Models.Helpers
{
    public class ReadModel
    {
        public IEnumerable<FilterModel> Filters { get; set; }
    }
}
