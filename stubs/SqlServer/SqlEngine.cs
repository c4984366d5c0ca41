// Stand-in for the warehouse's SQL Server (not available here): runs T-SQL batches on SQLite,
// changing only what SQLite lacks - TOP(n) becomes LIMIT, INSERT ... OUTPUT becomes RETURNING,
// DECLARE and SELECT @v = ... keep batch variables, NEWID(), GETDATE() and CURRENT_TIMESTAMP work,
// and text and uniqueidentifier columns compare regardless of letter case.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>The declared kind of a result column, as the client will be told it.</summary>
    public enum ColumnKind { Text, Guid, Int, BigInt, Decimal, DateTime, Bit, Float }

    public class ResultColumn
    {
        public string Name;
        public ColumnKind Kind;
        public byte Scale;
    }

    /// <summary>What one statement of a batch gave: a result set (Columns not null) and a row count.</summary>
    public class StatementResult
    {
        public List<ResultColumn> Columns;
        public List<object[]> Rows = new List<object[]>();
        public string Verb;
        public long Count;
    }

    /// <summary>A statement failed; the batch stops there.</summary>
    public class SqlBatchException : Exception
    {
        public SqlBatchException(string message, List<StatementResult> done) : base(message) { Done = done; }

        public List<StatementResult> Done { get; }
    }

    public sealed class SqlEngine : IDisposable
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private static readonly Regex ms_rxTop = new Regex(@"\bTOP\s*(?:\(\s*(\d+)\s*\)|(\d+)\b)", RegexOptions.IgnoreCase);
        private static readonly Regex ms_rxOutput = new Regex(@"\bOUTPUT\s+(.+?)\s+VALUES\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ms_rxDeclare = new Regex(@"^DECLARE\s+@(\w+)\s+(?:AS\s+)?[\w\s\(\),]+?(?:=\s*(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ms_rxAssign = new Regex(@"^SELECT\s+(TOP\s*\(\s*\d+\s*\)\s*|TOP\s+\d+\s+)?@(\w+)\s*=\s*", RegexOptions.IgnoreCase);
        private static readonly Regex ms_rxParameter = new Regex(@"@\w+");
        private static readonly Regex ms_rxTextType = new Regex(@"\b(n?varchar|n?char|n?text|uniqueidentifier)\b(\s*\(\s*(?:\d+|max)\s*\))?", RegexOptions.IgnoreCase);

        private readonly SqliteConnection m_scConnection;
        private readonly object m_oLock = new object();

        static SqlEngine()
        {
            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
        }

        /// <summary>Opens the data file; when it is new, runs the scripts on it first.</summary>
        public SqlEngine(string strDataFile, IEnumerable<string> scripts)
        {
            bool blnNew = !File.Exists(strDataFile);
            m_scConnection = new SqliteConnection("Data Source=" + strDataFile);
            m_scConnection.Open();
            // NEWID gives upper-case text here, not a uniqueidentifier. So a selected NEWID() with
            // no declared column type reaches the client as text.
            m_scConnection.CreateFunction("NEWID", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            // GETDATE gives local time as text to the millisecond, not a datetime. So SELECT
            // GETDATE() on its own reaches the client as text.
            m_scConnection.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), false);

            if (blnNew)
            {
                foreach (string strScript in scripts)
                {
                    foreach (string strBatch in Regex.Split(File.ReadAllText(strScript), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    {
                        Execute(strBatch, new Dictionary<string, object>());
                    }
                }
            }
        }

        public void Dispose()
        {
            m_scConnection.Dispose();
        }

        /// <summary>Runs a batch with its parameters (names with @); a failed statement throws SqlBatchException.</summary>
        public List<StatementResult> Execute(string strBatch, Dictionary<string, object> parameters)
        {
            var results = new List<StatementResult>();
            var variables = new Dictionary<string, object>(parameters, StringComparer.OrdinalIgnoreCase);
            lock (m_oLock)
            {
                foreach (string strStatement in SplitStatements(strBatch))
                {
                    try
                    {
                        results.Add(ExecuteStatement(strStatement, variables));
                    }
                    catch (Exception ex) when (ex is SqliteException || ex is FormatException || ex is InvalidOperationException)
                    {
                        // The first failing statement ends the batch, and the statements before it
                        // stay done. SQL Server goes on after many statement-level errors.
                        throw new SqlBatchException(ex.Message, results);
                    }
                }
            }
            return results;
        }

        private StatementResult ExecuteStatement(string strStatement, Dictionary<string, object> variables)
        {
            string strVerb = Regex.Match(strStatement, @"^\w+").Value.ToUpperInvariant();

            Match mDeclare = ms_rxDeclare.Match(strStatement);
            if (mDeclare.Success)
            {
                object oValue = null;
                if (mDeclare.Groups[2].Success)
                {
                    oValue = Run("SELECT " + Translate(mDeclare.Groups[2].Value), variables).Rows.FirstOrDefault()?[0];
                }
                // Declaring a variable again just replaces it here, while SQL Server refuses a
                // second DECLARE of the same name in one batch.
                variables["@" + mDeclare.Groups[1].Value] = oValue;
                return new StatementResult { Verb = strVerb };
            }

            Match mAssign = ms_rxAssign.Match(strStatement);
            if (mAssign.Success)
            {
                string strQuery = "SELECT " + mAssign.Groups[1].Value + strStatement.Substring(mAssign.Length);
                StatementResult srAssign = Run(Translate(strQuery), variables);
                if (srAssign.Rows.Count > 0)
                {
                    // When several rows come back, the first row's value is kept here, while SQL
                    // Server keeps the last.
                    variables["@" + mAssign.Groups[2].Value] = srAssign.Rows[0][0];
                }
                return new StatementResult { Verb = strVerb, Count = srAssign.Rows.Count };
            }

            StatementResult srResult = Run(Translate(strStatement), variables);
            srResult.Verb = strVerb;
            return srResult;
        }

        private StatementResult Run(string strSql, Dictionary<string, object> variables)
        {
            using SqliteCommand command = m_scConnection.CreateCommand();
            command.CommandText = strSql;
            foreach (string strName in ms_rxParameter.Matches(RemoveQuoted(strSql)).Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                if (!variables.TryGetValue(strName, out object oValue))
                {
                    throw new InvalidOperationException("Must declare the scalar variable \"" + strName + "\".");
                }
                command.Parameters.AddWithValue(strName, ToSqlite(oValue));
            }

            var result = new StatementResult();
            using SqliteDataReader reader = command.ExecuteReader();
            if (reader.FieldCount > 0)
            {
                bool blnFirst = true;
                while (reader.Read())
                {
                    if (blnFirst)
                    {
                        result.Columns = Describe(reader);
                        blnFirst = false;
                    }
                    var row = new object[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                    {
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    result.Rows.Add(row);
                }
                if (blnFirst)
                {
                    result.Columns = Describe(reader);
                }
            }
            // SQLite keeps no declared scale for the client, so a decimal column takes the largest
            // scale of its values.
            for (int i = 0; result.Columns != null && i < result.Columns.Count; i++)
            {
                if (result.Columns[i].Kind == ColumnKind.Decimal)
                {
                    result.Columns[i].Scale = (byte)result.Rows.Where(r => r[i] != null).Select(r => Convert.ToDecimal(r[i], CultureInfo.InvariantCulture).Scale).DefaultIfEmpty((byte)0).Max();
                }
            }
            result.Count = result.Columns != null ? result.Rows.Count : Math.Max(reader.RecordsAffected, 0);
            return result;
        }

        private static List<ResultColumn> Describe(SqliteDataReader reader)
        {
            var columns = new List<ResultColumn>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string strType;
                try
                {
                    strType = (reader.GetDataTypeName(i) ?? "").ToLowerInvariant();
                }
                catch (InvalidOperationException)
                {
                    strType = "";
                }
                columns.Add(new ResultColumn { Name = reader.GetName(i), Kind = KindOf(strType) });
            }
            return columns;
        }

        private static ColumnKind KindOf(string strType)
        {
            if (strType.StartsWith("uniqueidentifier")) return ColumnKind.Guid;
            if (strType.Contains("char") || strType.Contains("text") || strType.Length == 0 || strType == "blob") return ColumnKind.Text;
            if (strType == "bit") return ColumnKind.Bit;
            if (strType.StartsWith("bigint") || strType == "integer") return ColumnKind.BigInt;
            if (strType.Contains("int")) return ColumnKind.Int;
            if (strType.StartsWith("decimal") || strType.StartsWith("numeric") || strType.Contains("money")) return ColumnKind.Decimal;
            if (strType.Contains("date") || strType.Contains("time")) return ColumnKind.DateTime;
            if (strType.StartsWith("float") || strType == "real" || strType == "double") return ColumnKind.Float;
            return ColumnKind.Text;
        }

        private static object ToSqlite(object oValue)
        {
            // Decimals go to SQLite as double, so digits beyond double precision are lost, unlike
            // SQL Server's exact decimal parameters.
            return oValue switch
            {
                null => DBNull.Value,
                Guid gValue => gValue.ToString().ToUpperInvariant(),
                DateTime dtValue => dtValue.ToString(DateFormat, CultureInfo.InvariantCulture),
                decimal decValue => (double)decValue,
                _ => oValue,
            };
        }

        /// <summary>Rewrites one T-SQL statement into SQLite's dialect.</summary>
        public static string Translate(string strStatement)
        {
            string strSql = Regex.Replace(strStatement, @"\bCURRENT_TIMESTAMP\b", "GETDATE()", RegexOptions.IgnoreCase);

            if (Regex.IsMatch(strSql, @"^\s*CREATE\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                // Only columns typed in CREATE TABLE get NOCASE, which folds ASCII letters only.
                // In SQL Server, case-insensitive comparison comes from the collation and covers
                // other letters too.
                strSql = ms_rxTextType.Replace(strSql, m => m.Groups[1].Value + (m.Groups[2].Value.Contains("max", StringComparison.OrdinalIgnoreCase) ? "" : m.Groups[2].Value) + " COLLATE NOCASE");
            }

            Match mOutput = ms_rxOutput.Match(strSql);
            if (mOutput.Success)
            {
                // Only INSERT ... OUTPUT ... VALUES is rewritten. OUTPUT on INSERT ... SELECT,
                // UPDATE or DELETE reaches SQLite unchanged and fails there.
                string strColumns = Regex.Replace(mOutput.Groups[1].Value, @"\bInserted\.", "", RegexOptions.IgnoreCase);
                strSql = strSql.Substring(0, mOutput.Index) + "VALUES" + strSql.Substring(mOutput.Index + mOutput.Length) + " RETURNING " + strColumns;
            }

            // Only a literal count is rewritten, so TOP(@n) passes through unchanged. PERCENT or
            // WITH TIES after the count stays where it is.
            for (Match mTop = ms_rxTop.Match(strSql); mTop.Success; mTop = ms_rxTop.Match(strSql))
            {
                string strCount = mTop.Groups[1].Success ? mTop.Groups[1].Value : mTop.Groups[2].Value;
                int intEnd = ScopeEnd(strSql, mTop.Index);
                strSql = strSql.Substring(0, mTop.Index) + strSql.Substring(mTop.Index + mTop.Length, intEnd - mTop.Index - mTop.Length).TrimEnd()
                       + " LIMIT " + strCount + strSql.Substring(intEnd);
            }
            return strSql;
        }

        /// <summary>Where the SELECT holding position ends: at the parenthesis closing around it, or the end.</summary>
        private static int ScopeEnd(string strSql, int intStart)
        {
            int intDepth = 0;
            for (int i = intStart; i < strSql.Length; i++)
            {
                char c = strSql[i];
                if (c == '\'')
                {
                    i = strSql.IndexOf('\'', i + 1);
                    if (i < 0) break;
                }
                else if (c == '(')
                {
                    intDepth++;
                }
                else if (c == ')')
                {
                    if (intDepth == 0) return i;
                    intDepth--;
                }
            }
            return strSql.Length;
        }

        /// <summary>Splits a batch at the semicolons outside quotes and brackets.</summary>
        public static List<string> SplitStatements(string strBatch)
        {
            var statements = new List<string>();
            var current = new StringBuilder();
            for (int i = 0; i < strBatch.Length; i++)
            {
                char c = strBatch[i];
                // Block comments are not recognised, so a semicolon inside one splits the
                // statement there. Statements without a semicolon between them stay in one piece,
                // where SQL Server separates them itself.
                if (c == '-' && i + 1 < strBatch.Length && strBatch[i + 1] == '-')
                {
                    while (i < strBatch.Length && strBatch[i] != '\n') i++;
                    continue;
                }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char cClose = c == '[' ? ']' : c;
                    int intClose = strBatch.IndexOf(cClose, i + 1);
                    intClose = intClose < 0 ? strBatch.Length - 1 : intClose;
                    current.Append(strBatch, i, intClose - i + 1);
                    i = intClose;
                    continue;
                }
                if (c == ';')
                {
                    statements.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            statements.Add(current.ToString());
            return statements.Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
        }

        private static string RemoveQuoted(string strSql)
        {
            return Regex.Replace(strSql, @"'[^']*'|\[[^\]]*\]", "''");
        }
    }
}
