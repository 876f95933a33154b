/*
 * Stores .NET objects in a SQLite file through Microsoft.Data.Sqlite. Tables are built from a
 * type's public read/write properties and public fields, rows are inserted from instances, and
 * rows are read back into new instances, with members matched to columns by position. A cache,
 * _tables, maps each table name to its column names and primary key index. It is filled from
 * sqlite_master when the file opens and kept in step by the create and erase methods, and several
 * methods answer false or nothing for names it lacks. Non-primitive value types and value-type
 * arrays travel as BinaryFormatter blobs, and a table may carry one extra large blob column that
 * is streamed by primary key. FastInvoke compiles member getters and setters, and
 * PrimaryKeyAttribute marks the key member.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.IO;
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;

namespace LORRAVIA.IO
{
	/// <summary>
	/// Built only through open_at, which opens the connection and loads the table cache before
	/// returning; each instance owns one non-pooled connection.
	/// </summary>
	public sealed class Database : IDisposable
	{
		/// <summary>
		/// Always appended as the last column, after the member columns, so positional
		/// member-to-column mapping never reaches it.
		/// </summary>
		private const string BigBlobColumnName = "__big_blob__";
		/// <summary>
		/// Primitive tables with no given column name get this prefix plus "1", that is "item1".
		/// </summary>
		private const string DefaultColumnPrefix = "item";

		/// <summary>
		/// Used by _init_table_names to cut a stored create statement into table name, column list
		/// and column definitions.
		/// </summary>
		public readonly char[] TableNameSplitter = {'[', ']'};
		public readonly char[] ColumnsNameListSplitter = {'(', ')'};
		public readonly char[] CommaSplitter = {','};
		public readonly char[] SpaceSplitter = {' '};

		public static void log(string message)
		{
			Serilog.Log.Logger.Information("Database: " + message);
		}

		/// <summary>
		/// Reads the first 16 bytes into a 17-byte buffer, so a shorter file just leaves zeros,
		/// then looks for the ASCII text "SQLite format"; a null or missing path gives false
		/// without opening anything.
		/// </summary>
		public static bool is_valid_database(string path)
		{
			if (path == null) return false;
			if (!File.Exists(path)) return false;

			byte[] sig = new byte[17];
			using(FileStream reader = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				reader.Read(sig, 0, 16);

			return System.Text.Encoding.ASCII.GetString(sig).Contains("SQLite format");
		}

		/// <summary>
		/// The constructor only prepares the connection (deleting the file first when overwrite is
		/// true); _open then opens it and loads the table cache.
		/// </summary>
		public static Database open_at(string path, bool overwrite)
		{
			log("Attempt to open.");
			Database db = new Database(path, overwrite);
			db._open();
			log("Opened.");
			return db;
		}

		/// <summary>
		/// The connection must be open before the sqlite_master query in _init_table_names can run.
		/// </summary>
		private void _open()
		{
			_connection.Open();

			_init_table_names();
		}

		/// <summary>
		/// The target is opened with overwrite, so any existing file at path is deleted first;
		/// disposing it after the copy closes that file.
		/// </summary>
		public void backup(string path)
		{
			using (Database dumpTo = open_at(path, true))
				_connection.BackupDatabase(dumpTo._connection);
		}
		
		/// <summary>
		/// VACUUM rebuilds the whole file, dropping free pages, so it can take as long as a full
		/// copy.
		/// </summary>
		public void optimize_for_file_size()
		{
			log("Attempt optimize for file size.");

			using(SqliteCommand vacuum = _connection.CreateCommand())
			{
				vacuum.CommandText = "vacuum";
				vacuum.ExecuteNonQuery();
			}

			log("Optimized for file size finished.");
		}

		private Database(string path, bool overwrite)
		{
			// A null path becomes an empty string so the file checks below receive a string.
			path = path ?? "";

			if (overwrite && File.Exists(path))
				File.Delete(path);

			// The file is opened read-only when FileExtension.exists_and_is_readonly is true for
			// the path; otherwise it is opened for writing and created if absent.
			SqliteOpenMode mode = SqliteOpenMode.ReadWriteCreate;
			if (FileExtension.exists_and_is_readonly(path))
				mode = SqliteOpenMode.ReadOnly;

			_connection = new SqliteConnection(new SqliteConnectionStringBuilder()
			{
				DataSource = path,
				Mode = mode,
				// Closing the connection closes the file: the archiver copies over it after a save.
				Pooling = false
			}.ToString());

			// Stays empty until _open runs _init_table_names.
			_tables = new Dictionary<string, (string[] names, int primary_key_index)>();
		}

		/// <summary>
		/// Parses each stored create statement. Example: "create table [Items] (Id integer primary
		/// key,Name text not null)" splits on brackets into "create table ", "Items" and the column
		/// part, whose text inside the parentheses splits on commas into two definitions. The first
		/// word of each gives "id" and "name", and the primary key index is 0. The name must be
		/// bracketed, as every table created here is.
		/// </summary>
		private void _init_table_names()
		{
			string query = @"select sql from sqlite_master where type = 'table' order by 1";
			SqliteCommand command = _connection.CreateCommand();
			command.CommandText = query;
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					// Lowercased so the "create table" and "primary key" tests match any case;
					// this also makes the cached column names lowercase.
					string creationCommand = reader.GetString(0).ToLower();
					if (creationCommand.StartsWith("create table"))
					{
						string[] parts = creationCommand.Split(TableNameSplitter, StringSplitOptions.RemoveEmptyEntries);

						// The table name is cut from the original text instead, so it keeps the
						// case used when the table was created.
						string name = reader.GetString(0).Split(TableNameSplitter, StringSplitOptions.RemoveEmptyEntries)[1];
						string columns = parts[2];
                        string[] column_definitions = columns.Split(ColumnsNameListSplitter)[1]
                            .Split(CommaSplitter, StringSplitOptions.RemoveEmptyEntries);

                        string[] column_names = column_definitions
                            .Select(column => column.Split(SpaceSplitter, StringSplitOptions.RemoveEmptyEntries))
                            .Select(column => column.First())
                            .ToArray();

                        // Index of the first definition containing "primary key", or -1 when none
                        // does.
                        int primary_key_index = column_definitions.Select((column, i) => new Tuple<int, string>(i, column))
                                                   .FirstOrDefault(t => t.Item2.Contains("primary key"))?.Item1 ?? -1;

                        _tables[name] = (column_names, primary_key_index);
					}
				}
			}
		}

		/// <summary>
		/// Creates a table with no big blob column and logs the outcome; for primitive types the
		/// cache is not consulted, so an existing name goes straight to SQLite.
		/// </summary>
		public bool create_table<TableType>(string table_name, params string[] column_names)
		{
			log($"Creating table '{table_name}'.");

			bool ok = _create_table<TableType>(table_name, false, column_names);

			log($"Table creation for '{table_name}' {(ok ? "succeeded" : "failed")}.");

			return ok;
		}

		/// <summary>
		/// Primitive types and string get a single column named by the first given name, or
		/// "item1"; any other type gets one column per column member.
		/// </summary>
		public bool _create_table<TableType>(string table_name, bool with_blob_stream, params string[] column_names)
		{
			if (_is_database_primitive(typeof(TableType)))
				return _create_table_with_primitive_type<TableType>(table_name, with_blob_stream, column_names.ElementAtOrDefault(0) ?? DefaultColumnPrefix + "1");
			else
				return _create_table_with_complex_type<TableType>(table_name, with_blob_stream, column_names);
		}

		/// <summary>
		/// Example: TableType int with no names gives "create table [ids] (item1 integer not null)"
		/// and caches ["item1"] with primary key index -1.
		/// </summary>
		private bool _create_table_with_primitive_type<PrimitiveType>(string table_name, bool with_blob_stream, string column_name)
		{
			SqliteCommand command = _connection.CreateCommand();

			string sqlType = _db_type_to_db_string(typeof(PrimitiveType));
			const string BigBlobSql = ", __big_blob__ " + "blob";
			command.CommandText = "create table [" + table_name + "] (" + column_name + " " + sqlType + " not null" + (with_blob_stream ? BigBlobSql : "") + ")";

			command.ExecuteNonQuery();

			var column_names = Enumerable.Empty<string>().Append(column_name);
			if (with_blob_stream)
				column_names = column_names.Append(BigBlobColumnName);
			
			_tables[table_name] = (column_names.ToArray(), -1);
			
			return true;
		}

		/// <summary>
		/// True for CLR primitives such as int, bool, char or double, and for string; decimal,
		/// byte[] and structs are not included.
		/// </summary>
		private bool _is_database_primitive(Type type)
		{
			return type.IsPrimitive || type == typeof(string);
		}

		/// <summary>
		/// Returns false when the name is already cached. Example: [PrimaryKey] long Id and string
		/// Name with no given names produce "create table [t] (Id integer primary key,Name text not
		/// null);". A given name replaces the member name at the same position.
		/// </summary>
		private bool _create_table_with_complex_type<TableType>(string table_name, bool with_big_blob, params string[] column_names)
		{
			if (_tables.ContainsKey(table_name))
				return false;

			StringBuilder create_text = new StringBuilder();
			create_text.Append("create table [" + table_name + "] (");

			List<string> created_column_names = new List<string>();

			var field_members = _get_column_members<TableType>();

			int primary_key_index = -1;

			for (int i = 0; i < field_members.Length; i++)
			{
				var member = field_members[i];
				string sqlType;
				{
					Type type = _get_type(member);
					sqlType = _db_type_to_db_string(type);
				}

				bool is_primary_key = _is_primary_key(member);
				// Every marked member gets "primary key" in the SQL, but only the first one's
				// position is cached.
				if (is_primary_key && primary_key_index == -1)
					primary_key_index = i;

				string primaryKeyCommand = is_primary_key ? "primary key" : "not null";

				string column_name = i < column_names.Length ? column_names[i] : member.Name;

				create_text.Append(column_name + " " + sqlType + " " + primaryKeyCommand);
				created_column_names.Add(column_name);

				if (i != field_members.Length - 1)
					create_text.Append(',');
			}

			if (with_big_blob)
			{
				create_text.Append(",__big_blob__ blob");
				created_column_names.Add(BigBlobColumnName);
			}

			create_text.Append(");");

			SqliteCommand command = _connection.CreateCommand();
			command.CommandText = create_text.ToString();
			command.ExecuteNonQuery();

			_tables[table_name] = (created_column_names.ToArray(), primary_key_index);
			return true;
		}

		/// <summary>
		/// string maps to text, int and long to integer, float and double to real; everything else,
		/// including bool, byte[] and structs, is declared blob.
		/// </summary>
		private string _db_type_to_db_string(Type type)
		{
            if (type == typeof(string))
				return "text";
			else if (type == typeof(int) || type == typeof(long))
				return "integer";
			else if (type == typeof(float) || type == typeof(double))
				return "real";
			else return "blob";
		}

		/// <summary>
		/// Returns null for members that are neither fields nor properties, which makes
		/// _read_value_into_instance skip them.
		/// </summary>
		private Type _get_type(MemberInfo member)
		{
			switch (member.MemberType)
			{
				case MemberTypes.Field:
					return ((FieldInfo)member).FieldType;
				case MemberTypes.Property:
					return ((PropertyInfo)member).PropertyType;
			}

			return null;
		}

		/// <summary>
		/// Forwards to the sequence overload and logs whether it succeeded.
		/// </summary>
		public bool add_table_entries<TableType>(string table_name, params TableType[] instances)
		{
			log($"Attempt to add entries to table '{table_name}'.");

			bool ok = add_table_entries<TableType>(table_name, instances.AsEnumerable());

            log($"Adding table entries to '{table_name}' {(ok ? "succeeded" : "failed")}.");

            return ok;
		}

		public bool add_table_entries<TableType>(string table_name, IEnumerable<TableType> instances)
		{
			if (!_tables.ContainsKey(table_name))
				return false;

			if (!instances.Any())
				return true;

			var columnMembers = _get_column_members<TableType>();

			string[] orderedColumnNames;
			if (_is_database_primitive(typeof(TableType)))
				orderedColumnNames = _tables[table_name].names.ToArray();
			else
			{
				var columns = _tables[table_name].names;
				// Taking at most as many columns as there are members leaves out the trailing big
				// blob column.
				orderedColumnNames = columns.Take(Math.Min(columns.Length, columnMembers.Length)).ToArray();
			}
			
			string insertColumns = string.Join(",", orderedColumnNames);

			StringBuilder queryTextBuilder = new StringBuilder();
			queryTextBuilder.AppendLine($"insert into [" + table_name + "] (" + insertColumns + ")");
			queryTextBuilder.Append(" values(");

			for (int i = 0; i < orderedColumnNames.Length; i++)
			{
				string valueName = orderedColumnNames[i];
				queryTextBuilder.Append('@');
				queryTextBuilder.Append(valueName);
				
				if (i < orderedColumnNames.Length - 1)
					queryTextBuilder.Append(", ");
			}

			queryTextBuilder.AppendLine(")");

			string queryText = queryTextBuilder.ToString();

			// If a row fails before Commit, disposing the uncommitted transaction rolls back the
			// rows of this batch.
			using (SqliteTransaction transaction = _connection.BeginTransaction())
			using (SqliteCommand command = _connection.CreateCommand())
			{
				command.CommandText = queryText;
				command.Transaction = transaction;

                // One parameter per column, named after it, so the names match the placeholders
                // built above.
                for (int i = 0; i < orderedColumnNames.Length; i++)
				{
					SqliteParameter parameter = command.CreateParameter();
					parameter.ParameterName = "@" + orderedColumnNames[i];
					command.Parameters.Add(parameter);
				}

				command.Prepare();

                if (_is_database_primitive(typeof(TableType)))
				{
					foreach(var instance in instances)
					{
						// For primitive tables the instance itself is the value of the first
						// column.
						command.Parameters[0].Value = instance;
						command.ExecuteNonQuery();
					}
				}
				else
				{
					foreach (var instance in instances)
					{
						// Member i fills column i, so member order must match the table's column
						// order.
						for (int i = 0; i < orderedColumnNames.Length; i++)
							command.Parameters[i].Value = _get_member_value(columnMembers[i], instance);
						
						command.ExecuteNonQuery();
					}
				}

				transaction.Commit();
			}

			return true;
		}

		/// <summary>
		/// Reads a field or property value. Non-primitive value types (for example DateTime) and
		/// arrays of value types (for example int[] {1, 2}) are turned into BinaryFormatter bytes;
		/// byte[], strings, primitives and other reference values pass through. Null values and
		/// other member kinds give null.
		/// </summary>
		private object _get_member_value(MemberInfo member, object instance)
		{
			object result;
			switch (member)
			{
				case FieldInfo field:
					result = field.GetValue(instance);
					break;
				case PropertyInfo property:
					result = property.GetValue(instance);
					break;
				default:
					return null;
			}

			if (result == null)
				return null;

			if ((result.GetType().IsArray && result.GetType().GetElementType().IsValueType) || (result.GetType().IsValueType && !result.GetType().IsPrimitive))
			{
				if (!(result is byte[]))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					using (MemoryStream memory = new MemoryStream())
					{
                        formatter.Serialize(memory, result);
						result = memory.ToArray();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Public instance properties with both a public getter and a public setter come first,
		/// then public instance fields; this order defines column positions both for writing and
		/// for reading.
		/// </summary>
		private MemberInfo[] _get_column_members<TableType>()
		{
			var properties = typeof(TableType).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => (p.SetMethod?.IsPublic ?? false) && (p.GetMethod?.IsPublic ?? false)).OfType<MemberInfo>();
			var fields = typeof(TableType).GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.IsPublic).OfType<MemberInfo>();

			return properties.Concat(fields).ToArray();
		}

		/// <summary>
		/// Deletes the rows but keeps the table and its cache entry.
		/// </summary>
		public bool clear_table(string table_name)
		{
			if (!_tables.ContainsKey(table_name))
				return false;

			log($"Clearing table '{table_name}'");

			var command = _connection.CreateCommand();
			command.CommandText = $"delete from [{table_name}]";
			command.ExecuteNonQuery();

			log($"Table '{table_name}' cleared.");

			return true;
		}

		/// <summary>
		/// The cache entry is removed before the drop, so a failing drop still leaves the name out
		/// of the cache.
		/// </summary>
		public bool erase_table(string table_name)
		{
			if (!_tables.ContainsKey(table_name))
				return false;

			_tables.Remove(table_name);

			log($"Erasing table '{table_name}'");

			var command = _connection.CreateCommand();
			command.CommandText = $"drop table [{table_name}]";
			command.ExecuteNonQuery();

			log($"Table '{table_name}' erased.");

			return true;
		}
		
		/// <summary>
		/// Reruns one prepared delete for each non-null value inside a single transaction. Example:
		/// values (3, null, 5) delete rows where the column is 3 or 5 and skip the null. Returns
		/// true only when at least one row was deleted, and false for an unknown table or no
		/// values.
		/// </summary>
		public bool remove_entries_by_value(string table_name, string column_name, params object[] values)
		{
			if (!_tables.ContainsKey(table_name))
				return false;

			if (values.Length == 0)
				return false;

			log($"Attempting to remove entries in '{table_name}'.");

			string condition = $"{column_name}=@key0";
			string queryText = $"delete from [{table_name}] where {condition}";

			int deletedCount = 0;
			using (var transaction = _connection.BeginTransaction())
			{
				var command = _connection.CreateCommand();
				command.CommandText = queryText;

				SqliteParameter parameter0 = command.Parameters.AddWithValue("@key0", null);
				command.Prepare();

				for (int i = 0; i < values.Length; ++i)
				{
					parameter0.Value = values[i];
					if (parameter0.Value == null)
						continue;

					deletedCount += command.ExecuteNonQuery();
				}

				transaction.Commit();
			}

			log($"{deletedCount} rows were deleted from '{table_name}'.");

			return deletedCount > 0;
		}

		/// <summary>
		/// An iterator: nothing runs until enumeration. The prepared select then runs once per key,
		/// so a repeated key yields its rows again.
		/// </summary>
		public IEnumerable<TContainer> get_values_by_column<TContainer, TKey>(string table_name, string column_name, params TKey[] lookup_keys)
		{
			if (!_tables.ContainsKey(table_name))
				yield break;

			string queryText = $"select * from [{table_name}] where {column_name}=@key";
			var command = _connection.CreateCommand();
            command.CommandText = queryText;

			SqliteParameter parameter = command.Parameters.AddWithValue("@key", null);
			command.Prepare();

			foreach (var lookup_key in lookup_keys)
			{
				parameter.Value = lookup_key;
				using (var reader = command.ExecuteReader())
				{
					if (reader.HasRows)
						foreach(var container in _read_containers<TContainer>(reader))
							yield return container;
				}
			}
		}

		/// <summary>
		/// Selects the named columns, or all when none are given. The query runs at call time, but
		/// rows are read and the reader disposed only as the result is enumerated.
		/// </summary>
		public IEnumerable<TContainer> get_all_table_entries<TContainer>(string table_name, params string[] column_names)
		{
			if (!_tables.ContainsKey(table_name))
				return Enumerable.Empty<TContainer>();

			string columns = column_names.Length == 0 ? "*" : string.Join(",", column_names);

			string query = $"select {columns} from [{table_name}]";

			return _low_level_query<TContainer>(query);
		}

		public bool exist_table(string table_name)
		{
			return _tables.ContainsKey(table_name);
		}

		/// <summary>
		/// Yields the stored value for each non-null key that matches a row, not the key passed in.
		/// ExecuteScalar returns null when there is no match. Example: int keys (1, 2) with only 1
		/// stored return a long 1, which the second branch converts back to int 1.
		/// </summary>
		public IEnumerable<TTableKey> get_values_that_exist_in_table<TTableKey>(string table_name, string column_name, params TTableKey[] keys)
		{
			if (!_tables.ContainsKey(table_name))
				yield break;

			if (keys.Length == 0)
				yield break;

			StringBuilder queryBuilder = new StringBuilder();
			queryBuilder.AppendLine($"select ({column_name}) from [{table_name}] where {column_name}=@key0");

			string query = queryBuilder.ToString();

			var command = _connection.CreateCommand();
			command.CommandText = query;

			SqliteParameter parameter = command.Parameters.AddWithValue("@key0", null);
			command.Prepare();

			for (int i = 0; i < keys.Length; ++i)
			{
				parameter.Value = keys[i];
				if (parameter.Value == null)
					continue;

				object returnValue = command.ExecuteScalar();
				if (returnValue != null && returnValue is TTableKey returnKey)
					yield return returnKey;
				else if (returnValue is long && typeof(TTableKey).IsPrimitive)
					yield return (TTableKey)Convert.ChangeType(returnValue, typeof(TTableKey));
			}
		}

		/// <summary>
		/// Runs the query now and hands the open reader to _read_containers, which disposes it.
		/// </summary>
		private IEnumerable<TContainer> _low_level_query<TContainer>(string query)
		{
			var command = _connection.CreateCommand();
			command.CommandText = query;
			SqliteDataReader reader = command.ExecuteReader();

			return _read_containers<TContainer>(reader);
		}

		/// <summary>
		/// Disposes the reader when enumeration ends. Primitive, string and byte[] containers take
		/// column 0 of each row through Convert.ChangeType, for example long to int. Other
		/// containers are created with their parameterless constructor, and member i is filled from
		/// column i for i below both counts. Example: three columns (Id, Name, __big_blob__) and
		/// two members read only columns 0 and 1.
		/// </summary>
		private IEnumerable<TContainer> _read_containers<TContainer>(SqliteDataReader reader)
		{
			using(reader)
			{
				if (!reader.HasRows)
					yield break;

				if (typeof(TContainer).IsPrimitive || typeof(TContainer) == typeof(string) || typeof(TContainer) == typeof(byte[]))
					while(reader.Read())
						yield return (TContainer)Convert.ChangeType(reader.GetValue(0), typeof(TContainer));
				else
				{
					MemberInfo[] members = _get_column_members<TContainer>();

					while (reader.Read())
					{
						object instance = Activator.CreateInstance(typeof(TContainer));
						for (int i = 0; i < Math.Min(members.Length, reader.FieldCount); i++)
						{
							MemberInfo member = members[i];
							_read_value_into_instance(reader, i, instance, member);
						}

						yield return (TContainer)instance;
					}
				}
			}
		}

		/// <summary>
		/// Finds the row through the single member marked PrimaryKey, using the member's name as
		/// the column name, and returns null if no member is marked. It also returns null when no
		/// row matches or the blob is NULL.
		/// </summary>
		public Stream get_blob_reader<TableType>(string table_name, object primary_key)
		{
			MemberInfo primary_key_member = _get_column_members<TableType>().SingleOrDefault(m => m.GetCustomAttribute(typeof(PrimaryKeyAttribute)) != null);
			if (primary_key_member == null)
				return null;

			string queryText = $"select {BigBlobColumnName} from [{table_name}] where {primary_key_member.Name}=@primary_key limit 1";

			var command = _connection.CreateCommand();
			command.CommandText = queryText;
			command.Parameters.AddWithValue("@primary_key", primary_key);

			using (SqliteDataReader res = command.ExecuteReader())
				return res.Read() && !res.IsDBNull(0) ? res.GetStream(0) : null;
		}

		/// <summary>
		/// Sets the row's big blob to zeroblob(size) in a transaction, then returns a writable
		/// SqliteBlob over that row, so at most size bytes can be written.
		/// </summary>
		public Stream write_blob_stream<TableType>(string table_name, object primary_key, long size)
		{
			MemberInfo primary_key_member = _get_column_members<TableType>().SingleOrDefault(m => m.GetCustomAttribute(typeof(PrimaryKeyAttribute)) != null);
			if (primary_key_member == null)
				return null;

			string getRowIndexText = $"select rowid from [{table_name}] where {primary_key_member.Name}=@primary_key limit 1";

			using (var transaction = _connection.BeginTransaction())
			{
				var command = _connection.CreateCommand();
				command.CommandText = getRowIndexText;
				command.Parameters.AddWithValue("@primary_key", primary_key);

				// With no matching row ExecuteScalar gives null, and this cast throws.
				long rowId = (long)command.ExecuteScalar();

				command.CommandText = $"update [{table_name}] set __big_blob__=zeroblob(@length) where rowid=@rowid";
				command.Parameters.Clear();
				command.Parameters.AddWithValue("@length", size);
				command.Parameters.AddWithValue("@rowid", rowId);
				command.ExecuteNonQuery();

				transaction.Commit();

				return new SqliteBlob(_connection, table_name, BigBlobColumnName, rowId, false);
			}
		}

		/// <summary>
		/// The complex-type path with the trailing __big_blob__ column and member names as column
		/// names.
		/// </summary>
		public bool create_table_with_big_blob<TTable>(string table_name) => _create_table_with_complex_type<TTable>(table_name, true);

		/// <summary>
		/// Reads column ordinal by the member's type, mirroring _get_member_value. For example, a
		/// bool stored as integer 1 comes back as long and is converted to true. Returns false,
		/// leaving the member unset, when the member is neither field nor property or its type
		/// matches no branch, such as a class other than string or byte[].
		/// </summary>
		private bool _read_value_into_instance<TableType>(SqliteDataReader reader, int ordinal, TableType instance, MemberInfo member)
		{
			Type member_type = _get_type(member);
			if (member_type == null)
				return false;

			object value = null;
			if (member_type == typeof(string))
				value = reader.GetString(ordinal);
			else if (member_type == typeof(int))
				value = reader.GetInt32(ordinal);
			else if (member_type == typeof(long))
				value = reader.GetInt64(ordinal);
			else if (member_type == typeof(float))
				value = reader.GetFloat(ordinal);
			else if (member_type == typeof(double))
				value = reader.GetDouble(ordinal);
			else if (member_type == typeof(byte[]))
				value = reader.GetValue(ordinal);
			else if (member_type.IsPrimitive)
				value = Convert.ChangeType(reader.GetValue(ordinal), member_type);
			else if ((member_type.IsArray && member_type.GetElementType().IsValueType) || (member_type.IsValueType && !member_type.IsPrimitive))
			{
				// These columns hold the BinaryFormatter bytes that _get_member_value wrote.
				using (Stream valueStream = reader.GetStream(ordinal))
				{
					// The blob comes from the file: only the member's type and the types it holds may be built from it.
					BinaryFormatter deserializer = new BinaryFormatter { Binder = new MemberTypeBinder(member_type) };
					value = deserializer.Deserialize(valueStream);
				}
			}
			if (value == null)
				return false;

			if (member is PropertyInfo property)
				property.SetValue(instance, value);
			else if (member is FieldInfo field)
				field.SetValue(instance, value);
			else return false;
			return true;
		}

		/// <summary>
		/// Binds only the type of the member a blob is read into, and the types of its fields and
		/// array elements (recursively), as written by _get_member_value; any other type named in
		/// the blob is refused.
		/// </summary>
		private sealed class MemberTypeBinder : SerializationBinder
		{
			/// <summary>
			/// Keyed by full type name, because BindToType matches on the type name alone and
			/// ignores the assembly name.
			/// </summary>
			private readonly Dictionary<string, Type> _allowed = new Dictionary<string, Type>();

			public MemberTypeBinder(Type member_type) => _allow(member_type);

			/// <summary>
			/// Adds the type, its array element type and the type of each instance field, public or
			/// not, recursively. Example: int[] allows int[] and System.Int32. Recursion stops at
			/// null, at types with no full name and at types already present, which ends
			/// self-referencing types.
			/// </summary>
			private void _allow(Type type)
			{
				if (type?.FullName == null || _allowed.ContainsKey(type.FullName))
					return;

				_allowed[type.FullName] = type;
				_allow(type.GetElementType());
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					_allow(field.FieldType);
			}

			/// <summary>
			/// A name outside the allowed set throws, which aborts the Deserialize call in
			/// _read_value_into_instance.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (_allowed.TryGetValue(typeName, out Type type))
					return type;

				throw new SerializationException($"The type '{typeName}' is not allowed in a database blob.");
			}
		}

		/// <summary>
		/// Exceptions from closing are caught and never rethrown; only the logged outcome reports
		/// whether the close succeeded.
		/// </summary>
		public void Dispose()
		{
			log("Attempting to close database.");

			bool ok = false;
			try
			{
				// The statements of commands already collected are finalized first: until then
				// SQLite keeps the file open after the connection closes.
				GC.WaitForPendingFinalizers();
				_connection.Dispose();
				ok = true;
			}
			catch (Exception)
			{
				var errors = new StringBuilder();
				errors.AppendLine("The database connection was not able to dispose properly.");
				errors.AppendLine("This happened because there was an error during database write.");
				errors.AppendLine("If you hit this assert, the save file is probably corrupted for reading as project but not as a database.");
				errors.AppendLine("This fail is a consequence of an error that already has been caught, and it will be presented in some way to the user.");
			}
			finally
			{
				log($"Database close {(ok ? "succeeded" : "fail")}.");
			}
		}

		/// <summary>
		/// Opened in _open and disposed in Dispose; backups and blob streams run over this same
		/// connection.
		/// </summary>
		private SqliteConnection _connection;
		/// <summary>
		/// Table name to column names in column order and the primary key column's position, -1
		/// when there is none.
		/// </summary>
		private Dictionary<string, (string[] names, int primary_key_index)> _tables;

		/// <summary>
		/// Returns a copy so callers cannot change the cache, and an empty array for an unknown
		/// table.
		/// </summary>
		public string[] get_table_columns(string table_name)
		{
			if (!_tables.TryGetValue(table_name, out var columns))
				return new string[0];
			
			return columns.names.ToArray();
		}
		/// <summary>
		/// -1 both for an unknown table and for a table without a primary key.
		/// </summary>
		public int get_primary_key_index(string table_name)
		{
			if (!_tables.TryGetValue(table_name, out var columns))
				return -1;

			return columns.primary_key_index;
		}

		private bool _is_primary_key(MemberInfo member)
		{
			return member.GetCustomAttribute<PrimaryKeyAttribute>() != null;
		}

		/// <summary>
		/// A snapshot of the cached names; it does not follow later creates or erases.
		/// </summary>
		public string[] get_table_names()
		{
			return _tables.Keys.ToArray();
		}
	}

	/// <summary>
	/// Compiles expression trees into delegates that read or write one member without reflection on
	/// each call. T must be the member's declaring type, because the lambda's parameter uses that
	/// type.
	/// </summary>
	public static class FastInvoke
	{
		public static Func<T, object> BuildUntypedGetter<T>(MemberInfo memberInfo)
		{
			var type = memberInfo.DeclaringType;
			var instance = Expression.Parameter(type, "t");
			var member = Expression.MakeMemberAccess(instance, memberInfo);

			// Convert to object boxes value-type members.
			var getterLambda =
				Expression.Lambda<Func<T, object>>(
					Expression.Convert(member, typeof(object)),
					instance);

			var getter = getterLambda.Compile();
			return getter;
		}

		public static Action<T, object> BuildUntypedSetter<T>(MemberInfo memberInfo)
		{
			// Build parameter list
			var type = memberInfo.DeclaringType;
			var instance = Expression.Parameter(type, "t");
			var member = Expression.MakeMemberAccess(instance, memberInfo);
			ParameterExpression valueExp1 = Expression.Parameter(typeof(object), "p");
			// Casts or unboxes the incoming object to the member's type before assigning.
			UnaryExpression valueExp2 = Expression.Convert(valueExp1, memberInfo.GetUnderlyingType());

			var setterLambda =
				Expression.Lambda<Action<T, object>>(
					Expression.Assign(member, valueExp2),
					instance,
					valueExp1);

			var setter = setterLambda.Compile();

			return setter;
		}

		/// <summary>
		/// Gives the handler type of events, the type of fields and properties, and the return type
		/// of methods; other member kinds throw ArgumentException.
		/// </summary>
		private static Type GetUnderlyingType(this MemberInfo member)
		{
			switch (member.MemberType)
			{
				case MemberTypes.Event:
					return ((EventInfo)member).EventHandlerType;
				case MemberTypes.Field:
					return ((FieldInfo)member).FieldType;
				case MemberTypes.Method:
					return ((MethodInfo)member).ReturnType;
				case MemberTypes.Property:
					return ((PropertyInfo)member).PropertyType;
				default:
					throw new ArgumentException(
						"Input MemberInfo must be if type EventInfo, FieldInfo, MethodInfo, or PropertyInfo");
			}
		}
	}

	/// <summary>
	/// A marker: table creation gives the marked member's column "primary key", and the blob
	/// methods find rows through the single marked member.
	/// </summary>
	public class PrimaryKeyAttribute : Attribute
	{
	}
}
