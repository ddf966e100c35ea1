using System;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// A named order for a list, offered in a sort picker (which shows Name).
    /// </summary>
    public class SortingRule<T>
    {
        public string Name { get; set; }

        public Comparison<T> Rule { get; set; }

        /// <summary>
        /// The order a list takes while the user has chosen none.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
