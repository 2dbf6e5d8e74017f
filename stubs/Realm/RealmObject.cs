// Stands in for Realm's RealmObject base and [PrimaryKey]: plain classes here; the store tracks which instances it holds.
using System;

namespace Realms
{
    /// <summary>
    /// Base of every stored model. It has no public members, so serializers see only the model's
    /// own properties.
    /// </summary>
    public abstract class RealmObject
    {
    }

    /// <summary>Marks the property whose value identifies an object of its type in the store.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }
}
