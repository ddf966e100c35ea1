namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A person present at a booking; the booking's host is the first one flagged IsHost.
    /// </summary>
    public class Visitor
    {
        public bool IsHost { get; set; }

        public string Name { get; set; }
    }
}
