/*
 * Exposes trading-document operations of the session-scoped service. These cover reading lists and
 * single documents, producing printouts as Base64 strings, inserting, updating and deleting
 * documents and their positions, and changing a document's currency or position prices. Each
 * method only unwraps its request and hands the work, with the shared session, to static methods
 * of ApiDokumentHandlowy or ApiPozycjaDokHandlowego. Any failure is written to the error log
 * through the config built in the constructor, then rethrown as a plain Exception carrying only
 * the collected messages, so callers lose the original type and stack. Writing calls also log the
 * returned status message to file.
 */
using enova365.DalviVio.UI.Models.Api;
using enova365.DalviVio.UI.Models.Body;
using enova365.DalviVio.UI.Models.Enova;
using enova365.DalviVio.UI.Models.Tools;
using Newtonsoft.Json;
using Soneta.Business;
using Soneta.Business.Db;
using System;
using System.Collections.Generic;

namespace enova365.DalviVio.UI.Api
{
    public partial class DalviVio
    {
        /// <summary>
        /// Stores the session first because the licence check receives a context cloned from it.
        /// The config is built last, so if the check throws, no config exists. Since the
        /// constructor has no try block, that failure reaches the caller unlogged.
        /// </summary>
        public DalviVio(Session session)
        {
            _session = session;
            _licence.LicenceChecker.Check(Context.Empty.Clone(_session));
            _enovaConfig = new EnovaConfig(_session);
        }

        /// <summary>
        /// body.body holds a JSON array of filter parameters, and the model fills counter next to
        /// the list so both travel back in one object. A JSON literal null deserializes to a null
        /// list that is passed on unchanged.
        /// </summary>
        public ApiListWithCount<ApiDokumentHandlowy> GetDokHandlowe(ApiBody body)
        {
            try
            {
                List<ApiParameter> parameters = JsonConvert.DeserializeObject<List<ApiParameter>>(body.body);
                List<ApiDokumentHandlowy> list = ApiDokumentHandlowy.GetDokHandlowe(_session, parameters, out int counter);
                return new ApiListWithCount<ApiDokumentHandlowy>(list, counter);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Looks up one document by id. How an unknown id is handled is decided by the model, and
        /// anything it throws is logged and rewrapped here.
        /// </summary>
        public ApiDokumentHandlowy GetDokumentHandlowy(int id)
        {
            try
            {
                return ApiDokumentHandlowy.GetDokumentHandlowy(_session, id);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// The body arrives already typed, so no JSON step is needed, and the printout comes back
        /// as the Base64 string the model produces.
        /// </summary>
        public string GetDokumentHandlowyWydrukBase64(ApiBodyGetDokumentHandlowyWydrukBase64 body)
        {
            try
            {
                return ApiDokumentHandlowy.GetDokumentHandlowyWydrukBase64(_session, body);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        /// <summary>
        /// Same flow as the plain printout call, only with its own typed body passed straight
        /// through to the model.
        /// </summary>
        public string GetDokumentHandlowyWydrukByTemplateBase64(ApiBodyGetDokumentHandlowyWydrukByTemplateBase64 body)
        {
            try
            {
                return ApiDokumentHandlowy.GetDokumentHandlowyWydrukByTemplateBase64(_session, body);
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus InsertUpdateDokHandlowe(ApiBody body)
        {
            try
            {
                // Unlike the read calls, the document list is deserialized as full documents, and
                // the config object is passed down to the model as well.
                var parameters = JsonConvert.DeserializeObject<List<ApiDokumentHandlowy>>(body.body);
                OperationStatus status = ApiDokumentHandlowy.InsertUpdateDokHandlowe(_session, _enovaConfig, parameters);
                // The status message is logged only on the normal path. If the model throws, only
                // the error log entry is written.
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
        /// Typed body, no JSON step. The returned status is logged to file before it is returned.
        /// </summary>
        public OperationStatus UpdateDokumentHandlowyWaluta(ApiBodyUpdateDokumentHandlowyWaluta body)
        {
            try
            {
                OperationStatus status = ApiDokumentHandlowy.UpdateDokumentHandlowyWaluta(_session, body);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus SetPozycjeDokHanCenaFromFeature(ApiBodySetPozycjeDokHanCenaFromFeature body)
        {
            try
            {
                OperationStatus status = ApiDokumentHandlowy.SetPozycjeDokHanCenaFromFeature(_session, body);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus DeleteDokHandlowe(ApiBody body)
        {
            try
            {
                // The body is a JSON int array of record ids, so "[12, 15]" becomes a two-element
                // int[] handed to the model in that order.
                var parameters = JsonConvert.DeserializeObject<int[]>(body.body);
                OperationStatus status = ApiDokumentHandlowy.DeleteDokHandlowe(_session, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus InsertUpdatePozycjeDokHan(ApiBody body)
        {
            try
            {
                // Positions are deserialized as full position objects and go to the position
                // model, not the document model.
                var parameters = JsonConvert.DeserializeObject<List<ApiPozycjaDokHandlowego>>(body.body);
                OperationStatus status = ApiPozycjaDokHandlowego.InsertUpdatePozycjeDokHan(_session, parameters);
                ToolsModel.SaveLogToFile(status.Msg, _enovaConfig);
                return status;
            }
            catch (Exception ex)
            {
                ToolsModel.SaveErrorLog(ex, _enovaConfig);
                throw new Exception(ToolsModel.GetExceptionErrors(ex));
            }
        }

        public OperationStatus DeletePozycjeDokHan(ApiBody body)
        {
            try
            {
                // Position ids arrive as a JSON int array, just like document ids in the document
                // delete call.
                var parameters = JsonConvert.DeserializeObject<int[]>(body.body);
                OperationStatus status = ApiPozycjaDokHandlowego.DeletePozycjeDokHan(_session, parameters);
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
