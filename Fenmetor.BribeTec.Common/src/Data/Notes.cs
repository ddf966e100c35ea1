/*
 * Holds a note for the location, a note for the client and a timestamp kept as a string.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class Notes
    {
        public string NoteToLocation { get; set; }

        public string NoteToClient { get; set; }
        
        public string TimeStamp { get; set; }
    }
}
