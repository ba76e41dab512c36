// Stand-in for System.Data.OleDb, which Mono does not implement: only the members that the program calls.
// A connection string whose Extended Properties name Excel opens the .xls at its Data Source with NPOI,
// as Jet would: a sheet [Name$] is a table whose first row holds its column names. Any other connection
// string goes, less its Provider, to MariaDB through MySqlConnector.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private readonly string texto;
        internal string ficheiro;
        internal HSSFWorkbook livro;
        internal MySqlConnection mysql;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString)
        {
            texto = connectionString;
        }

        public ConnectionState State { get; private set; }

        /// <summary>
        /// Does not check State first, whereas the real Open throws InvalidOperationException on a
        /// connection that is already open.
        /// </summary>
        public void Open()
        {
            var partes = new DbConnectionStringBuilder { ConnectionString = texto };
            if (partes.TryGetValue("Extended Properties", out object propriedades) &&
                propriedades.ToString().Contains("Excel"))
            {
                ficheiro = partes["Data Source"].ToString();
                using (var f = File.OpenRead(ficheiro))
                    livro = new HSSFWorkbook(f);
            }
            else
            {
                partes.Remove("Provider");
                mysql = new MySqlConnection(partes.ConnectionString);
                mysql.Open();
            }
            State = ConnectionState.Open;
        }

        public void Close()
        {
            mysql?.Close();
            State = ConnectionState.Closed;
        }

        internal ISheet Folha(string nome) =>
            livro.GetSheet(nome) ?? throw new InvalidOperationException("A folha " + nome + "$ não existe.");

        /// <summary>Column index of each name in the header row of the sheet, as Jet finds them.</summary>
        internal static int[] Colunas(ISheet folha, string nomes)
        {
            var cabecalho = folha.GetRow(0).Cells.ToDictionary(c => c.ToString(), c => c.ColumnIndex,
                                                                StringComparer.OrdinalIgnoreCase);
            // A missing header throws InvalidOperationException here, where Jet reports it as an
            // OleDbException.
            return nomes.Split(',').Select(n => cabecalho.TryGetValue(n.Trim(), out int i)
                                                ? i
                                                : throw new InvalidOperationException("A coluna " + n + " não existe."))
                        .ToArray();
        }
    }

    public class OleDbParameterCollection : List<object>
    {
        /// <summary>
        /// Ignores parameterName and returns nothing, whereas the real method returns the new
        /// OleDbParameter; values bind only by their position in the list.
        /// </summary>
        public void AddWithValue(string parameterName, object value)
        {
            Add(value);
        }
    }

    public class OleDbCommand : IDisposable
    {
        private static readonly Regex inserir = new Regex(@"^\s*insert\s+into\s+\[(.+)\$\]\s*\((.+?)\)\s*values",
                                                          RegexOptions.IgnoreCase);
        private static readonly Regex selecionar = new Regex(@"^\s*select\s+(.+?)\s+from\s+\[(.+)\$\]",
                                                             RegexOptions.IgnoreCase);

        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            if (Connection.mysql != null)
                return MySql().ExecuteNonQuery();

            Match m = inserir.Match(CommandText);
            ISheet folha = Connection.Folha(m.Groups[1].Value);
            int[] colunas = OleDbConnection.Colunas(folha, m.Groups[2].Value);
            IRow linha = folha.CreateRow(folha.LastRowNum + 1);
            for (int i = 0; i < colunas.Length; i++)
                linha.CreateCell(colunas[i]).SetCellValue(Convert.ToString(Parameters[i]));
            using (var f = File.Create(Connection.ficheiro))
                Connection.livro.Write(f);
            return 1;
        }

        public OleDbDataReader ExecuteReader()
        {
            if (Connection.mysql != null)
                return new OleDbDataReader(MySql().ExecuteReader());

            Match m = selecionar.Match(CommandText);
            ISheet folha = Connection.Folha(m.Groups[2].Value);
            int[] colunas = OleDbConnection.Colunas(folha, m.Groups[1].Value);
            var tabela = new DataTable();
            foreach (int c in colunas)
                tabela.Columns.Add();
            for (int r = 1; r <= folha.LastRowNum; r++)
            {
                IRow linha = folha.GetRow(r);
                // Every cell comes back as its display text, or as DBNull when empty, whereas Jet
                // returns typed values, such as doubles for numeric columns.
                if (linha != null)
                    tabela.Rows.Add(colunas.Select(c => linha.GetCell(c)?.ToString())
                                           .Select(v => string.IsNullOrEmpty(v) ? DBNull.Value : (object) v)
                                           .ToArray());
            }
            return new OleDbDataReader(tabela.CreateDataReader());
        }

        private MySqlCommand MySql()
        {
            var cmd = new MySqlCommand(CommandText, Connection.mysql);
            foreach (object valor in Parameters)
                cmd.Parameters.Add(new MySqlParameter { Value = valor });
            return cmd;
        }

        public void Dispose() { }
    }

    public class OleDbDataReader
    {
        private readonly DbDataReader leitor;

        internal OleDbDataReader(DbDataReader leitor)
        {
            this.leitor = leitor;
        }

        public bool HasRows => leitor.HasRows;
        public object this[int ordinal] => leitor[ordinal];
        public bool Read() => leitor.Read();
    }
}
