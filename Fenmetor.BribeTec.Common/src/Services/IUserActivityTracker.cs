/*
 * Starts, continues and stops activity tracking, separately toggles input tracking, and reports
 * whether tracking is running or should run.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface IUserActivityTracker
    {
        bool IsTrackingUserActivity { get; }
        bool ShouldTrackUserActivity { get; }
        void StartTrackingUserActivity();
        void ContinueTrackingUserActivity();
        void StopTrackingUserActivity();
        void StartTrackingUserInput();
        void StopTrackingUserInput();
    }
}
