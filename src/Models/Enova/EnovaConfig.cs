/*
 * Reads the add-on's two settings once, when constructed, from the session's configuration store
 * through _configDalviVio.GetValue. Each setting falls back to an empty string when it is not
 * stored, and callers can only read it afterwards.
 */
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using enova365.DalviVio.UI._config;

namespace enova365.DalviVio.UI.Models.Enova
{
	public class EnovaConfig
	{
		public EnovaConfig(Session session)
		{
			LogiDirPath = _configDalviVio.GetValue(session, _configDalviVio.prefix + "LogiDirPath", string.Empty);
			ZewnetrzneDll = _configDalviVio.GetValue(session, _configDalviVio.prefix + "ZewnetrzneDll", string.Empty);
		}

		public string LogiDirPath { get; private set; }

		/// <summary>
		/// The DLLs whose methods InvokeExternalDllAction may call, separated by ';'.
		/// </summary>
		public string ZewnetrzneDll { get; private set; }
	}
}
