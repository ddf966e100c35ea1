namespace Fenmetor.BribeTec.Common.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Generic implementation of virtualized data source.
    /// </summary>
    /// <typeparam name="T">Type of source data list items.</typeparam>
    public class VirtualizedDataSource<T>
    {
        /// <summary>
        /// User-defined function that fetches the next page of data.
        /// </summary>
        private readonly Func<Continuation, Task<IEnumerable<T>>> _fetchFuncAsync;

        /// <summary>
        /// Continuation token, used by the fetching function.
        /// </summary>
        private readonly Continuation _continuation;

        /// <summary>
        /// Indicates whether the end of sequence is reached.
        /// </summary>
        private bool _isEndReached;

        private int PageSize { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizedDataSource{T}"/> class.
        /// </summary>
        /// <param name="fetchFuncAsync">Function that returns requested page of data asynchronously.</param>
        /// <param name="pageSize">optional value of page size</param>
        public VirtualizedDataSource(Func<Continuation, Task<IEnumerable<T>>> fetchFuncAsync, int pageSize)
        {
            if (fetchFuncAsync == null)
            {
                throw new ArgumentNullException("fetchFuncAsync");
            }

            _fetchFuncAsync = fetchFuncAsync;
            PageSize = pageSize;

            _continuation = new Continuation(pageSize);
        }

        /// <summary>
        /// Gets a value indicating whether the end of sequence is reached.
        /// </summary>
        public bool IsEndReached
        {
            get
            {
                return _isEndReached;
            }
        }

        /// <summary>
        /// Loads more items.
        /// </summary>
        /// <returns>List of new items.</returns>
        public async Task<IEnumerable<T>> GetMoreAsync()
        {
            // Once the end is reached the fetch function is never called again and an empty
            // sequence is returned.
            if (_isEndReached)
            {
                return Enumerable.Empty<T>();
            }

            var dataPage = await _fetchFuncAsync(_continuation).ConfigureAwait(false);

            // A fetch function that reads the token takes over end detection: a null token after
            // the fetch means no further pages.
            if (_continuation.IsTokenUsed)
            {
                if (_continuation.Token == null)
                {
                    _isEndReached = true;
                }
            }
            else
            {
                // A fetch function that ignores the token is judged by page size instead: a short
                // page, e.g. 7 items with a page size of 20, ends the sequence.
                int? count = dataPage?.Count();
                int pageSize = PageSize;

                // A null page leaves count null, and a null comparison is false, so a null result
                // does not end the sequence.
                if (count < pageSize)
                {
                    _isEndReached = true;
                }
            }

            // Advanced after every fetch, even the last one, so the next call asks for the
            // following page.
            _continuation.NextPage++;
            return dataPage;
        }
    }
}
