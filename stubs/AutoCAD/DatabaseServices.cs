// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices: a drawing held in memory.
// Transactions hand out the objects themselves and roll nothing back; names of table records ignore case.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public readonly struct ObjectId : IEquatable<ObjectId>
    {
        internal ObjectId(DBObject value)
        {
            Value = value;
        }

        internal DBObject Value { get; }

        public static ObjectId Null => default;
        public Database Database => Value?.Database;
        /// <summary>
        /// Only block references get their AutoCAD DXF name INSERT. Other objects get their
        /// upper-cased class name, so an attribute definition gives ATTRIBUTEDEFINITION rather than
        /// AutoCAD's ATTDEF.
        /// </summary>
        public RXClass ObjectClass => new RXClass(Value is BlockReference ? "INSERT" : Value?.GetType().Name.ToUpperInvariant());

        public bool Equals(ObjectId other) => ReferenceEquals(Value, other.Value);
        public override bool Equals(object obj) => obj is ObjectId other && Equals(other);
        public override int GetHashCode() => Value is null ? 0 : Value.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public sealed class Database
    {
        internal Database()
        {
            TransactionManager = new TransactionManager();
            BlockTable blocks = new BlockTable(this);
            LayerTable layers = new LayerTable(this);
            BlockTableId = blocks.ObjectId;
            LayerTableId = layers.ObjectId;
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            layers.Add(new LayerTableRecord { Name = "0" });
        }

        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public TransactionManager TransactionManager { get; }
    }

    public sealed class TransactionManager
    {
        internal TransactionManager()
        {
        }

        public Transaction StartTransaction()
        {
            return new Transaction();
        }
    }

    public sealed class Transaction : IDisposable
    {
        internal Transaction()
        {
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            // The mode is ignored. AutoCAD refuses changes to an object opened for read until
            // UpgradeOpen, but here any object handed out may be changed.
            return id.Value;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        /// <summary>
        /// In AutoCAD, disposing a transaction without Commit aborts it and undoes its changes;
        /// here it does nothing.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class DBObject
    {
        public Database Database { get; internal set; }
        public ObjectId ObjectId => new ObjectId(this);
        public bool IsErased { get; private set; }

        public void UpgradeOpen()
        {
        }

        public void DowngradeOpen()
        {
        }

        public void Erase()
        {
            IsErased = true;
        }

        // Erased objects are left out; the list is copied so that the caller may erase while it walks.
        internal static IEnumerator<ObjectId> IdsOf(IEnumerable<DBObject> objects)
        {
            return objects.Where(o => !o.IsErased).Select(o => o.ObjectId).ToList().GetEnumerator();
        }
    }

    public abstract class Entity : DBObject
    {
        public string Layer { get; set; } = "0";
        public int ColorIndex { get; set; } = 256;

        public void RecordGraphicsModified(bool setModified)
        {
        }
    }

    public class Line : Entity
    {
    }

    public class AttributeDefinition : Entity
    {
        public string Tag { get; set; }
    }

    public class BlockReference : Entity
    {
        private ObjectId dynamicBlockTableRecord;

        /// <summary>
        /// The position is dropped; AutoCAD keeps it as the reference's Position.
        /// </summary>
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            BlockTableRecord = blockTableRecord;
        }

        public ObjectId BlockTableRecord { get; }

        // The host sets it on the anonymous copy of a dynamic block; otherwise it is BlockTableRecord.
        public ObjectId DynamicBlockTableRecord
        {
            get => dynamicBlockTableRecord == ObjectId.Null ? BlockTableRecord : dynamicBlockTableRecord;
            // AutoCAD offers no setter for this property; this one lets code mark a reference as a
            // dynamic block's anonymous copy.
            set => dynamicBlockTableRecord = value;
        }

        public bool IsDynamicBlock => DynamicBlockTableRecord != BlockTableRecord;
        public ObjectId AnonymousBlockTableRecord => IsDynamicBlock ? BlockTableRecord : ObjectId.Null;
    }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get; set; }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private readonly List<SymbolTableRecord> records = new List<SymbolTableRecord>();

        internal SymbolTable(Database database)
        {
            Database = database;
        }

        public ObjectId this[string name] => Find(name)?.ObjectId ?? throw new KeyNotFoundException(name);

        public bool Has(string name)
        {
            return Find(name) != null;
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            record.Database = Database;
            records.Add(record);
            return record.ObjectId;
        }

        private SymbolTableRecord Find(string name)
        {
            return records.FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return IdsOf(records);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class BlockTable : SymbolTable
    {
        internal BlockTable(Database database) : base(database)
        {
        }
    }

    public sealed class LayerTable : SymbolTable
    {
        internal LayerTable(Database database) : base(database)
        {
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public bool IsOff { get; set; }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";

        private readonly List<Entity> entities = new List<Entity>();

        public ObjectId AppendEntity(Entity entity)
        {
            entity.Database = Database;
            entities.Add(entity);
            return entity.ObjectId;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return IdsOf(entities);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
