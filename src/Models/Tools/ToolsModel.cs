/*
 * Shared helpers for the add-on: logging errors to a daily file, parsing strings into platform
 * value types with defaults for empty input, and turning API filter parameters into queries.
 * GetCondition builds a database RowCondition from the parameters that are not clear-value ones.
 * GetWithClearParameters filters already loaded objects in memory by normalized text, and
 * GetWithExtraParameters applies skip and take paging and materializes the result. All three use a
 * caller-supplied callback that maps API property names to property paths. The file also holds a
 * licence warranty lookup, reflection-based nested property reading and a row rights check.
 */
using System;
using enova365.DalviVio.UI.Models.Enova;
using System.IO;
using Soneta.Types;
using enova365.DalviVio.UI.Models.Api;
using Newtonsoft.Json.Linq;
using Soneta.Business;
using Soneta.Business.App;
using Soneta.Business.Db;
using System.Linq;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;
using Soneta.Business.Licence;
using enova365.DalviVio.UI._licence;
using Microsoft.Extensions.DependencyInjection;

namespace enova365.DalviVio.UI.Models.Tools
{
	/// <summary>
	/// GetExceptionErrors leaves out the stack trace for this type, so its text reads as a plain
	/// message, as in ValidateBodyDelete.
	/// </summary>
	public class ExceptionWithoutStack : Exception
	{
		public ExceptionWithoutStack(string message) : base(message)
		{
		}
	}

	public class OperationStatus
	{
		/// <summary>
		/// InsertedIds is copied into an array, and stays null when no list is given.
		/// </summary>
		public OperationStatus(bool status, string msg, List<int> insertedIds = null)
		{
			this.Status = status;
			this.Msg = msg;
			this.InsertedIds = insertedIds?.ToArray();
		}

		public bool Status { get; set; }

		public string Msg { get; set; }

		public int[] InsertedIds { get; set; }

	}

	public static class ToolsModel
	{
		/// <summary>
		/// Maps an API property name to a property path. A null or empty result makes the parameter
		/// be skipped. A non-null enumType makes the value be converted to that enum first.
		/// </summary>
		public delegate string GetPropertyNameDelegate(string property, out Type enumType);

		#region Public

		/// <summary>
		/// Recursive. For an outer exception with one inner, the result is "outer", then "INNER:
		/// inner" with the inner's stack, and then the outer's own stack, each on a new line.
		/// </summary>
		public static string GetExceptionErrors(Exception e)
		{
			string msg = e.Message;

			if (e.InnerException != null)
			{
				msg += $"{Environment.NewLine}INNER: {GetExceptionErrors(e.InnerException)}";
			}

			if (e.StackTrace != null && !(e is ExceptionWithoutStack))
			{
				msg += $"{Environment.NewLine}STACK: {e.StackTrace}";
			}

			return msg;
		}

		public static void SaveErrorLog(Exception e, EnovaConfig enovaConfig)
		{
			SaveLogToFile(GetExceptionErrors(e), enovaConfig);
		}

		/// <summary>
		/// Returns null on success, and also when LogiDirPath is empty, which turns logging off. It
		/// returns an IOException message only after every attempt has failed. Other exception
		/// types are not caught.
		/// </summary>
		public static string SaveLogToFile(string text, EnovaConfig enovaConfig)
		{

			if (string.IsNullOrEmpty(enovaConfig.LogiDirPath))
			{
				return null;
			}

			var year = DateTime.Now.Year.ToString("0000");
			var month = DateTime.Now.Month.ToString("00");
			var day = DateTime.Now.Day.ToString("00");
			// One file per day, e.g. 5 March 2024 gives "enova365.DalviVio.Log-20240305.txt".
			var date = $"{year}{month}{day}";

			//adding date & time
			var prefixText = "" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";

			var maxNumOfTry = 3;
			var timeout = 500; //in ms

			// With three attempts and 500 ms pauses, a file locked throughout fails after about
			// one second of waiting. The file is opened in append mode and closed after each line.
			for (int i = 1; i <= maxNumOfTry; i++)
			{
				try
				{
					using (StreamWriter writer = new StreamWriter(enovaConfig.LogiDirPath + "/enova365.DalviVio.Log-" + date + ".txt", true))
					{
						writer.WriteLine(prefixText + text);
					}
					return null;
				}
				catch (IOException x)
				{
					if (i >= maxNumOfTry)
					{
						return x.Message;
					}

					System.Threading.Thread.Sleep(timeout);
				}
			}
			return null;
		}


		/// <summary>
		/// For example, "123-456 78" becomes "12345678"; null stays null.
		/// </summary>
		public static string ClearNip(string nip)
		{
			return nip?.Replace("-", "").Replace(" ", "");
		}

