using System;
using System.Reflection;
using System.Threading.Tasks;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// An interface that does nothing: a finished task or the default value for every member.
    /// For services a view model needs handed in but a test does not exercise (INavigationStore,
    /// IConfiguration).
    /// </summary>
    public class NullObject : DispatchProxy
    {
        public static T Of<T>() where T : class => Create<T, NullObject>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var type = targetMethod.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                    .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }

            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
