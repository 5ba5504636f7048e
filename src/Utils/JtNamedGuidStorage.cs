using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace LAYER.Utils
{
    /// <summary>
    /// Keeps a GUID in the document's extensible storage, on a DataStorage element that carries
    /// the storage name.
    /// </summary>
    public static class JtNamedGuidStorage
    {
        private static readonly Guid SchemaGuid = new Guid("a3c6f1e2-5b7d-4e8f-9c0a-1d2e3f4a5b6c");
        private const string SchemaName = "JtNamedGuidStorage";
        private const string FieldName = "Guid";

        /// <summary>
        /// Reads the GUID stored under the name. When there is none and create is set, a new GUID
        /// is stored in a transaction. Returns whether a GUID was found or created.
        /// </summary>
        public static bool Get(Document doc, string name, out Guid guid, bool create)
        {
            guid = Guid.Empty;
            Schema schema = GetSchema();

            DataStorage storage = new FilteredElementCollector(doc)
                .OfClass(typeof(DataStorage))
                .Cast<DataStorage>()
                .FirstOrDefault(d => d.Name == name && d.GetEntity(schema).IsValid());

            if (storage != null)
            {
                guid = storage.GetEntity(schema).Get<Guid>(FieldName);
                return true;
            }

            if (!create)
            {
                return false;
            }

            using (Transaction transaction = new Transaction(doc, "Create " + name + " id"))
            {
                transaction.Start();
                storage = DataStorage.Create(doc);
                storage.Name = name;
                guid = Guid.NewGuid();
                Entity entity = new Entity(schema);
                entity.Set<Guid>(FieldName, guid);
                storage.SetEntity(entity);
                transaction.Commit();
            }

            return true;
        }

        private static Schema GetSchema()
        {
            Schema schema = Schema.Lookup(SchemaGuid);
            if (schema == null)
            {
                SchemaBuilder builder = new SchemaBuilder(SchemaGuid);
                builder.SetSchemaName(SchemaName);
                builder.AddSimpleField(FieldName, typeof(Guid));
                schema = builder.Finish();
            }

            return schema;
        }
    }
}
