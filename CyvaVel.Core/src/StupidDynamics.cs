/*
 * Declares two classes that each hold a fixed row of untyped object slots, named v plus a
 * zero-based index, with no behavior beyond get and set. The first has 56 slots (v0 to v55) and
 * the second has 57 (v0 to v56); that one extra slot is the only difference. Neither class derives
 * from the other, so moving data between them means copying each slot separately. Nothing is
 * static or shared, and no call order is required.
 */
namespace CyvaVel.Core {
	/// <summary>
	/// Marks the class for serializers that work on fields; each auto-property has its own backing
	/// field, so every slot is written and read back, including slots that are still null.
	/// </summary>
	[System.Serializable]
	public class StupidDynamic_56 {

		/// <summary>
		/// Every slot is typed object, so a stored value type is boxed and must be cast back to its
		/// exact type on read; a wrong cast throws InvalidCastException. All slots start as null,
		/// because the class has only the implicit parameterless constructor.
		/// </summary>
		public object v0 { get; set; }
		public object v1 { get; set; }
		public object v2 { get; set; }
		public object v3 { get; set; }
		public object v4 { get; set; }
		public object v5 { get; set; }
		public object v6 { get; set; }
		public object v7 { get; set; }
		public object v8 { get; set; }
		public object v9 { get; set; }
		public object v10 { get; set; }
		public object v11 { get; set; }
		public object v12 { get; set; }
		public object v13 { get; set; }
		public object v14 { get; set; }
		public object v15 { get; set; }
		public object v16 { get; set; }
		public object v17 { get; set; }
		public object v18 { get; set; }
		public object v19 { get; set; }
		public object v20 { get; set; }
		public object v21 { get; set; }
		public object v22 { get; set; }
		public object v23 { get; set; }
		public object v24 { get; set; }
		public object v25 { get; set; }
		public object v26 { get; set; }
		public object v27 { get; set; }
		public object v28 { get; set; }
		public object v29 { get; set; }
		public object v30 { get; set; }
		public object v31 { get; set; }
		public object v32 { get; set; }
		public object v33 { get; set; }
		public object v34 { get; set; }
		public object v35 { get; set; }
		public object v36 { get; set; }
		public object v37 { get; set; }
		public object v38 { get; set; }
		public object v39 { get; set; }
		public object v40 { get; set; }
		public object v41 { get; set; }
		public object v42 { get; set; }
		public object v43 { get; set; }
		public object v44 { get; set; }
		public object v45 { get; set; }
		public object v46 { get; set; }
		public object v47 { get; set; }
		public object v48 { get; set; }
		public object v49 { get; set; }
		public object v50 { get; set; }
		public object v51 { get; set; }
		public object v52 { get; set; }
		public object v53 { get; set; }
		public object v54 { get; set; }
		/// <summary>
		/// v55 is the highest slot, giving 56 in all, the same number as in the class name.
		/// </summary>
		public object v55 { get; set; }
	}
	/// <summary>
	/// Has the same serialization marking as the 56-slot class, but it is a separate type, so data
	/// serialized as one class does not deserialize as the other.
	/// </summary>
	[System.Serializable]
	public class StupidDynamic_57 {

		public object v0 { get; set; }
		public object v1 { get; set; }
		public object v2 { get; set; }
		public object v3 { get; set; }
		public object v4 { get; set; }
		public object v5 { get; set; }
		public object v6 { get; set; }
		public object v7 { get; set; }
		public object v8 { get; set; }
		public object v9 { get; set; }
		public object v10 { get; set; }
		public object v11 { get; set; }
		public object v12 { get; set; }
		public object v13 { get; set; }
		public object v14 { get; set; }
		public object v15 { get; set; }
		public object v16 { get; set; }
		public object v17 { get; set; }
		public object v18 { get; set; }
		public object v19 { get; set; }
		public object v20 { get; set; }
		public object v21 { get; set; }
		public object v22 { get; set; }
		public object v23 { get; set; }
		public object v24 { get; set; }
		public object v25 { get; set; }
		public object v26 { get; set; }
		public object v27 { get; set; }
		public object v28 { get; set; }
		public object v29 { get; set; }
		public object v30 { get; set; }
		public object v31 { get; set; }
		public object v32 { get; set; }
		public object v33 { get; set; }
		public object v34 { get; set; }
		public object v35 { get; set; }
		public object v36 { get; set; }
		public object v37 { get; set; }
		public object v38 { get; set; }
		public object v39 { get; set; }
		public object v40 { get; set; }
		public object v41 { get; set; }
		public object v42 { get; set; }
		public object v43 { get; set; }
		public object v44 { get; set; }
		public object v45 { get; set; }
		public object v46 { get; set; }
		public object v47 { get; set; }
		public object v48 { get; set; }
		public object v49 { get; set; }
		public object v50 { get; set; }
		public object v51 { get; set; }
		public object v52 { get; set; }
		public object v53 { get; set; }
		public object v54 { get; set; }
		public object v55 { get; set; }
		/// <summary>
		/// v56 is the one slot this class has beyond the 56-slot class, giving 57 slots from v0 to
		/// v56.
		/// </summary>
		public object v56 { get; set; }
	}
}
