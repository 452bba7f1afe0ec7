// Part of the EntityFramework6.Npgsql stand-in: PostgreSQL for EF's command trees. Values become parameters,
// or literals without a parameter collection (migrations).
using System;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Npgsql
{
    internal class NpgsqlSqlGenerator(NpgsqlParameterCollection parameters)
    {
        internal static string Quote(string name) =>
            "\"" + name.Replace("\"", "\"\"") + "\"";

        internal string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Sql(query.Query);
                case DbInsertCommandTree insert:
                    var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + Sql(insert.Target.Expression)
                        + " (" + string.Join(", ", clauses.Select(clause => Column(clause.Property))) + ") VALUES ("
                        + string.Join(", ", clauses.Select(clause => Sql(clause.Value))) + ")";
                case DbUpdateCommandTree update:
                    return "UPDATE " + From(update.Target) + " SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(clause => Column(clause.Property) + " = " + Sql(clause.Value)))
                        + " WHERE " + Sql(update.Predicate);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + From(delete.Target) + " WHERE " + Sql(delete.Predicate);
            }
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        private static string Column(DbExpression property) =>
            Quote(((DbPropertyExpression)property).Property.Name);

        private string From(DbExpressionBinding input) =>
            From(input.Expression, input.VariableName);

        private string From(DbExpression input, string alias)
        {
            var sql = Sql(input);
            return (input is DbScanExpression ? sql : "(" + sql + ")") + " AS " + Quote(alias);
        }

        /// <summary>
        /// Translates only the cases listed below. Comparisons other than equality, OR, joins,
        /// functions, and grouping with keys or with aggregates other than COUNT all throw
        /// NotSupportedException in this stub, whereas the real package's generator translates
        /// them.
        /// </summary>
        private string Sql(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return Quote(scan.Target.Schema) + "." + Quote(scan.Target.Table);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);
                case DbProjectExpression project when project.Projection.ResultType.EdmType is RowType row:
                    return "SELECT " + string.Join(", ", ((DbNewInstanceExpression)project.Projection).Arguments
                            .Select((argument, i) => Sql(argument) + " AS " + Quote(row.Properties[i].Name)))
                        + " FROM " + From(project.Input);
                case DbSortExpression sort:
                    return "SELECT * FROM " + From(sort.Input) + " ORDER BY "
                        + string.Join(", ", sort.SortOrder.Select(key => Sql(key.Expression) + (key.Ascending ? "" : " DESC")));
                case DbLimitExpression limit:
                    return Sql(limit.Argument) + " LIMIT " + Sql(limit.Limit);
                case DbGroupByExpression group when group.Keys.Count == 0
                    && group.Aggregates.All(aggregate => ((DbFunctionAggregate)aggregate).Function.Name == "Count"):
                    var names = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    return "SELECT " + string.Join(", ", group.Aggregates.Select((aggregate, i) =>
                            "CAST(COUNT(" + Sql(aggregate.Arguments.Single()) + ") AS int4) AS " + Quote(names[i].Name)))
                        + " FROM " + From(group.Input.Expression, group.Input.VariableName);
                case DbNewInstanceExpression collection when collection.ResultType.EdmType is CollectionType:
                    return "SELECT " + Sql(collection.Arguments.Single());
                case DbCaseExpression condition:
                    return "CASE" + string.Concat(condition.When.Select((when, i) => " WHEN " + Sql(when) + " THEN " + Sql(condition.Then[i])))
                        + " ELSE " + Sql(condition.Else) + " END";
                case DbNotExpression not:
                    return "(NOT " + Sql(not.Argument) + ")";
                case DbIsEmptyExpression empty:
                    return "(NOT EXISTS (" + Sql(empty.Argument) + "))";
                case DbBinaryExpression binary when binary.ExpressionKind == DbExpressionKind.Equals || binary is DbAndExpression:
                    return "(" + Sql(binary.Left) + (binary is DbAndExpression ? " AND " : " = ") + Sql(binary.Right) + ")";
                case DbPropertyExpression property:
                    return Sql(property.Instance) + "." + Quote(property.Property.Name);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    return Value(constant.Value);
            }
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        private string Value(object value)
        {
            if (parameters != null)
            {
                return "@" + parameters.AddWithValue("c" + parameters.Count, value).ParameterName;
            }
            // Without a parameter collection, only string and byte-array constants become literals
            // and any other type throws, unlike the real generator, which also writes numeric,
            // boolean and date constants.
            switch (value)
            {
                case string text:
                    return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes:
                    return "'\\x" + Convert.ToHexString(bytes) + "'";
            }
            throw new NotSupportedException(value.GetType().Name);
        }
    }
}
