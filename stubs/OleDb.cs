// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which Mono lacks: the System.Data.OleDb
// classes that src/ calls, handing the work on to SQLite through Mono.Data.Sqlite. It adds what Jet does and
// SQLite doesn't, as src/ relies on it: "select top N", datediff('d'|'m'|'s', a, b), dates read in the site's
// culture, whole numbers as Int32, "?" parameters bound in order, and a command builder for Update(DataSet).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection : DbConnection
    {
        internal SqliteConnection sqlite;
        string connectionString;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(JetDateDiff));
        }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return connectionString; }
            // Only the Data Source key of the Jet string is used here. The real OleDbConnection
            // hands the provider and every other key on to the provider.
            set
            {
                connectionString = value;
                DbConnectionStringBuilder jet = new DbConnectionStringBuilder();
                jet.ConnectionString = value;
                sqlite = new SqliteConnection("Data Source=" + jet["Data Source"] + ";Default Timeout=30;Journal Mode=WAL");
            }
        }

        public override void Open() { sqlite.Open(); }
        public override void Close() { sqlite.Close(); }
        public override ConnectionState State { get { return sqlite.State; } }
        public override string Database { get { return sqlite.Database; } }
        public override string DataSource { get { return sqlite.DataSource; } }
        public override string ServerVersion { get { return sqlite.ServerVersion; } }
        public override void ChangeDatabase(string databaseName) { sqlite.ChangeDatabase(databaseName); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return sqlite.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new OleDbCommand(null, this); }
    }

    public class OleDbCommand : DbCommand
    {
        SqliteCommand sqlite = new SqliteCommand();
        OleDbConnection connection;
        string text;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            DbConnection = connection;
        }

        // Jet's "select top N ..." is SQLite's "select ... limit N"
        public override string CommandText
        {
            get { return text; }
            set
            {
                text = value;
                Match top = Regex.Match(value ?? "", @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
                sqlite.CommandText = top.Success ? "select " + value.Substring(top.Length) + " limit " + top.Groups[1].Value : value;
            }
        }

        // "?" parameters are bound in order, whatever name they were given
        public new SqliteParameterCollection Parameters { get { return sqlite.Parameters; } }

        void Unnamed()
        {
            foreach (SqliteParameter p in sqlite.Parameters)
                p.ParameterName = null;
        }

        public new OleDbDataReader ExecuteReader(CommandBehavior behavior) { Unnamed(); return new OleDbDataReader(sqlite.ExecuteReader(behavior)); }
        public override int ExecuteNonQuery() { Unnamed(); return sqlite.ExecuteNonQuery(); }
        public override object ExecuteScalar() { Unnamed(); return OleDbDataReader.Jet(sqlite.ExecuteScalar()); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }
        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (OleDbConnection)value; sqlite.Connection = connection == null ? null : connection.sqlite; }
        }
        protected override DbParameterCollection DbParameterCollection { get { return sqlite.Parameters; } }
        protected override DbTransaction DbTransaction { get { return sqlite.Transaction; } set { sqlite.Transaction = (SqliteTransaction)value; } }
        protected override DbParameter CreateDbParameter() { return sqlite.CreateParameter(); }
        public override int CommandTimeout { get { return sqlite.CommandTimeout; } set { sqlite.CommandTimeout = value; } }
        public override CommandType CommandType { get { return sqlite.CommandType; } set { sqlite.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override void Cancel() { sqlite.Cancel(); }
        /// <summary>
        /// Prepare does nothing in this stub, while the real OleDbCommand prepares the statement on
        /// the data source.
        /// </summary>
        public override void Prepare() { }
    }

    public class OleDbDataReader : DbDataReader
    {
        SqliteDataReader sqlite;

        internal OleDbDataReader(SqliteDataReader sqlite)
        {
            this.sqlite = sqlite;
        }

        // Jet's Long comes back as Int32
        internal static object Jet(object value)
        {
            return value is long ? (object)Convert.ToInt32((long)value) : value;
        }

        public override Type GetFieldType(int i)
        {
            Type t = sqlite.GetFieldType(i);
            return t == typeof(long) ? typeof(int) : t;
        }

        // a date column's text, as the code writes it with DateTime.ToString(), is read in the site's culture
        public override object GetValue(int i)
        {
            if (sqlite.IsDBNull(i))
                return DBNull.Value;
            if (sqlite.GetFieldType(i) == typeof(DateTime))
                return JetDateDiff.Date(sqlite.GetString(i));
            return Jet(sqlite.GetValue(i));
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++)
                values[i] = GetValue(i);
            return n;
        }

        public override object this[int i] { get { return GetValue(i); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override bool Read() { return sqlite.Read(); }
        public override bool NextResult() { return sqlite.NextResult(); }
        public override void Close() { sqlite.Close(); }
        public override int Depth { get { return sqlite.Depth; } }
        public override int FieldCount { get { return sqlite.FieldCount; } }
        public override bool HasRows { get { return sqlite.HasRows; } }
        public override bool IsClosed { get { return sqlite.IsClosed; } }
        public override int RecordsAffected { get { return sqlite.RecordsAffected; } }
        public override string GetName(int i) { return sqlite.GetName(i); }
        public override int GetOrdinal(string name) { return sqlite.GetOrdinal(name); }
        public override string GetDataTypeName(int i) { return sqlite.GetDataTypeName(i); }
        public override bool IsDBNull(int i) { return sqlite.IsDBNull(i); }
        public override DataTable GetSchemaTable() { return sqlite.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override bool GetBoolean(int i) { return Convert.ToBoolean(GetValue(i)); }
        public override byte GetByte(int i) { return Convert.ToByte(GetValue(i)); }
        public override long GetBytes(int i, long offset, byte[] buffer, int at, int length) { return sqlite.GetBytes(i, offset, buffer, at, length); }
        public override char GetChar(int i) { return Convert.ToChar(GetValue(i)); }
        public override long GetChars(int i, long offset, char[] buffer, int at, int length) { return sqlite.GetChars(i, offset, buffer, at, length); }
        public override DateTime GetDateTime(int i) { return Convert.ToDateTime(GetValue(i)); }
        public override decimal GetDecimal(int i) { return Convert.ToDecimal(GetValue(i)); }
        public override double GetDouble(int i) { return Convert.ToDouble(GetValue(i)); }
        public override float GetFloat(int i) { return Convert.ToSingle(GetValue(i)); }
        public override Guid GetGuid(int i) { return sqlite.GetGuid(i); }
        public override short GetInt16(int i) { return Convert.ToInt16(GetValue(i)); }
        public override int GetInt32(int i) { return Convert.ToInt32(GetValue(i)); }
        public override long GetInt64(int i) { return Convert.ToInt64(GetValue(i)); }
        public override string GetString(int i) { return Convert.ToString(GetValue(i)); }
    }

    public class OleDbDataAdapter : DbDataAdapter
    {
        internal OleDbCommandBuilder builder;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        /// <summary>
        /// The real OleDbDataAdapter raises its RowUpdating event here. This override raises no
        /// event and only fills in a missing command from the builder.
        /// </summary>
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            if (builder != null && value.Command == null)
                value.Command = builder.Command(value.Row, value.StatementType);
        }
    }

    // makes the insert, update and delete of each changed row, on the select's table, keyed by its id
    public class OleDbCommandBuilder
    {
        OleDbDataAdapter adapter;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            this.adapter = adapter;
            adapter.builder = this;
        }

        /// <summary>
        /// The real OleDbCommandBuilder takes the key columns from the select's schema and, by
        /// default, compares every original value in the where clause. This one finds the table
        /// with a regex on the select text and always keys on the original value of a column named
        /// id.
        /// </summary>
        internal OleDbCommand Command(DataRow row, StatementType type)
        {
            OleDbCommand select = (OleDbCommand)adapter.SelectCommand;
            string table = Regex.Match(select.CommandText, @"\sfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            OleDbCommand cmd = new OleDbCommand(null, (OleDbConnection)select.Connection);
            List<string> names = new List<string>();
            if (type != StatementType.Delete)
            {
                foreach (DataColumn c in row.Table.Columns)
                {
                    if (c.ColumnName == "id" || (type == StatementType.Insert && row.IsNull(c)))
                        continue; // the table gives the id and its defaults
                    names.Add(c.ColumnName);
                    cmd.Parameters.AddWithValue(null, row[c]);
                }
            }
            if (type == StatementType.Insert)
                cmd.CommandText = "insert into " + table + " (" + string.Join(",", names) + ") values (" + string.Join(",", names.ConvertAll(n => "?")) + ")";
            else
            {
                cmd.Parameters.AddWithValue(null, row["id", DataRowVersion.Original]);
                if (type == StatementType.Update)
                    cmd.CommandText = "update " + table + " set " + string.Join(",", names.ConvertAll(n => n + "=?")) + " where id=?";
                else
                    cmd.CommandText = "delete from " + table + " where id=?";
            }
            return cmd;
        }
    }

    // Jet's datediff: b - a in days, calendar months or seconds
    [SqliteFunction(Name = "datediff", Arguments = 3, FuncType = FunctionType.Scalar)]
    class JetDateDiff : SqliteFunction
    {
        internal static DateTime Date(string text)
        {
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        public override object Invoke(object[] args)
        {
            DateTime a, b;
            if (args[1] is DBNull || args[2] is DBNull)
                return null;
            // as Jet, text that is not a date fails the query; an exception returned, not thrown, is SQLite's error
            if (!DateTime.TryParse(Convert.ToString(args[1]), out a) || !DateTime.TryParse(Convert.ToString(args[2]), out b))
                return new FormatException("Data type mismatch in criteria expression.");
            switch (Convert.ToString(args[0]).ToLower())
            {
                case "d":
                    return (long)(b.Date - a.Date).TotalDays;
                case "m":
                    return (long)((b.Year - a.Year) * 12 + b.Month - a.Month);
                default:
                    return (long)(b - a).TotalSeconds;
            }
        }
    }
}
