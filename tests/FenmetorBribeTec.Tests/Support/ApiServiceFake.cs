using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;

namespace FenmetorBribeTec.Tests.Support
{
    /// <summary>
    /// An IApiService for tests that answers only the members a test hands it, by name, and counts
    /// the calls; any other member throws.
    /// </summary>
    public class ApiServiceFake : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public Dictionary<string, int> Calls { get; } = new Dictionary<string, int>();

        public static (IApiService Service, ApiServiceFake Fake) Create(Dictionary<string, Func<object[], object>> answers)
        {
            var service = Create<IApiService, ApiServiceFake>();
            var fake = (ApiServiceFake)(object)service;
            fake._answers = answers;
            return (service, fake);
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls[targetMethod.Name] = Calls.TryGetValue(targetMethod.Name, out var count) ? count + 1 : 1;
            if (_answers.TryGetValue(targetMethod.Name, out var answer))
            {
                return answer(args);
            }

            throw new NotSupportedException(targetMethod.Name);
        }
    }
}
