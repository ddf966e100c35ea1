using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// One page of IT ticket workflow fields and the positions of its first and last field in the
    /// service's field list; EndingIndex is StartingIndex - 1 for an empty page.
    /// </summary>
    public class WorkflowViewData
    {
        public int StartingIndex { get; set; }

        public int EndingIndex { get; set; }

        public List<UiFieldMetadata> FieldsMetadata { get; set; }
    }
}
