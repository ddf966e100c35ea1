/*
 * Observable base object that gets a fresh GUID string Id when it is constructed, plus timestamps
 * and a version string.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using System;

    public class BaseDataObject : ObservableObject
    {
        public BaseDataObject()
        {
            Id = Guid.NewGuid().ToString();
        }

        public string Id { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public DateTimeOffset UpdatedAt { get; set; }

        public string AzureVersion { get; set; }
    }
}
