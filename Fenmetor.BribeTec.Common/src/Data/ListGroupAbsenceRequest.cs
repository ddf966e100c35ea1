/*
 * List group whose items are absence requests, passing its names to ListGroup.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public class ListGroupAbsenceRequest : ListGroup<AbsenceRequest>
    {
        public ListGroupAbsenceRequest(string name, string shortName) : base(name, shortName)
        {
        }
    }
}
