// Part of the SQL Server stand-in: rewrites the T-SQL forms that SQLite lacks.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    static class Translator
    {
        const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// Only these forms and TOP are rewritten. Other T-SQL, such as GETDATE() or an OUTPUT
        /// clause, reaches SQLite unchanged.
        /// </summary>
        static readonly KeyValuePair<Regex, string>[] s_rewrites =
        {
            Rewrite(@"\[dbo\]\.|\bdbo\.", ""),
            Rewrite(@"\s*SELECT\s+CONVERT\(\s*Int\s*,\s*SCOPE_IDENTITY\(\)\s*\)", "; SELECT last_insert_rowid()"),
            Rewrite(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER"),
            Rewrite(@"\(\s*max\s*\)", ""),
            Rewrite(@"\bsql_variant\b", "BLOB"),
            Rewrite(@"\bN'", "'"),
        };

        static readonly Regex s_top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*\(\s*(\d+)\s*\)", Options);

        static KeyValuePair<Regex, string> Rewrite(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, Options), replacement);
        }

        /// <summary>Rewrites a T-SQL batch and splits it into SQLite statements.</summary>
        public static List<string> Translate(string sql)
        {
            foreach (KeyValuePair<Regex, string> rewrite in s_rewrites)
            {
                sql = rewrite.Key.Replace(sql, rewrite.Value);
            }
            var statements = new List<string>();
            foreach (string statement in Split(sql))
            {
                statements.Add(MoveTopToLimit(statement));
            }
            return statements;
        }

        /// <summary>SELECT TOP (n) ... becomes SELECT ... LIMIT n, at the end of the query that holds it.</summary>
        static string MoveTopToLimit(string statement)
        {
            Match top;
            // Only TOP with a literal count in parentheses is moved. TOP n without parentheses and
            // TOP (@n) stay as written, and SQLite rejects them where SQL Server would run them.
            while ((top = s_top.Match(statement)).Success)
            {
                string limit = " LIMIT " + top.Groups[2].Value;
                statement = statement.Substring(0, top.Index) + "SELECT" + top.Groups[1].Value + statement.Substring(top.Index + top.Length);
                int open = top.Index - 1;
                while (open >= 0 && char.IsWhiteSpace(statement[open]))
                {
                    open--;
                }
                int end = open >= 0 && statement[open] == '(' ? Closing(statement, open) : statement.Length;
                statement = statement.Substring(0, end) + limit + statement.Substring(end);
            }
            return statement;
        }

        static int Closing(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '\'')
                {
                    i = text.IndexOf('\'', i + 1);
                }
                else if (text[i] == '(')
                {
                    depth++;
                }
                else if (text[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            return text.Length;
        }

        /// <summary>Splits on semicolons that stand outside quotes and brackets.</summary>
        static IEnumerable<string> Split(string sql)
        {
            var current = new StringBuilder();
            char quote = '\0';
            foreach (char c in sql)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == ';')
                {
                    if (current.ToString().Trim().Length > 0)
                    {
                        yield return current.ToString().Trim();
                    }
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
            {
                yield return current.ToString().Trim();
            }
        }
    }
}
