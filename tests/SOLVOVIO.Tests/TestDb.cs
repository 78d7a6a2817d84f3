using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Runtime.Serialization;
using SOLVOVIO.Model;

namespace SOLVOVIO.Tests
{
    /// <summary>
    /// A RepeatBillingDB made without running DbContext's constructor, with in-memory sets: under
    /// Mono an assembly that holds WPF windows can't list its types, which a real context does
    /// first.
    /// </summary>
    public class TestDb : RepeatBillingDB
    {
        private TestDb() : base("name=none")
        {
        }

        public int Saves { get; private set; }

        public override int SaveChanges()
        {
            Saves++;
            return 0;
        }

        public static TestDb Create()
        {
            var db = (TestDb)FormatterServices.GetUninitializedObject(typeof(TestDb));
            db.PostedInvoiceMsts = new TestSet<PostedInvoiceMst>(pim => pim.Post_Number);
            return db;
        }
    }

    public class TestSet<T> : DbSet<T> where T : class
    {
        private readonly Func<T, object> _key;

        public TestSet(Func<T, object> key)
        {
            _key = key;
        }

        public List<T> Items { get; } = new List<T>();

        public override T Add(T entity)
        {
            Items.Add(entity);
            return entity;
        }

        public override T Find(params object[] keyValues)
        {
            return Items.SingleOrDefault(item => Equals(_key(item), keyValues[0]));
        }
    }
}
