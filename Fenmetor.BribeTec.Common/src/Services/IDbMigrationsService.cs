/*
 * Runs database migrations asynchronously and reports the outcome as a bool.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDbMigrationsService
    {
        Task<bool> ExecuteMigrations();
    }
}
