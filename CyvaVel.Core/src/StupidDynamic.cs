/*
 * Declares plain value holders: one generic class for each count of values from one to seventeen,
 * plus an empty non-generic class of the same name. Each generic class has one read-write
 * auto-property per type parameter, vN of type VN, no declared constructor and the [Serializable]
 * mark. Nothing is shared between instances, and no order of calls applies.
 */
namespace CyvaVel.Core

{


    /// <summary>
    /// Has no members and no [Serializable]. Reflection names it StupidDynamic and the generic ones
    /// StupidDynamic`1 to StupidDynamic`17, so all of them are distinct types.
    /// </summary>
    public class StupidDynamic

    {
    }

    /// <summary>
    /// Properties start at default(V0), which is null for reference types and 0 for numbers, until
    /// they are set.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0>

    {
        public V0 v0 { get; set; }

    }

    /// <summary>
    /// Filled by an object initializer, e.g. new StupidDynamic&lt;int, string&gt; { v0 = 1, v1 =
    /// "a" }.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1>

    {
        public V0 v0 { get; set; }

        /// <summary>
        /// Independent of v0; each property has its own backing field.
        /// </summary>
        public V1 v1 { get; set; }

    }

    /// <summary>
    /// For binary serialization the attribute covers only this class. A value in v0 to v2 whose
    /// runtime type is not serializable makes serialization throw a SerializationException.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

    }

    /// <summary>
    /// Auto-properties serialize through compiler-generated backing fields named after them.
    /// Renaming a property therefore changes the stored shape, and data stored before the rename no
    /// longer maps onto it.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

    }

    /// <summary>
    /// Each arity is a separate type, so a member added here does not appear on the four- or
    /// six-value classes.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

    }

    /// <summary>
    /// The property index always equals the type parameter index: v5 has type V5.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

    }

    /// <summary>
    /// Setters only store the value, with no validation or change notification.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

    }

    /// <summary>
    /// Unlike System.Tuple, which nests values past the seventh in a Rest element, all eight values
    /// here sit in flat properties.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

    }

    /// <summary>
    /// With no constructor, type arguments cannot be inferred, so all nine are written out at each
    /// use.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

    }

    /// <summary>
    /// Ten values, v0 to v9, in the same pattern.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

    }

    /// <summary>
    /// Same-named properties on different arities are unrelated members, so code that reads v0 by
    /// reflection must look it up on each closed type.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

    }

    /// <summary>
    /// Twelve values, v0 to v11.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

    }

    /// <summary>
    /// Thirteen values, v0 to v12. A property holding a reference type stores the same object the
    /// caller passed in, and no copy is made.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

        public V12 v12 { get; set; }

    }

    /// <summary>
    /// Fourteen values, v0 to v13.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

        public V12 v12 { get; set; }

        public V13 v13 { get; set; }

    }

    /// <summary>
    /// Fifteen values, v0 to v14.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13, V14>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

        public V12 v12 { get; set; }

        public V13 v13 { get; set; }

        public V14 v14 { get; set; }

    }

    /// <summary>
    /// Sixteen values, v0 to v15.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13, V14, V15>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

        public V12 v12 { get; set; }

        public V13 v13 { get; set; }

        public V14 v14 { get; set; }

        public V15 v15 { get; set; }

    }

    /// <summary>
    /// Seventeen values, v0 to v16, the largest arity declared.
    /// </summary>
    [System.Serializable]

    public class StupidDynamic<V0, V1, V2, V3, V4, V5, V6, V7, V8, V9, V10, V11, V12, V13, V14, V15, V16>

    {
        public V0 v0 { get; set; }

        public V1 v1 { get; set; }

        public V2 v2 { get; set; }

        public V3 v3 { get; set; }

        public V4 v4 { get; set; }

        public V5 v5 { get; set; }

        public V6 v6 { get; set; }

        public V7 v7 { get; set; }

        public V8 v8 { get; set; }

        public V9 v9 { get; set; }

        public V10 v10 { get; set; }

        public V11 v11 { get; set; }

        public V12 v12 { get; set; }

        public V13 v13 { get; set; }

        public V14 v14 { get; set; }

        public V15 v15 { get; set; }

        public V16 v16 { get; set; }

    }

}
