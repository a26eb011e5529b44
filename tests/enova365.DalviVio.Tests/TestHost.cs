using System;
using System.Runtime.CompilerServices;
using DalviVioHost;
using enova365.DalviVio.UI.Api;
using DalviVioService = enova365.DalviVio.UI.Api.DalviVio;
using enova365.DalviVio.UI.Models.Enova;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.App;

namespace enova365.DalviVio.Tests
{
    /// <summary>
    /// Starts each test behind the licence check: a fresh stand-in database, a DalviVio made without
    /// its constructor and given what the constructor sets after the check, and calls through the
    /// host's dispatch with the JSON body a user sends.
    /// </summary>
    internal static class TestHost
    {
        public static Session NewSession()
        {
            var database = BusApplication.Instance["test-" + Guid.NewGuid().ToString("N")];
            return database.Login(false, "Administrator", "").CreateSession(false, false);
        }

        public static DalviVioService Service(Session session)
        {
            var service = (DalviVioService)RuntimeHelpers.GetUninitializedObject(typeof(DalviVioService));
            typeof(DalviVioService).GetField("_session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(service, session);
            typeof(DalviVioService).GetField("_enovaConfig", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(service, new EnovaConfig(session));
            return service;
        }

        /// <summary>Calls the method published under the name with the JSON body.</summary>
        public static T Call<T>(this DalviVioService service, string method, string json = null) =>
            (T)DynamicApi.Invoke(service, DynamicApi.Find(typeof(IDalviVio), method), json);

        /// <summary>The JSON body of a list or batch call: the value as a string in "body".</summary>
        public static string Body(object value) => JsonConvert.SerializeObject(new { body = JsonConvert.SerializeObject(value) });

        /// <summary>Adds the row to the table and saves the session.</summary>
        public static T Add<T>(this Session session, Table table, T row) where T : Row
        {
            table.AddRow(row);
            session.Save();
            return row;
        }
    }
}
