/*
 * Compiles Entity SQL to store SQL through the program's own connection string and compares the
 * classes with the model's conceptual entity types.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    /// <summary>
    /// The database model loads and maps: queries that the jobs run turn into SQL over the tables
    /// and columns of the database, without a server. Mono can't list the types of an assembly
    /// that holds WPF windows, so the classes are checked against the model by reflection rather
    /// than through a DbContext.
    /// </summary>
    public class ModelTests
    {
        static EntityConnection SqlExpressConnection()
        {
            return new EntityConnection(DbHelper.GetSqlExpressConnectionString());
        }

        /// <summary>
        /// ToTraceString gives the SQL that the Entity SQL compiles to without running it, so the
        /// asserts can match the text of the generated query.
        /// </summary>
        static string Sql(string entitySql)
        {
            using (var connection = SqlExpressConnection())
            using (var command = new EntityCommand(entitySql, connection))
            {
                return command.ToTraceString();
            }
        }

        [Fact]
        public void TemplatesDueAndTheirLinesJoinOnTempNumber()
        {
            // NAVIGATE follows the TemplateDtls-to-TemplateMsts association, so the join condition
            // under test comes from the mapping and not from the query.
            string sql = Sql("SELECT VALUE d FROM RepeatBillingDB.TemplateMsts AS t, NAVIGATE(t, RepeatBillingModel.FK_TemplateDtls_TemplateMsts) AS d " +
                             "WHERE t.Completed = false AND t.NextInvoiceDate <= DATETIME'2024-01-31 00:00'");

            Assert.Contains("FROM  [dbo].[TemplateMsts] AS [Extent1]", sql);
            Assert.Contains("INNER JOIN [dbo].[TemplateDtls] AS [Extent2] ON", sql);
            Assert.Contains("([Extent1].[TempNumber] = [Extent2].[TempNumber])", sql);
            Assert.Contains("WHERE ([Extent1].[Completed] = 0) AND ([Extent1].[NextInvoiceDate] <=", sql);
        }

        [Fact]
        public void EveryEntityClassHasThePropertiesOfTheModel()
        {
            using (var connection = SqlExpressConnection())
            {
                var model = connection.GetMetadataWorkspace().GetItems<EntityType>(DataSpace.CSpace);
                // Maps each class name to its entity class by taking the type argument of every
                // generic property on the context, which are its entity sets; two sets of classes
                // with the same name would make ToDictionary throw.
                var names = typeof(RepeatBillingDB).GetProperties().Where(p => p.PropertyType.IsGenericType)
                    .Select(p => p.PropertyType.GetGenericArguments()[0]).ToDictionary(t => t.Name);
                var faults = new List<string>();

                // Equal counts, together with the lookup below, which throws when a model entity
                // has no set, tie the model's entities to the context's sets one to one.
                Assert.Equal(names.Count, model.Count);
                foreach (var entity in model)
                {
                    Type clr = names[entity.Name];
                    foreach (var property in entity.Properties)
                    {
                        var member = clr.GetProperty(property.Name);
                        // The cast expects every scalar property to be primitive; a complex-typed
                        // property would throw here rather than be listed as a fault.
                        var primitive = ((PrimitiveType)property.TypeUsage.EdmType).ClrEquivalentType;
                        // A nullable value column must map to Nullable<T>, e.g. a nullable int
                        // column needs int?, while a nullable string column still maps to string.
                        var expected = primitive.IsValueType && property.Nullable ? typeof(Nullable<>).MakeGenericType(primitive) : primitive;
                        if (member == null || member.PropertyType != expected)
                            faults.Add(entity.Name + "." + property.Name);
                    }
                    // Navigation properties must exist and have virtual getters, which Entity
                    // Framework needs in order to override them in its lazy-loading proxies.
                    foreach (var navigation in entity.NavigationProperties)
                        if (clr.GetProperty(navigation.Name) == null || !clr.GetProperty(navigation.Name).GetGetMethod().IsVirtual)
                            faults.Add(entity.Name + "." + navigation.Name);
                }
                // Faults are collected rather than asserted one by one, so a single run lists
                // every mismatched property.
                Assert.Empty(faults);
            }
        }
    }
}
