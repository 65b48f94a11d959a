// Stand-in for the attributes of ZeroFormatter (not served by any registry): the marks that choose
// what ZeroFormatterSerializer writes.
using System;

namespace ZeroFormatter
{
    /// <summary>
    /// Marks a class whose [Index] members are serialized; its other members are left out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ZeroFormattableAttribute : Attribute
    {
    }

    /// <summary>
    /// Serialized member; the number, not the name, identifies it in the stored data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IndexAttribute : Attribute
    {
        public int Index { get; }

        public IndexAttribute(int index)
        {
            Index = index;
        }
    }

    /// <summary>
    /// Member never serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreFormatAttribute : Attribute
    {
    }

    /// <summary>
    /// Abstract type stored as one of the listed concrete types, told apart by the [UnionKey] member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UnionAttribute : Attribute
    {
        public Type[] SubTypes { get; }

        public UnionAttribute(params Type[] subTypes)
        {
            SubTypes = subTypes;
        }
    }

    /// <summary>
    /// Member whose value tells which union type an object is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnionKeyAttribute : Attribute
    {
    }
}
