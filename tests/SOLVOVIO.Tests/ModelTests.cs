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

        static string Sql(string entitySql)
        {
            using (var connection = SqlExpressConnection())
            using (var command = new EntityCommand(entitySql, connection))
            {
                return command.ToTraceString();
            }
        }

        [Fact]
        public void PendingInvoicesOfATemplateReadPostedInvoiceMsts()
        {
            string sql = Sql("SELECT VALUE p FROM RepeatBillingDB.PostedInvoiceMsts AS p WHERE p.TempNumber = 7 AND p.POSTED = false AND p.Held = false");

            Assert.Contains("[dbo].[PostedInvoiceMsts]", sql);
            Assert.Contains("[TempNumber]", sql);
            Assert.Contains("[POSTED]", sql);
        }

        [Fact]
        public void TemplatesDueAndTheirLinesJoinOnTempNumber()
        {
            string sql = Sql("SELECT VALUE d FROM RepeatBillingDB.TemplateMsts AS t, NAVIGATE(t, RepeatBillingModel.FK_TemplateDtls_TemplateMsts) AS d " +
                             "WHERE t.Completed = false AND t.NextInvoiceDate <= DATETIME'2024-01-31 00:00'");

            Assert.Contains("[dbo].[TemplateMsts]", sql);
            Assert.Contains("[dbo].[TemplateDtls]", sql);
            Assert.Contains("[NextInvoiceDate]", sql);
        }

        [Fact]
        public void LocksOfAnEntityReadAppLocksAndPaymentCodesTheirColumn()
        {
            string locks = Sql("SELECT VALUE a FROM RepeatBillingDB.AppLocks AS a WHERE a.LockEntity = 'Template' AND a.EntityID = 3");
            string payments = Sql("SELECT VALUE p FROM RepeatBillingDB.PaymentTypes AS p WHERE p.PaymentType1 = 'DD'");

            Assert.Contains("[dbo].[AppLocks]", locks);
            Assert.Contains("[EntityID]", locks);
            Assert.Contains("[Extent1].[PaymentType]", payments);
            Assert.Contains("'DD'", payments);
        }

        [Fact]
        public void EveryEntityClassHasThePropertiesOfTheModel()
        {
            using (var connection = SqlExpressConnection())
            {
                var model = connection.GetMetadataWorkspace().GetItems<EntityType>(DataSpace.CSpace);
                var names = typeof(RepeatBillingDB).GetProperties().Where(p => p.PropertyType.IsGenericType)
                    .Select(p => p.PropertyType.GetGenericArguments()[0]).ToDictionary(t => t.Name);
                var faults = new List<string>();

                Assert.Equal(names.Count, model.Count);
                foreach (var entity in model)
                {
                    Type clr = names[entity.Name];
                    foreach (var property in entity.Properties)
                    {
                        var member = clr.GetProperty(property.Name);
                        var primitive = ((PrimitiveType)property.TypeUsage.EdmType).ClrEquivalentType;
                        var expected = primitive.IsValueType && property.Nullable ? typeof(Nullable<>).MakeGenericType(primitive) : primitive;
                        if (member == null || member.PropertyType != expected)
                            faults.Add(entity.Name + "." + property.Name);
                    }
                    foreach (var navigation in entity.NavigationProperties)
                        if (clr.GetProperty(navigation.Name) == null || !clr.GetProperty(navigation.Name).GetGetMethod().IsVirtual)
                            faults.Add(entity.Name + "." + navigation.Name);
                }
                Assert.Empty(faults);
            }
        }
    }
}
