/*
 * Event marker class whose only content is its event name constant.
 */
namespace Fenmetor.BribeTec.Common.Common
{
    public class UserLoggedOutEvent
    {
        public const string EventName = "UserLoggedOutEvent";
    }
}
