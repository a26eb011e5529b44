// A small host to try the add-on from the command line. It logs into a stand-in database as
// Administrator, finds the IDalviVio method whose [DynamicApiMethod] name is METHOD, reads JSON as
// its argument, creates the service the add-on registers and calls it, printing the result as JSON
// or the error.
// Usage: dotnet run --project examples/DalviVioHost -- METHOD [JSON]
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using enova365.DalviVio.UI.Api;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Types.DynamicApi;

namespace DalviVioHost
{
    public static class DynamicApi
    {
        /// <summary>The method of the interface published under that name, or null.</summary>
        public static MethodInfo Find(Type api, string name) =>
            api.GetMethods().FirstOrDefault(m => m.GetCustomAttribute<DynamicApiMethodAttribute>()?.Name == name);

        /// <summary>Creates the service that the add-on registers as published for the interface.</summary>
        public static object CreateService(Type api, Session session)
        {
            var registration = api.Assembly.GetCustomAttributes<ServiceAttribute>().First(s => s.ServiceType == api && s.Published);
            return Call(() => Activator.CreateInstance(registration.ImplementationType, session));
        }

        /// <summary>Calls the method with the call's JSON body as its argument.</summary>
        public static object Invoke(object service, MethodInfo method, string json)
        {
            var args = method.GetParameters().Select(p => JsonConvert.DeserializeObject(json ?? "null", p.ParameterType)).ToArray();
            return Call(() => method.Invoke(service, args));
        }

        private static object Call(Func<object> call)
        {
            try { return call(); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: DalviVioHost METHOD [JSON]");
                return 2;
            }

            var method = DynamicApi.Find(typeof(IDalviVio), args[0]);
            if (method == null)
            {
                Console.Error.WriteLine($"Unknown method '{args[0]}'.");
                return 2;
            }

            var database = BusApplication.Instance[Environment.GetEnvironmentVariable("DALVIVIO_DATABASE") ?? "DalviVio"];
            using var login = database.Login(false, "Administrator", "");
            using var session = login.CreateSession(false, false);
            try
            {
                var service = DynamicApi.CreateService(typeof(IDalviVio), session);
                var result = DynamicApi.Invoke(service, method, args.Length > 1 ? args[1] : null);
                Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Error: {e.Message}");
                return 1;
            }
        }
    }
}
