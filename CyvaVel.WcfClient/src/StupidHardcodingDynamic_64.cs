/*
 * Holds sixty-four independent untyped values in properties named v0 through v63. Each is a plain
 * auto-property with no logic, validation or link to the others. Nothing in the type reads or
 * writes them, so callers decide what each slot carries and in what order it is filled, and every
 * slot stays null until set. Because the properties are typed object, any value can be stored,
 * boxed value types included, and reading one back needs a cast by the caller.
 */
using System;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// To hardcode reponse of dynamic_64
    /// </summary>
    [Serializable]
    public class StupidHardcodingDynamic_64
    {
        /// <summary>
        /// Slots are numbered from zero, so v0 is the first of sixty-four and v63 the last. A
        /// caller mapping a zero-based position n onto them uses vn; for example, position 5 lands
        /// in v5.
        /// </summary>
        public object v0
        {
            get;
            // Getter and setter are both public and unguarded, so any caller can overwrite a slot
            // at any time, including with null, and the type never notices.
            set;
        }
        public object v1
        {
            get;
            set;
        }
        public object v2
        {
            get;
            set;
        }
        public object v3
        {
            get;
            set;
        }
        public object v4
        {
            get;
            set;
        }
        public object v5
        {
            get;
            set;
        }
        public object v6
        {
            get;
            set;
        }
        public object v7
        {
            get;
            set;
        }
        public object v8
        {
            get;
            set;
        }
        public object v9
        {
            get;
            set;
        }
        public object v10
        {
            get;
            set;
        }
        public object v11
        {
            get;
            set;
        }
        public object v12
        {
            get;
            set;
        }
        public object v13
        {
            get;
            set;
        }
        public object v14
        {
            get;
            set;
        }
        public object v15
        {
            get;
            set;
        }
        public object v16
        {
            get;
            set;
        }
        public object v17
        {
            get;
            set;
        }
        public object v18
        {
            get;
            set;
        }
        public object v19
        {
            get;
            set;
        }
        public object v20
        {
            get;
            set;
        }
        public object v21
        {
            get;
            set;
        }
        public object v22
        {
            get;
            set;
        }
        public object v23
        {
            get;
            set;
        }
        public object v24
        {
            get;
            set;
        }
        public object v25
        {
            get;
            set;
        }
        public object v26
        {
            get;
            set;
        }
        public object v27
        {
            get;
            set;
        }
        public object v28
        {
            get;
            set;
        }
        public object v29
        {
            get;
            set;
        }
        public object v30
        {
            get;
            set;
        }
        /// <summary>
        /// Every slot, this one included, has the same shape, so changing one property's type or
        /// accessors makes it behave differently from its neighbours for any code that treats the
        /// slots uniformly.
        /// </summary>
        public object v31
        {
            get;
            set;
        }
        public object v32
        {
            get;
            set;
        }
        public object v33
        {
            get;
            set;
        }
        public object v34
        {
            get;
            set;
        }
        public object v35
        {
            get;
            set;
        }
        public object v36
        {
            get;
            set;
        }
        public object v37
        {
            get;
            set;
        }
        public object v38
        {
            get;
            set;
        }
        public object v39
        {
            get;
            set;
        }
        public object v40
        {
            get;
            set;
        }
        public object v41
        {
            get;
            set;
        }
        public object v42
        {
            get;
            set;
        }
        public object v43
        {
            get;
            set;
        }
        public object v44
        {
            get;
            set;
        }
        public object v45
        {
            get;
            set;
        }
        public object v46
        {
            get;
            set;
        }
        public object v47
        {
            get;
            set;
        }
        public object v48
        {
            get;
            set;
        }
        public object v49
        {
            get;
            set;
        }
        public object v50
        {
            get;
            set;
        }
        public object v51
        {
            get;
            set;
        }
        public object v52
        {
            get;
            set;
        }
        public object v53
        {
            get;
            set;
        }
        public object v54
        {
            get;
            set;
        }
        public object v55
        {
            get;
            set;
        }
        public object v56
        {
            get;
            set;
        }
        public object v57
        {
            get;
            set;
        }
        public object v58
        {
            get;
            set;
        }
        public object v59
        {
            get;
            set;
        }
        public object v60
        {
            get;
            set;
        }
        public object v61
        {
            get;
            set;
        }
        public object v62
        {
            get;
            set;
        }
        /// <summary>
        /// v63 closes the range, so a sixty-fifth value has no slot here and a caller with more
        /// values has to place the rest elsewhere.
        /// </summary>
        public object v63
        {
            get;
            set;
        }
    }
}
