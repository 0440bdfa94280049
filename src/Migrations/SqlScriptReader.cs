/*
 * Reads SQL scripts embedded in this assembly and adds each one to an EF Core migration. Every
 * occurrence of the literal text @schemaName is replaced by the schema argument first, so a script
 * containing "@schemaName.table" becomes "em2s.table" with the default schema.
 */
using System.IO;
using System.Reflection;

using Microsoft.EntityFrameworkCore.Migrations;

namespace Lordetro.Em2s.TimeSeries.PostgreSql.Migrations
{
    internal class SqlScriptReader
    {
        private static readonly Assembly Assembly = Assembly.GetExecutingAssembly();

        internal static void ExecuteSqlFromResource(MigrationBuilder migrationBuilder,
            List<string> resourcePath, string schema = "em2s")
        {
            foreach (var path in resourcePath)
            {
                // A resource name that is not found gives a null stream, which ExecuteSql skips
                // without adding any SQL.
                using (var stream = Assembly.GetManifestResourceStream(path))
                {
                    ExecuteSql(migrationBuilder, stream, schema);
                }
            }
        }

        private static void ExecuteSql(MigrationBuilder migrationBuilder, Stream stream, string schema)
        {
            if (stream != null)
            {
                using (var reader = new StreamReader(stream))
                {
                    var sql = reader.ReadToEnd();
                    sql = sql.Replace("@schemaName", schema);

                    // Each script becomes its own Sql operation, added in the order the paths
                    // appear in the list.
                    migrationBuilder.Sql(sql);
                }
            }
        }
    }
}
