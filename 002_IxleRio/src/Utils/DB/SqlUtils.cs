/*
 * Static helpers for working with SQL Server through ADO.NET: clamping dates to the smalldatetime
 * range, running commands asynchronously, reading typed columns from a SqlDataReader, and running
 * report queries that retry on certain errors. The reader getters all go through GetOrdinal and
 * IsValidField, so a missing column, a closed reader or a DBNull value gives a default instead of
 * an exception. The report methods each build one SqlCommand with CreateSqlCommand and reuse it
 * across attempts. Only the error numbers in IsLogShippingException lead to a retry, and
 * NeedToRetry paces and limits those retries. The asynchronous pair needs the connection string to
 * pass through PrepareConnectionStringForAsyncCommand first, and the default callback closes the
 * connection when the command ends.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

namespace IxleRio.Utils.DB {
	/// <summary>
	/// Salq utils
	/// </summary>
	public static class SqlUtils {
		/// <summary>
		/// Validate datetime without errors SqlDateTime smalldatetime SQLDateTime overflow
		/// </summary>
		/// <param name="val"></param>
		/// <param name="throwException"></param>
		/// <returns></returns>
		public static DateTime ValidateSmallDateTime(DateTime val, bool throwException) {
			// The bounds are inclusive: a value equal to MinSmallDateTime or MaxSmallDateTime is
			// returned unchanged. With throwException false, 1899-12-31 comes back as 1900-01-01
			// and 2080-01-01 as 2079-06-06; with throwException true the same inputs raise
			// ArgumentException.
			if (throwException == true) {
				if (val < MinSmallDateTime) {
					throw new ArgumentException("The DateTime '" + val + "' is lower the min value '" + MinSmallDateTime + "'");
				} else if (val > MaxSmallDateTime) {
					throw new ArgumentException("The DateTime '" + val + "' is bigger the max value '" + MaxSmallDateTime + "'");
				}
			} else {
				if (val < MinSmallDateTime) {
					return MinSmallDateTime;
				} else if (val > MaxSmallDateTime) {
					return MaxSmallDateTime;
				}
			}
			return val;
		}

		/// <summary>
		/// The minimum value for Microsoft SQL Server
		/// </summary>
		public static readonly DateTime MinSmallDateTime = new DateTime(1900, 1, 1);

		/// <summary>
		/// The maximum value for Microsoft SQL Server
		/// </summary>
		public static readonly DateTime MaxSmallDateTime = new DateTime(2079, 6, 6);

		/// <summary>
		/// Prepare the connection string for an async execution
		/// </summary>
		/// <param name="connectionString">The connection string</param>
		/// <returns>The connection string</returns>
		public static string PrepareConnectionStringForAsyncCommand(string connectionString) {
			// An empty string is rejected here the same way as null, both as
			// ArgumentNullException.
			if (String.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException("connectionString");
			}
			// The search ignores case and matches the key anywhere, so a string that already names
			// the key is returned untouched, whatever value it gives. For example "Server=a"
			// becomes "Server=a;Asynchronous Processing=true;", while "Server=a;" gets only the
			// key appended.
			if (connectionString.IndexOf("Asynchronous Processing", StringComparison.OrdinalIgnoreCase) == -1) {
				if (connectionString.EndsWith(";", StringComparison.OrdinalIgnoreCase) == false) {
					connectionString += ";";
				}
				connectionString += "Asynchronous Processing=true;";
			}
			return connectionString;
		}

		/// <summary>
		/// Execute a sql command asynchroniously. 
		/// </summary>
		/// <param name="command">The command to be executed</param>
		/// <returns></returns>
		/// <remarks>If you use this method you MUST prepare the connecion string with help of the PrepareConnectionStringForAsyncCommand</remarks>
		public static IAsyncResult AsyncExecuteNonQueryCommand(SqlCommand command) {
			// Uses the cached delegate below, so the default ending step calls EndExecuteNonQuery
			// and then closes the command's connection.
			return SqlUtils.AsyncExecuteNonQueryCommand(command, SqlUtils.AsyncExecuteNonQueryHandleCallback_AsyncCallback);
		}

		/// <summary>
		/// One delegate instance is shared by every call, so each call to the one-argument overload
		/// passes the same object.
		/// </summary>
		private readonly static AsyncCallback AsyncExecuteNonQueryHandleCallback_AsyncCallback = new AsyncCallback(SqlUtils.AsyncExecuteNonQueryHandleCallback);
		/// <summary>
		/// Execute a sql command asynchroniously. 
		/// </summary>
		/// <param name="command">The command to be executed</param>
		/// <param name="asyncCallback">The ending function</param>
		/// <returns></returns>
		/// <remarks>If you use this method you MUST prepare the connecion string with help of the PrepareConnectionStringForAsyncCommand</remarks>
		public static IAsyncResult AsyncExecuteNonQueryCommand(SqlCommand command, AsyncCallback asyncCallback) {
			// Both arguments are checked before anything starts, so a null argument fails
			// synchronously and never reaches the callback.
			if (command == null) {
				throw new ArgumentNullException("command");
			}
			if (asyncCallback == null) {
				throw new ArgumentNullException("asyncCallback");
			}
			// The command itself is passed as the async state, and that is how
			// AsyncExecuteNonQueryHandleCallback finds the command to end and the connection to
			// close. A custom callback receives the same state.
			return command.BeginExecuteNonQuery(asyncCallback, command);
		}
		/// <summary>
		/// Used as an asynchronous execution ending method. 
		/// SqlCommand will be passed as parameter. 
		/// Close the corresponding connection.
		/// </summary>
		/// <param name="result"></param>
		public static void AsyncExecuteNonQueryHandleCallback(IAsyncResult result) {
			// If the state is not a SqlCommand the method does nothing, so it neither ends the
			// operation nor closes a connection.
			SqlCommand command = result.AsyncState as SqlCommand;
			if (command != null) {
				try {
					// The affected-row count is discarded, and any exception from ending the
					// command is swallowed, so the caller never sees a failure from this path.
					command.EndExecuteNonQuery(result);
				} catch {
				} finally {
					try {
						// The close runs whether or not ending the command failed; its own errors,
						// including a null Connection, are swallowed as well.
						command.Connection.Close();
					} catch {
					}
				}
			}
		}
		#region GetOrdinal
		/// <summary>
		/// Get the column index by column name
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="name"></param>
		/// <returns>Column index or -1</returns>
		public static int GetOrdinal(SqlDataReader reader, string name) {
			// A null reader, a null name or a closed reader gives -1, and so does an exception
			// from the reader's own lookup, such as an unknown column name. Every typed getter
			// treats -1 as not valid and returns its default.
			try {
				if (reader != null && name != null && !reader.IsClosed) {
					return reader.GetOrdinal(name);
				}
			} catch {
			}
			return -1;
		}
		#endregion
		#region IsDBNull
		/// <summary>
		/// Returns false only when the column exists and holds a non-null value. A missing column,
		/// a null or closed reader, or a DBNull value all give true.
		/// </summary>
		public static bool IsDBNull(SqlDataReader reader, string columnName) {
			try {
				if (reader != null && columnName != null && !reader.IsClosed) {
					int ordinal = SqlUtils.GetOrdinal(reader, columnName);
					if (SqlUtils.IsValidField(reader, ordinal)) {
						// IsValidField already rejects DBNull, so when this line runs the reader's
						// answer is always false.
						return reader.IsDBNull(ordinal);
					}
				}
			} catch {
			}
			return true;
		}
		#endregion
		#region IsValidField
		/// <summary>
		/// Determines whether the ordinar is in correct range and not null.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="ordinal">The ordinal.</param>
		/// <returns>true or false</returns>
		private static bool IsValidField(SqlDataReader reader, int ordinal) {
			// The checks short-circuit in order, so IsDBNull runs only for an ordinal inside
			// 0..FieldCount-1 on an open reader. The reader itself is not null-checked: a null
			// reader with a non-negative ordinal throws at IsClosed, while the -1 that GetOrdinal
			// returns for a null reader stops at the first test.
			return (ordinal >= 0 && reader.IsClosed == false && ordinal < reader.FieldCount && !reader.IsDBNull(ordinal));
		}
		#endregion
		#region String
		/// <summary>
		/// A missing, out-of-range or DBNull column gives null, not an empty string.
		/// </summary>
		public static string GetString(SqlDataReader reader, int idx) {
			return SqlUtils.GetString(reader, idx, null);
		}
		public static string GetString(SqlDataReader reader, string columnName) {
			return SqlUtils.GetString(reader, SqlUtils.GetOrdinal(reader, columnName), null);
		}
		public static string GetString(SqlDataReader reader, string columnName, string defaultValue) {
			return SqlUtils.GetString(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		/// <summary>
		/// The value is read with the reader's typed GetString, so a non-character column still
		/// throws, as the reader does for any type mismatch; only absent and null values fall back
		/// to the default.
		/// </summary>
		public static string GetString(SqlDataReader reader, int idx, string defaultValue) {
			if (SqlUtils.IsValidField(reader, idx)) {
				return reader.GetString(idx);
			}
			return defaultValue;
		}
		#endregion
		#region Int32
		/// <summary>
		/// Like every name-based overload in this class, this resolves the name with GetOrdinal and
		/// delegates to the index form, which returns the default for -1.
		/// </summary>
		public static int GetInt32(SqlDataReader reader, string columnName) {
			return SqlUtils.GetInt32(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static int GetInt32(SqlDataReader reader, string columnName, int defaultValue) {
			return SqlUtils.GetInt32(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static int GetInt32(SqlDataReader reader, int idx) {
			// With no default given, a missing or DBNull integer reads as 0, so callers cannot
			// tell it apart from a stored zero; GetNullableInt32 keeps that difference.
			return SqlUtils.GetInt32(reader, idx, 0);
		}
		public static int GetInt32(SqlDataReader reader, int idx, int defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetInt32(idx);
			}
			return defaultValue;
		}
		#endregion
		#region Nullable Int32
		/// <summary>
		/// Returns null instead of a default when the column is missing or DBNull, and the stored
		/// value otherwise.
		/// </summary>
		public static Nullable<int> GetNullableInt32(SqlDataReader reader, string columnName) {
			return SqlUtils.GetNullableInt32(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static Nullable<int> GetNullableInt32(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx)) {
				return reader.GetInt32(idx);
			}
			return null;
		}

		/// <summary>
		/// Same rule as GetNullableInt32 but reads a 16-bit column with GetInt16; a column of
		/// another integer width throws from the reader.
		/// </summary>
		public static Nullable<Int16> GetNullableInt16(SqlDataReader reader, string columnName) {
			return GetNullableInt16(reader, SqlUtils.GetOrdinal(reader, columnName));
		}

		public static Nullable<Int16> GetNullableInt16(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx))
				return reader.GetInt16(idx);
			return null;
		}

		#endregion
		#region Int64
		public static long GetInt64(SqlDataReader reader, string columnName) {
			return SqlUtils.GetInt64(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static long GetInt64(SqlDataReader reader, string columnName, long defaultValue) {
			return SqlUtils.GetInt64(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static long GetInt64(SqlDataReader reader, int idx) {
			// The default is 0, as in the other numeric overloads without an explicit default.
			return SqlUtils.GetInt64(reader, idx, 0);
		}
		public static long GetInt64(SqlDataReader reader, int idx, long defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetInt64(idx);
			}
			return defaultValue;
		}
		#endregion
		#region Decimal
		public static decimal GetDecimal(SqlDataReader reader, string columnName) {
			return SqlUtils.GetDecimal(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static decimal GetDecimal(SqlDataReader reader, string columnName, decimal defaultValue) {
			return SqlUtils.GetDecimal(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static decimal GetDecimal(SqlDataReader reader, int idx) {
			return SqlUtils.GetDecimal(reader, idx, 0);
		}
		public static decimal GetDecimal(SqlDataReader reader, int idx, decimal defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetDecimal(idx);
			}
			return defaultValue;
		}
		#endregion
		#region Double
		public static double GetDouble(SqlDataReader reader, string columnName) {
			return SqlUtils.GetDouble(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
        public static double GetDouble(SqlDataReader reader, string columnName, double defaultValue) {
			return SqlUtils.GetDouble(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static double GetDouble(SqlDataReader reader, int idx) {
			return SqlUtils.GetDouble(reader, idx, 0);
		}
		public static double GetDouble(SqlDataReader reader, int idx, double defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetDouble(idx);
			}
			return defaultValue;
		}
		#endregion
		#region Float
		public static float GetFloat(SqlDataReader reader, string columnName) {
			return SqlUtils.GetFloat(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
        public static float GetFloat(SqlDataReader reader, string columnName, float defaultValue) {
			return SqlUtils.GetFloat(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static float GetFloat(SqlDataReader reader, int idx) {
			return SqlUtils.GetFloat(reader, idx, 0);
		}
		public static float GetFloat(SqlDataReader reader, int idx, float defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetFloat(idx);
			}
			return defaultValue;
		}
		/// <summary>
		/// The reader's GetFloat expects a single-precision column; a SQL float column usually
		/// needs GetDouble instead.
		/// </summary>
		public static float? GetNullableFloat(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx))
				return reader.GetFloat(idx);
			return null;
		}
		#endregion
		#region Byte
		public static byte GetByte(SqlDataReader reader, string columnName) {
			return SqlUtils.GetByte(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static byte GetByte(SqlDataReader reader, string columnName, byte defaultValue) {
			return SqlUtils.GetByte(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static byte GetByte(SqlDataReader reader, int idx) {
			return GetByte(reader, idx, 0);
		}
		public static byte GetByte(SqlDataReader reader, int idx, byte defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetByte(idx);
			}
			return defaultValue;
		}
		/// <summary>
		/// DBNull, a missing column or a closed reader gives null rather than the 0 that GetByte
		/// would return.
		/// </summary>
		public static byte? GetNullableByte(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx)) {
				return reader.GetByte(idx);
			}
			return null;
		}
		#endregion
		#region Int16
		public static Int16 GetInt16(SqlDataReader reader, string columnName) {
			return SqlUtils.GetInt16(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static Int16 GetInt16(SqlDataReader reader, string columnName, Int16 defaultValue) {
			return SqlUtils.GetInt16(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static Int16 GetInt16(SqlDataReader reader, int idx) {
			return GetInt16(reader, idx, 0);
		}
		public static Int16 GetInt16(SqlDataReader reader, int idx, Int16 defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetInt16(idx);
			}
			return defaultValue;
		}
		#endregion
		#region DateTime
		public static DateTime GetDateTime(SqlDataReader reader, string columnName) {
			return SqlUtils.GetDateTime(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static DateTime GetDateTime(SqlDataReader reader, string columnName, DateTime defaultValue) {
			return SqlUtils.GetDateTime(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static DateTime GetDateTime(SqlDataReader reader, int idx) {
			// The default here is DateTime.MinValue, which falls outside SqlUtils' smalldatetime
			// range, so passing it to ValidateSmallDateTime clamps it to 1900-01-01 or throws.
			return SqlUtils.GetDateTime(reader, idx, DateTime.MinValue);
		}
		public static DateTime GetDateTime(SqlDataReader reader, int idx, DateTime defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetDateTime(idx);
			}
			return defaultValue;
		}
		#region Nullable DateTime
		public static DateTime? GetNullableDateTime(SqlDataReader reader, string columnName) {
			return SqlUtils.GetNullableDateTime(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static DateTime? GetNullableDateTime(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx)) {
				return reader.GetDateTime(idx);
			}
			return null;
		}
		#endregion
		#endregion
		#region Boolean
		public static bool GetBoolean(SqlDataReader reader, string columnName) {
			return SqlUtils.GetBoolean(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		public static bool GetBoolean(SqlDataReader reader, string columnName, bool defaultValue) {
			return SqlUtils.GetBoolean(reader, SqlUtils.GetOrdinal(reader, columnName), defaultValue);
		}
		public static bool GetBoolean(SqlDataReader reader, int idx) {
			// Unlike the numeric getters, the default for a missing or DBNull boolean is true, not
			// false.
			return SqlUtils.GetBoolean(reader, idx, true);
		}
		public static bool GetBoolean(SqlDataReader reader, int idx, bool defaultValue) {
			if (IsValidField(reader, idx)) {
				return reader.GetBoolean(idx);
			}
			return defaultValue;
		}

		public static Boolean? GetNullableBoolean(SqlDataReader reader, string columnName) {
			return GetNullableBoolean(reader, SqlUtils.GetOrdinal(reader, columnName));
		}

		public static Boolean? GetNullableBoolean(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx))
				return reader.GetBoolean(idx);
			return null;
		}
		#endregion
		#region Guid

		public static Guid GetGuid(SqlDataReader reader, string columnName) {
			return SqlUtils.GetGuid(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		/// <summary>
		/// Reads the raw value so that both uniqueidentifier columns and character columns holding
		/// a GUID text work; a missing or DBNull column gives Guid.Empty.
		/// </summary>
		public static Guid GetGuid(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx)) {
				object val = reader.GetValue(idx);
				if (val is Guid) {
					return (Guid)val;
				} else if (val is string) {
					// The Guid constructor parses the text and throws FormatException for text
					// that is not a valid GUID.
					return new Guid((string)val);
				}
				// Any other column type, such as binary, is reported by its runtime type name
				// rather than converted.
				throw new ApplicationException("Unable convert type '" + val.GetType().ToString() + "' to Guid");
			}
			return Guid.Empty;
		}
		public static Guid? GetNullableGuid(SqlDataReader reader, string columnName) {
			return SqlUtils.GetNullableGuid(reader, SqlUtils.GetOrdinal(reader, columnName));
		}
		/// <summary>
		/// Same conversion rules as GetGuid, but an absent or DBNull value gives null instead of
		/// Guid.Empty.
		/// </summary>
		public static Guid? GetNullableGuid(SqlDataReader reader, int idx) {
			if (IsValidField(reader, idx)) {
				object val = reader.GetValue(idx);
				if (val is Guid) {
					return ((Guid)val);
				} else if (val is string) {
					return new Guid((string)val);
				}
				throw new ApplicationException("Unable convert type '" + val.GetType().ToString() + "' to guid");
			}
			return null;
		}
		#endregion

		#region ExecuteReaderForReports

		/// <summary>
		/// Upper limit on the time from the first attempt during which a retryable error still
		/// leads to another try.
		/// </summary>
		private readonly static TimeSpan MaxWaitTimeForLogShippingErrors = TimeSpan.FromMinutes(3);
		/// <summary>
		/// Pause in milliseconds before each retry. Because the limit is checked before each pause,
		/// attempts that fail at once are retried at about 0, 10, up to 170 seconds, which gives at
		/// most 18 retries.
		/// </summary>
		private readonly static int WaitTimeForLogShippingErrors = 10 * 1000 /*10 seconds*/;

		public static SqlDataReader ExecuteReaderForReports(string connectionString, CommandType commandType, string commandText) {
			// Passing null as the params array is allowed, because CreateSqlCommand skips a null
			// parameter array.
			return ExecuteReaderForReports(connectionString, commandType, commandText, null);
		}

		/// <summary>
		/// Text and connection string are checked first; an empty value of either fails as
		/// ArgumentNullException before any connection is made.
		/// </summary>
		public static SqlDataReader ExecuteReaderForReports(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
			if (String.IsNullOrEmpty(commandText)) {
				throw new ArgumentNullException("commandText");
			}
			if (String.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException("connectionString");
			}

			// The same command, with its parameters added once, is reused on every attempt; only
			// its Connection changes.
			using (SqlCommand command = SqlUtils.CreateSqlCommand(commandType, commandText, commandParameters)) {
				DateTime startTime = DateTime.Now;
				SqlConnection conn = null;

				// The loop ends only by returning a result or by rethrowing. Each pass opens a new
				// connection, and NeedToRetry decides whether a SqlException leads to another
				// pass.
				for (int attempt = 0; ; ) {
					try {
						conn = new SqlConnection(connectionString);
						conn.Open();
						command.Connection = conn;
						// CloseConnection ties the connection to the reader: the caller owns the
						// returned reader and must close or dispose it to release the connection,
						// which this method leaves open on success.
						return command.ExecuteReader(CommandBehavior.CloseConnection);
					} catch (SqlException logShipException) {
						// The failed connection is closed and cleared before the retry decision,
						// so the next pass starts with a new connection.
						if (conn != null) {
							conn.Close();
							conn = null;
						}

						// Test the exception and isn't available, if it the logshipping exception need to redo the request
						bool isLogShippingException;
						if (NeedToRetry(logShipException, startTime, out isLogShippingException)) {
							attempt++;
						} else {
							throw;
						}
					} catch {
						// Errors other than SqlException are never retried; the connection is
						// closed and the original exception is rethrown.
						if (conn != null) {
							conn.Close();
						}
						throw;
					}
				}
			}
		}

		public static DataSet ExecuteDatasetForReports(string connectionString, CommandType commandType, string commandText) {
			return ExecuteDatasetForReports(connectionString, commandType, commandText, null);
		}

		/// <summary>
		/// Same checks and retry loop as ExecuteReaderForReports, but the results are buffered into
		/// a DataSet, so the caller holds no open connection.
		/// </summary>
		public static DataSet ExecuteDatasetForReports(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
			if (String.IsNullOrEmpty(commandText)) {
				throw new ArgumentNullException("commandText");
			}
			if (String.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException("connectionString");
			}

			using (SqlCommand command = SqlUtils.CreateSqlCommand(commandType, commandText, commandParameters)) {
				DateTime startTime = DateTime.Now;
				SqlConnection conn = null;

				for (int attempt = 0; ; ) {
					try {
						conn = new SqlConnection(connectionString);
						conn.Open();

						command.Connection = conn;
						// Fill loads every result set of the command into the DataSet before it is
						// returned.
						using (SqlDataAdapter da = new SqlDataAdapter(command)) {
							DataSet set = new DataSet();
							da.Fill(set);
							return set;
						}
					} catch (SqlException logShipException) {
						if (conn != null) {
							conn.Close();
							conn = null;
						}

						// Test the exception and isn't available, if it the logshipping exception need to redo the request
						bool isLogShippingException;
						if (NeedToRetry(logShipException, startTime, out isLogShippingException)) {
							attempt++;
						} else {
							throw;
						}
					} finally {
						// Runs after success and after a non-retryable error. After a retryable
						// SqlException conn is already null, so the next attempt is not affected.
						if (conn != null) {
							conn.Close();
						}
					}
				}
			}
		}
		#endregion

		#region ExecuteNonQueryForReports
		public static int ExecuteNonQueryForReports(string connectionString, CommandType commandType, string commandText) {
			return ExecuteNonQueryForReports(connectionString, commandType, commandText, null);
		}

		/// <summary>
		/// Same validation and retry rules as the other report methods; the return value is the
		/// affected-row count from ExecuteNonQuery.
		/// </summary>
		public static int ExecuteNonQueryForReports(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters) {
			if (String.IsNullOrEmpty(commandText)) {
				throw new ArgumentNullException("commandText");
			}
			if (String.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException("connectionString");
			}

			using (SqlCommand command = SqlUtils.CreateSqlCommand(commandType, commandText, commandParameters)) {
				DateTime startTime = DateTime.Now;
				SqlConnection conn = null;

				for (int attempt = 0; ; ) {
					try {
						conn = new SqlConnection(connectionString);
						conn.Open();
						command.Connection = conn;
						// The finally block below closes the connection after the count is
						// returned and after any error.
						return command.ExecuteNonQuery();
					} catch (SqlException logShipException) {
						if (conn != null) {
							conn.Close();
							conn = null;
						}

						// Test the exception and isn't available, if it the logshipping exception need to redo the request
						bool isLogShippingException;
						if (NeedToRetry(logShipException, startTime, out isLogShippingException)) {
							attempt++;
						} else {
							throw;
						}
					} finally {
						if (conn != null) {
							conn.Close();
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Builds the command without a connection; the callers set Connection on each attempt.
		/// </summary>
		private static SqlCommand CreateSqlCommand(CommandType commandType, string commandText, SqlParameter[] commandParameters) {
			SqlCommand command = new SqlCommand();
			command.CommandType = commandType;
			command.CommandText = commandText;
			if ((commandParameters != null) && (commandParameters.Length > 0)) {
				for (int i = 0; i < commandParameters.Length; i++) {
					SqlParameter param = commandParameters[i];
					if (param != null) {
						// A null Value on an input parameter would leave it without a value, so it
						// is set to DBNull.Value to send SQL NULL. The caller's parameter objects
						// are changed in place, and output or return-value parameters are left as
						// given.
						if (param.Direction == ParameterDirection.InputOutput || param.Direction == ParameterDirection.Input) {
							if (param.Value == null) {
								param.Value = DBNull.Value;
							}
						}
						// A null entry in the array is skipped, and a parameter that already
						// belongs to another command's collection makes Add throw.
						command.Parameters.Add(param);
					}
				}
			}
			return command;
		}

		/// <summary>
		/// Returns true only for an error number listed in IsLogShippingException while the time
		/// since startTime is under the limit. The out flag is true for any such error, even when
		/// the time is up and the result is false.
		/// </summary>
		private static bool NeedToRetry(SqlException exc, DateTime startTime, out bool isLogShippingException) {
			if (IsLogShippingException(exc)) {
				isLogShippingException = true;

				// The elapsed time is measured with local DateTime.Now, the same clock the callers
				// use for startTime.
				if (DateTime.Now - startTime < MaxWaitTimeForLogShippingErrors) {
					// Blocks the calling thread for the whole pause before it reports that a retry
					// is due.
					Thread.Sleep(WaitTimeForLogShippingErrors);
					return true;
				}
			} else {
				isLogShippingException = false;
			}

			return false;
		}
		/// <summary>
		/// A null exception and any number not listed give false, so that error goes straight back
		/// to the caller.
		/// </summary>
		private static bool IsLogShippingException(SqlException exc) {
			if (exc != null) {
				switch (exc.Number) {
					// The empty case falls through, so this number returns true together with the
					// two below.
					case 4060: //Cannot open database requested by the login. The login failed.

					case 10054: //An existing connection was forcibly closed by the remote host
					case 927:   //Database 'xxxxx' cannot be opened. It is in the middle of a restore.
						return true;
				}
			}

			return false;
		}
	}
}
