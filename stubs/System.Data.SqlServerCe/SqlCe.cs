// Stand-in for SQL Server Compact's types that the program names. The embedded engine is a
// native Windows component that can't be had here: creating a database file fails as it
// does where the engine is not installed.
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            throw new SqlCeException("SQL Server Compact 4.0 is not installed; cannot create " + _connectionString);
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message)
        {
        }

        public int NativeError { get; protected set; }
    }

    public class SqlCeLockTimeoutException : SqlCeException
    {
        public SqlCeLockTimeoutException(string message) : base(message)
        {
        }
    }

    public class SqlCeParameter : DbParameter
    {
        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }
}
