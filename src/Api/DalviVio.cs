/*
 * Holds the core of the service that the assembly attribute below registers under IDalviVio with
 * session scope and published. It contains the session and config fields, login by application
 * token, a connectivity check, and the contractor and contact-person endpoints. Login first
 * verifies the user name and password by opening and disposing a separate login on the same
 * database. Then, in the existing session, it finds the operator by name and that operator's
 * application token by name, and returns both. The contractor and contact endpoints follow the
 * shared pattern: deserialize body.body, call a static model method with the session, log any
 * failure and rethrow a plain Exception.
 */
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Body;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Authentication.Exceptions;
using Soneta.Business.Db;
using Soneta.Kasa;
using System;
using System.Collections.Generic;
using System.Linq;

[assembly: Service(typeof(enova365.DalviVio.UI.Api.IDalviVio), typeof(enova365.DalviVio.UI.Api.DalviVio), ServiceScope.Session, Published = true)]
namespace enova365.DalviVio.UI.Api
{
    public partial class DalviVio : IDalviVio
    {
        /// <summary>
        /// The session every call works in. It is set once in the constructor and, being readonly,
        /// never replaced.
        /// </summary>
        private readonly Session _session;
        /// <summary>
        /// Config built from the session in the constructor. Every error log and status log uses
        /// it, and some write calls pass it to the model.
        /// </summary>
        private readonly EnovaConfig _enovaConfig;

        public ApiAppToken Login(ApiLogin credentials)
        {
            Soneta.Business.App.Login login = null;
            Exception globalException = null;

            // Rejected before any login attempt and outside the try blocks, so a missing token
            // name is neither logged nor wrapped.
            if (string.IsNullOrEmpty(credentials.token_name))
            { throw new ExceptionWithoutStack("Nazwa tokenu aplikacyjnego jest wymagana."); }

            try
            {
                Soneta.Business.App.Database db = Soneta.Business.App.BusApplication.Instance[_session.Database.Name];

                // Checks the credentials by opening a second login on the database found by the
                // current session's database name. The login object is needed only for this check
                // and is disposed in the finally block.
                login = db.Login(false, credentials.username, credentials.password);
            }
            catch (AuthenticationIncorrectPasswordException ex) { globalException = ex; }
            catch (AuthenticationOperatorNotFoundException ex) { globalException = ex; }
            catch (Soneta.Types.CancelException ) { }
            catch(Exception ex) 
            {
                // Exceptions are stored rather than thrown so the login is disposed first. A
                // cancel, and any message beginning with the licence-conditions prefix, are
                // ignored, which lets the token lookup proceed.
                if (!ex.Message.StartsWith("Niespełnione warunki licencyjne programu")) { globalException= ex; }
            }
            finally
            {
                LoginDispose(login);
            }

            // Rethrows the stored credential error as is, which bypasses the error log below.
            // Throwing the variable restarts its stack trace at this line.
            if (globalException != null) throw globalException;

            try
            {
                // The operator is matched by ordinal, case-sensitive name comparison against the
                // operator table of the session's login.
                Soneta.Business.App.Operator? operatorObj = _session.Login.Operator.Table.OfType<Soneta.Business.App.Operator>()
                     .Where(o => o.Name == credentials.username)
                     .FirstOrDefault();

                BusinessModule businessModule = BusinessModule.GetInstance(_session);
                // The WgOperator index narrows tokens to this operator and to the Token type, then
                // the first one with the requested name is taken. If names repeat, the result is
                // whichever the index yields first.
                Soneta.Business.App.AppToken? appToken = businessModule.AppTokens.WgOperator[operatorObj, AppTokenType.Token]
                    .Where(appToken => appToken.Name == credentials.token_name)
                    .FirstOrDefault();

                // Thrown inside the try block, so a missing token is logged and rewrapped like any
                // other failure in this block.
                if (appToken == null) { throw new ExceptionWithoutStack($"Nie znaleziono tokenu aplikacyjnego o nazwie '{credentials.token_name}' dla operatora '{operatorObj}'."); }


                ApiAppToken a = new ApiAppToken(appToken);
                // The operator is attached separately after the token is wrapped, with null passed
                // as the second constructor argument.
                a.Operator = new ApiOperator(operatorObj, null);

                return a;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Disposal errors are swallowed so that a failure inside Login's finally block cannot
        /// replace the stored credential error or stop the token lookup.
        /// </summary>
        private void LoginDispose(Soneta.Business.App.Login login)
        {
            try
            {
                if (login != null) login.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Returns the constant OK. Reaching it means the service instance exists, so its
        /// constructor, including the licence check call, has completed.
        /// </summary>
        public string TestConnect()
        {
            try
            {
                return "OK";
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Paged contractor list: JSON parameters in, list plus the counter from the model out.
        /// </summary>
        public ApiListWithCount<ApiKontrahent> GetKontrahenci(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                List<ApiKontrahent> list = ApiKontrahent.GetKontrahenci(_session, parameters, out int counter);
                return new ApiListWithCount<ApiKontrahent>(list, counter);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }
        
        public ApiKontrahent GetKontrahent(int id)
        {
            try
            {
                return ApiKontrahent.GetKontrahent(_session, id);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// A write call: the config goes to the model, and the returned status message is logged to
        /// file on success.
        /// </summary>
        public OperationStatus InsertUpdateKontrahenci(ApiBody body)
        {
            try
            {
                var parameters = JsonConvert.DeserializeObject<List<ApiKontrahent>>(body.body);
                OperationStatus status = ApiKontrahent.InsertUpdateKontrahenci(_session, _enovaConfig, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Contact people come back as a bare list without a counter, through the model's generic
        /// GetList.
        /// </summary>
        public List<ApiKontaktOsoba> GetKontaktyOsoby(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiKontaktOsoba.GetList(_session, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public ApiKontaktOsoba GetKontaktOsoba(int id)
        {
            try
            {
                return ApiKontaktOsoba.Get(_session, id);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Contacts are deserialized as full objects and passed, with the config, to the model's
        /// InsertUpdate.
        /// </summary>
        public OperationStatus InsertUpdateKontaktyOsoby(ApiBody body)
        {
            try
            {
                var parameters = JsonConvert.DeserializeObject<List<ApiKontaktOsoba>>(body.body);
                OperationStatus status = ApiKontaktOsoba.InsertUpdate(_session, _enovaConfig, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus DeleteKontaktyOsoby(ApiBody body)
        {
            try
            {
                // Ids arrive as a JSON int array, so "[4]" passes a one-element array to the
                // model.
                var parameters = JsonConvert.DeserializeObject<int[]>(body.body);
                OperationStatus status = ApiKontaktOsoba.Delete(_session, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }
    }
}
