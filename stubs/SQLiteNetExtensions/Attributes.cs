// Stand-in for the SQLiteNetExtensions package (not served here): the relationship attributes
// and CascadeOperation that the project's data classes carry. A relationship property is not a
// column, so each relationship attribute is an sqlite-net IgnoreAttribute; a foreign key is an
// indexed column. ReadOperations.cs fills the relationships when rows are read.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType) { ForeignType = foreignType; }

        public Type ForeignType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseProperty)
        {
            ForeignKey = foreignKey;
            InverseProperty = inverseProperty;
        }

        public string ForeignKey { get; }
        public string InverseProperty { get; }
        public CascadeOperation CascadeOperations { get; set; }
        public bool ReadOnly { get; set; }
    }

    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null, string inverseProperty = null) : base(foreignKey, inverseProperty) { }
    }

    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string foreignKey = null, string inverseProperty = null) : base(foreignKey, inverseProperty) { }
    }

    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null) : base(foreignKey, inverseProperty) { }
    }

    public class ManyToManyAttribute : RelationshipAttribute
    {
        public ManyToManyAttribute(Type intermediateType, string inverseForeignKey = null, string inverseProperty = null)
            : base(null, inverseProperty)
        {
            IntermediateType = intermediateType;
            InverseForeignKey = inverseForeignKey;
        }

        public Type IntermediateType { get; }
        public string InverseForeignKey { get; }
    }
}
