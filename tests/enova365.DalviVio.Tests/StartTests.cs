/*
 * Checks the DalviVio service's start-up and general calls: the licence refusal on construction,
 * the connection test, the system description, login by application token and the log folder
 * setting. Each test opens its own session through TestHost, builds the service without running
 * its constructor and calls published methods by name with JSON bodies, the way the host
 * dispatches them.
 */
using System;
using System.IO;
using System.Linq;
using enova365.DalviVio.UI._config;
using enova365.DalviVio.UI.Api;
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Enova;
using Soneta.Business.App;
using Soneta.Business.Authentication.Exceptions;
using Soneta.Business.Db;
using Soneta.Config;
using Xunit;

namespace enova365.DalviVio.Tests
{
    public class StartTests
    {
        [Fact]
        public void Constructor_IsRefusedByTheLicenceCheck()
        {
            using var session = TestHost.NewSession();

            // Building the service directly runs its constructor, and with it the licence check,
            // so the test expects it to throw.
            var e = Assert.ThrowsAny<Exception>(() => new DalviVio.UI.Api.DalviVio(session));

            Assert.StartsWith("Niespełnione warunki licencyjne programu", e.Message);
        }

        [Fact]
        public void TestConnect_ReturnsOk()
        {
            using var session = TestHost.NewSession();

            Assert.Equal("OK", TestHost.Service(session).Call<string>("TestConnect"));
        }

        [Fact]
        public void SystemInfo_DescribesTheDatabaseAndTheAddOn()
        {
            using var session = TestHost.NewSession();
            // The version is set first so that the expected text below can spell out the DBVersion
            // value.
            session.Database.Version = "2612.1";

            var info = TestHost.Service(session).Call<string>("SystemInfo");

            // Only the text before the first '+' is compared, so whatever follows it is left
            // unchecked.
            Assert.Equal($"DBName: {session.Database.Name} | DBVersion: 2612.1 | Driver: InMemory | UserName: Administrator | ServerVersion: 1.0 | DllVersion: v. 1.0.0", info.Split('+')[0]);
        }

        [Fact]
        public void Login_GivesTheOperatorsTokenByName_AndRefusesWrongCredentials()
        {
            using var session = TestHost.NewSession();
            var bm = BusinessModule.GetInstance(session);
            var admin = bm.Operators.ByName["Administrator"];
            var other = session.Add(bm.Operators, new Operator { Name = "Jan", Nazwa = "Jan Nowak", Kod = "JN", Password = "x" });
            // The token named DalviVio belongs to Administrator, and the one named Other belongs
            // to Jan. That is why logging in as Administrator with token_name Other fails further
            // down.
            var token = session.Add(bm.AppTokens, new AppToken { Operator = admin, Type = AppTokenType.Token, Name = "DalviVio" });
            session.Add(bm.AppTokens, new AppToken { Operator = other, Type = AppTokenType.Token, Name = "Other" });
            var service = TestHost.Service(session);

            // The password is empty, as in the login that TestHost.NewSession uses for
            // Administrator.
            var result = service.Call<ApiAppToken>("Login", "{\"username\": \"Administrator\", \"password\": \"\", \"token_name\": \"DalviVio\"}");

            Assert.Equal(token.Token.ToString(), result.Token);
            Assert.Equal(admin.ID, result.Operator.id);
            Assert.Equal("Administrator", result.Operator.nazwa);
            Assert.Throws<AuthenticationIncorrectPasswordException>(() => service.Call<ApiAppToken>("Login", "{\"username\": \"Administrator\", \"password\": \"bad\", \"token_name\": \"DalviVio\"}"));
            Assert.Throws<AuthenticationOperatorNotFoundException>(() => service.Call<ApiAppToken>("Login", "{\"username\": \"Nobody\", \"password\": \"\", \"token_name\": \"DalviVio\"}"));
            // An empty token_name is refused before any token lookup, with its own message.
            Assert.Equal("Nazwa tokenu aplikacyjnego jest wymagana.", Assert.ThrowsAny<Exception>(() => service.Call<ApiAppToken>("Login", "{\"username\": \"Administrator\", \"password\": \"\", \"token_name\": \"\"}")).Message);
            Assert.StartsWith("Nie znaleziono tokenu aplikacyjnego o nazwie 'Other'", Assert.ThrowsAny<Exception>(() => service.Call<ApiAppToken>("Login", "{\"username\": \"Administrator\", \"password\": \"\", \"token_name\": \"Other\"}")).Message);
        }

        [Fact]
        public void LogiDirPath_IsSavedInTheConfiguration_AndErrorsGoToThatDaysLogFile()
        {
            using var session = TestHost.NewSession();
            // Each run gets a new folder, so it never reads a log file left behind by another run.
            var folder = Path.Combine(Path.GetTempPath(), "dalvivio-log-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // With nothing saved yet, LogiDirPath reads as an empty string.
            Assert.Equal("", new EnovaConfig(session).LogiDirPath);

            _configDalviVio.SetValue(session, _configDalviVio.prefix + "LogiDirPath", folder, AttributeType.String);

            Assert.Equal(folder, new EnovaConfig(session).LogiDirPath);
            var service = TestHost.Service(session);
            // The body is not valid JSON, so GetKontrahenci fails and the error is written to the
            // configured folder.
            var e = Assert.ThrowsAny<Exception>(() => service.Call<object>("GetKontrahenci", "{\"body\": \"not json\"}"));
            var log = File.ReadAllText(Path.Combine(folder, $"enova365.DalviVio.Log-{DateTime.Now:yyyyMMdd}.txt"));
            // Only the first line of the message is searched for in the log.
            Assert.Contains(e.Message.Split(Environment.NewLine)[0], log);
        }
    }
}
