/*
 * Read and utility operations of the same service class cover goods, group prices, exchange rates,
 * operators, feature definitions, dictionary items, settings, files and attachments. A further
 * call forwards an action to an external library. List endpoints deserialize a JSON parameter list
 * from body.body and pass it with the shared session to a static model method, and the paged ones
 * also return the counter the model reports. Every method except SystemInfo follows the same error
 * path: log through the shared config, then rethrow a plain Exception holding only the gathered
 * messages. Attachment inserts and deletes log the returned status to file, while the external
 * action returns its status without that step.
 */
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;
using Soneta.Business;
using System;
using System.Collections.Generic;
using Soneta.Business.Db;

namespace enova365.DalviVio.UI.Api
{
    public partial class DalviVio
    {
        /// <summary>
        /// Pairs the goods list with the counter the model writes to its out parameter, so a client
        /// gets both in one response object.
        /// </summary>
        public ApiListWithCount<ApiTowar> GetTowary(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                List<ApiTowar> list = ApiTowar.GetTowary(_session, parameters, out int counter);
                return new ApiListWithCount<ApiTowar>(list, counter);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Single goods item by id. A failure in the model is logged and rewrapped, like every
        /// other wrapped call here.
        /// </summary>
        public ApiTowar GetTowar(int id)
        {
            try
            {
                return ApiTowar.GetTowar(_session, id);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Returns a bare list with no counter, unlike the goods and exchange-rate lists.
        /// </summary>
        public List<ApiCenaGrupowa> GetCenyGrupowe(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiCenaGrupowa.GetCenyGrupowe(_session, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Exchange rates use the same paged shape as goods: JSON parameters in, list plus counter
        /// out.
        /// </summary>
        public ApiListWithCount<ApiKursWaluty> GetKursyWalut(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                List<ApiKursWaluty> list = ApiKursWaluty.GetKursyWalut(_session, parameters, out int counter);
                return new ApiListWithCount<ApiKursWaluty>(list, counter);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Builds one pipe-separated line such as "DBName: X | DBVersion: Y | Driver: ... |
        /// UserName: ... | ServerVersion: ... | DllVersion: v. Z". It has no try block, so any
        /// failure reading the module or the session properties reaches the caller unlogged and
        /// unwrapped.
        /// </summary>
        public string SystemInfo()
        {
            BusinessModule bModule = BusinessModule.GetInstance(_session);
            // The database version is read from the business module's system info table under
            // SysInfoIdentifier.DBVersion. The server version in the same line comes separately
            // from the session's database.
            string DBVersion = bModule.SystemInfos[SysInfoIdentifier.DBVersion];
            return $"DBName: {_session.Database.Name} | DBVersion: {DBVersion} | Driver: {_session.Database.Driver} | UserName: {_session.Login.UserName} | ServerVersion: {_session.Database.ServerVersion} | DllVersion: v. {ToolsModel.GetDllVersion()}";
        }

        /// <summary>
        /// Operators are returned as a bare list without a counter.
        /// </summary>
        public List<ApiOperator> GetOperators(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiOperator.GetOperators(_session, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public List<ApiFeatureValue> GetFeatureDefinitions(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiFeatureValue.GetFeatureDefinitions(_session, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public List<ApiDictionaryItem> GetDictionaryItems(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiDictionaryItem.GetDictionaryItems(_session, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Settings are the only read in this file that also passes the config object to the model,
        /// along with the parameters.
        /// </summary>
        public ApiService GetUstawienia(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                return ApiService.GetUstawienia(_session, _enovaConfig, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// File content comes back as a string from the model, and the typed body is passed through
        /// with no JSON step.
        /// </summary>
        public string GetPlik(ApiBodyGetPlik body)
        {
            try
            {
                return ApiService.GetPlik(_session, body);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Same shape as the file call, but routed to the attachment read of the service model.
        /// </summary>
        public string GetAttachment(ApiBodyGetAttachment body)
        {
            try
            {
                return ApiService.GetAttachment(_session, body);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus InsertAttachment(ApiBodyInsertAttachment body)
        {
            try
            {
                // The status message is written to the log file only after the model returns. A
                // thrown exception skips it and goes to the error log instead.
                OperationStatus status = ApiService.InsertAttachment(_session, body);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus DeleteAttachments(ApiBody body)
        {
            try
            {
                // Attachment ids arrive as a JSON int array, so "[3, 7]" yields two ids.
                var parameters = JsonConvert.DeserializeObject<int[]>(body.body);
                OperationStatus status = ApiService.DeleteAttachments(_session, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus InvokeExternalDllAction(ApiBody body)
        {
            try
            {
                // The body text is a single JSON object, not a list. Unlike the other writing
                // calls, its status is returned without being written to the log file.
                ApiBodyInvokeExternalDllAction parameters = JsonConvert.DeserializeObject<ApiBodyInvokeExternalDllAction>(body.body);
                return ApiService.InvokeExternalDllAction(_session, _enovaConfig, parameters);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }
    }
}