		/// <summary>
		/// Parsing uses the current culture; null or unparseable text gives Date.Empty instead of
		/// throwing.
		/// </summary>
		public static Date ParseStringToDate(string text)
		{
			if (!DateTime.TryParse(text, out var parsedDateTime))
			{
				return Date.Empty;
			}

			return new Date(parsedDateTime);
		}

		public static Time ParseIntToTime(int? minutes)
		{
			if (!minutes.HasValue)
			{
				return Time.Empty;
			}

			return new Time(minutes.Value);
		}

		/// <summary>
		/// In this and the ParseStringTo* helpers below, only null or empty text gets the default.
		/// Any other text goes to the type's own Parse, so malformed input is not caught here.
		/// </summary>
		public static FromTo ParseStringToFromTo(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return FromTo.Empty;
			}

			return FromTo.Parse(text);
		}

		public static Fraction ParseStringToFraction(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Fraction.Zero;
			}

			return Soneta.Types.Fraction.Parse(text);
		}

		public static Currency ParseStringToCurrency(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Currency.Empty;
			}

			text = text.Replace(".", ","); // jeżeli jest format 1000.00, powinno być 1000,00

			return Currency.Parse(text);
		}

		public static Soneta.Types.Percent ParseStringToPercent(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Percent.Zero;
			}

			return Soneta.Types.Percent.Parse(text);
		}

		public static Soneta.Types.DoubleCy ParseStringToDoubleCy(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return DoubleCy.Zero;
			}

			return Soneta.Types.DoubleCy.Parse(text);
		}

		public static Soneta.Types.YearMonth ParseStringToYearMonth(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Soneta.Types.YearMonth.Empty;
			}

			return Soneta.Types.YearMonth.Parse(text);
		}

		public static Soneta.Types.TimeSec ParseStringToTimeSec(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Soneta.Types.TimeSec.Empty;
			}

			return Soneta.Types.TimeSec.Parse(text);
		}

		public static Soneta.Types.Amount ParseStringToAmount(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return Soneta.Types.Amount.Empty;
			}

			return Soneta.Types.Amount.Parse(text);
		}

		/// <summary>
		/// TryParse leaves 0 on failure, so "abc", null, an overflowing number and "0" all return
		/// 0. The long and double versions below behave the same way.
		/// </summary>
		public static int ParseStringToInt(string text)
		{
			int.TryParse(text, out int parsedInt);

			return parsedInt;
		}

		public static long ParseStringToLong(string text)
		{
			long.TryParse(text, out long parsedLong);

			return parsedLong;
		}

		public static double ParseStringToDouble(string text)
		{
			double.TryParse(text, out double parsedDouble);

			return parsedDouble;
		}

		/// <summary>
		/// Clear-value parameters are left to GetWithClearParameters. Each group starts from
		/// RowCondition.Empty, so OR parameters A and B with AND parameter C give (Empty | A | B)
		/// &amp; (Empty &amp; C). A parameter that yields no condition is added as
		/// RowCondition.Empty.
		/// </summary>
		public static RowCondition GetCondition(List<ApiParameter> parameters, GetPropertyNameDelegate getPropertyNameCallback)
		{
			RowCondition orCond = RowCondition.Empty;
			RowCondition andCond = RowCondition.Empty;

			if (parameters != null)
			{
				List<ApiParameter> conditionParameters = parameters.Where(p => p.is_clear_value == false).ToList();

				List<ApiParameter> orParameters = conditionParameters.Where(p => p.is_or_logic).ToList();
				List<ApiParameter> andParameters = conditionParameters.Where(p => !p.is_or_logic).ToList();

				foreach (ApiParameter parameter in orParameters)
				{
					orCond = orCond | (getParameterCond(parameter, getPropertyNameCallback) ?? RowCondition.Empty);
				}

				foreach (ApiParameter parameter in andParameters)
				{
					andCond = andCond & (getParameterCond(parameter, getPropertyNameCallback) ?? RowCondition.Empty);
				}
			}

			return orCond & andCond;
		}

		/// <summary>
		/// Scalar relations require a value that is not an array; "IN" requires a JArray. Any other
		/// pairing, or a property the callback does not map, returns null.
		/// </summary>
		private static RowCondition getParameterCond(ApiParameter parameter, GetPropertyNameDelegate getPropertyNameCallback)
		{
			var propertyName = getPropertyNameCallback(parameter.property, out Type enumType);

			if (string.IsNullOrEmpty(propertyName))
			{
				return null;
			}

			var singleRelations = new string[] { "=", "!=", ">", "<", ">=", "<=", "LIKE" };

			if (singleRelations.Contains(parameter.relation) && !(parameter.value is JArray))
			{
				object sqlValue = parameter.value;

				// An enum property takes a numeric string such as "2" as 2 and then casts it to
				// the enum. Enum.ToObject throws ArgumentException for a value that is neither a
				// string nor an integral number.
				if (enumType != null)
				{
					if (parameter.value is string valueString)
					{
						sqlValue = ToolsModel.ParseStringToInt(valueString);
					}

					sqlValue = Enum.ToObject(enumType, sqlValue);
				}
				else if (parameter.is_parse_to_int && parameter.value is string parameterInput)
				{

					// For example, "12 345" is normalized to "12345" and parsed as 12345; text
					// that cannot be parsed becomes 0.
					sqlValue = ToolsModel.ParseStringToInt(GetClearInput(parameterInput));
				}

				if (parameter.relation == "=")
				{
					return new Soneta.Business.FieldCondition.Equal(propertyName, sqlValue);
				}
				if (parameter.relation == "!=")
				{
					return new Soneta.Business.FieldCondition.NotEqual(propertyName, sqlValue);
				}
				if (parameter.relation == ">")
				{
					return new Soneta.Business.FieldCondition.Greater(propertyName, sqlValue);
				}
				if (parameter.relation == "<")
				{
					return new Soneta.Business.FieldCondition.Less(propertyName, sqlValue);
				}
				if (parameter.relation == ">=")
				{
					return new Soneta.Business.FieldCondition.GreaterEqual(propertyName, sqlValue);
				}
				if (parameter.relation == "<=")
				{
					return new Soneta.Business.FieldCondition.LessEqual(propertyName, sqlValue);
				}
				if (parameter.relation == "LIKE")
				{
					// The value is passed as text, so wildcard characters are whatever the caller
					// sent.
					return new Soneta.Business.FieldCondition.Like(propertyName, sqlValue != null ? $"{sqlValue}" : null);
				}

			}

			if (parameter.relation == "IN" && parameter.value is JArray)
			{
				// Each JSON element is converted to a string before it is compared.
				var array = (parameter.value as JArray).ToObject<string[]>();

				return new Soneta.Business.FieldCondition.In(propertyName, array);
			}

			return null;
		}

		/// <summary>
		/// Filters run lazily, when the result is enumerated. Values read from each object are
		/// normalized with GetClearInput but compared with value_cleared as given, so value_cleared
		/// must already be normalized to match. An object passes the OR group if any OR parameter
		/// matches. Relations other than "=" and "LIKE" never match inside the OR group and add no
		/// filter in the AND group.
		/// </summary>
		public static IEnumerable<T> GetWithClearParameters<T>(IEnumerable<T> query, List<ApiParameter> parameters, GetPropertyNameDelegate getPropertyNameCallback)
		{
			List<ApiParameter> clearParameters = parameters?.Where(p => p.is_clear_value).ToList();

			if (clearParameters?.Count > 0)
			{
				List<ApiParameter> orParameters = clearParameters.Where(p => p.is_or_logic).ToList();
				List<ApiParameter> andParameters = clearParameters.Where(p => !p.is_or_logic).ToList();

				if (orParameters.Count > 0)
				{
					query = query.Where(i =>
					{
						foreach (ApiParameter parameter in orParameters)
						{
							var propertyName = getPropertyNameCallback(parameter.property, out Type enumType);

							if (parameter.relation == "=" && GetClearInput(ToolsModel.GetNestedPropertyValue(i, propertyName)) == parameter.value_cleared.ToString())
							{
								return true;
							}
							else if (parameter.relation == "LIKE" && GetClearInput(ToolsModel.GetNestedPropertyValue(i, propertyName)).Contains(parameter.value_cleared.ToString()))
							{
								return true;
							}
						}

						return false;
					});
				}

				// Each Where captures its own parameter and propertyName, because foreach gives a
				// new variable on every pass.
				foreach (ApiParameter parameter in andParameters)
				{
					var propertyName = getPropertyNameCallback(parameter.property, out Type enumType);

					if (parameter.relation == "=")
					{
						query = query.Where(i => GetClearInput(ToolsModel.GetNestedPropertyValue(i, propertyName)) == parameter.value_cleared.ToString());
					}
					else if (parameter.relation == "LIKE")
					{
						query = query.Where(i => GetClearInput(ToolsModel.GetNestedPropertyValue(i, propertyName)).Contains(parameter.value_cleared.ToString()));
					}
				}
			}

			return query;
		}

		/// <summary>
		/// Only the first "skip" and first "take" parameters count, and skip is applied before
		/// take. For example, skip "20" with take "10" returns items 21 to 30. A value that cannot
		/// be parsed becomes 0, so a bad take returns an empty list. ToList runs any deferred
		/// filters.
		/// </summary>
		public static List<T> GetWithExtraParameters<T>(IEnumerable<T> query, List<ApiParameter> parameters, GetPropertyNameDelegate getPropertyNameCallback)
		{
			var skipParameter = parameters?.Where(p => p.property == "skip" && p.value != null).FirstOrDefault();
			if (skipParameter != null)
			{
				int skip = ToolsModel.ParseStringToInt(skipParameter.value.ToString());
				query = query.Skip(skip);
			}

			var takeParameter = parameters?.Where(p => p.property == "take" && p.value != null).FirstOrDefault();
			if (takeParameter != null)
			{
				int take = ToolsModel.ParseStringToInt(takeParameter.value.ToString());
				query = query.Take(take);
			}

			return query.ToList();
		}

		/// <summary>
		/// Matches the installed licence by the current login's serial number, then finds the
		/// add-on entry by LicenceChecker's DllName and Company. Returns Date.Empty when either
		/// lookup finds nothing.
		/// </summary>
		public static Date GetLicencjaGwarancja(Context context)
		{
			var licencjaRow = context.Login.GetRequiredService<ILicenceRowManager>()
			                         .GetInstalledLicences(context.Login.Database)
			                         .Where(l => l.NumerSeryjny == context.Login.GetLicenceData().SerialNumber)
			                         .FirstOrDefault();

			if (licencjaRow == null)
			{
				return Soneta.Types.Date.Empty;
			}

			var dodatek = (licencjaRow as LicencjaRow).GetAddinsLicences(context.Login.Database)
			                                        .Cast<DodatekRow>()
			                                        .Where(d => d.Nazwa == LicenceChecker.DllName && d.Producent == LicenceChecker.Company)
			                                        .FirstOrDefault();

			return dodatek?.Gwarancja ?? Soneta.Types.Date.Empty;
		}

		/// <summary>
		/// SingleOrDefault throws when two loaded assemblies share the name; the catch turns that
		/// into null, just like no match.
		/// </summary>
		public static Assembly GetAssemblyByName(string name)
		{
			Assembly returnedAssembly = null;

			try
			{
				returnedAssembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(assembly => assembly.GetName().Name == name);
			}
			catch
			{
				returnedAssembly = null;
			}

			return returnedAssembly;
		}

		public static void ValidateBodyDelete(int[] ids)
		{
			if (ids == null || ids.Length == 0)
			{
				throw new ExceptionWithoutStack("Pole 'ids' jest wymagane.");
			}
		}

		public static string GetDllVersion()
		{
			return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
		}

		/// <summary>
		/// Follows a dotted path: "A.B" returns obj.A.B. A null value or a missing property at any
		/// step returns null.
		/// </summary>
		public static object GetNestedPropertyValue(object obj, string propertyPath)
		{
			if (obj == null || string.IsNullOrEmpty(propertyPath))
			{
				return null;
			}

			var properties = propertyPath.Split('.');
			foreach (var property in properties)
			{
				if (obj == null)
				{
					return null;
				}

				var objType = obj.GetType();
				PropertyInfo propertyInfo = null;
				object[] index = null;

				// A FeatureCollection is matched by its simple type name. It is read through its
				// string indexer with the path segment as the key.
				if (objType.Name == "FeatureCollection")
				{
					propertyInfo = objType.GetProperty("Item", new Type[] { typeof(string) });
					index = new object[] { property };
				}
				else
				{
					propertyInfo = objType.GetProperty(property);
				}

				if (propertyInfo == null)
				{
					return null;
				}

				obj = propertyInfo.GetValue(obj, index);
			}

			return obj;
		}

		public static string GetClearInput(object input)
		{
			// Spaces and hyphens are removed and the text lower-cased, e.g. "AB-12 3" becomes
			// "ab123"; a null value reads as empty text.
			return Regex.Replace(input?.ToString() ?? string.Empty, @"[ -]", "").ToLower();
		}

		/// <summary>
		/// Looks up the Entitle whose name equals the login user name, then the right stored for
		/// this row and that entitle. No stored right gives false; any value other than Deny gives
		/// true.
		/// </summary>
		public static bool IsRight(IRightsSource row)
		{
			var entitle = row.Session.GetBusiness().Entitles.OfType<Entitle>().Where(e => e.Name == row.Session.Login.UserName).FirstOrDefault();
			var right = row.Session.GetBusiness().Rights.WgSource[row, entitle].FirstOrDefault();

			if (right == null)
			{
				return false;
			}

			return right.AccessRight != RightValueType.Deny;
		}

		#endregion
	}
}
