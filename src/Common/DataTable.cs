/*
 * Stores loosely typed data in a container that holds both string-keyed entries and
 * integer-indexed slots, each wrapped in a Value that keeps a primitive kind in overlapping
 * storage or a reference in a separate field. Typed access goes through the generic Get, TryGet,
 * Set and Add methods, which call per-type conversion delegates in Reader<T> and Writer<T>.
 * Touching any Reader<T> fills in the readers for the built-in types, and touching any Writer<T>
 * does the same for writers; other types fall back to storing or casting the UserData reference.
 * For the built-in kinds, a missing or mismatched entry reads as zero, false, an empty string or
 * null rather than failing. Nested tables are held by reference when set but deep-copied by the
 * copy constructors, and ToString renders the whole tree as indented text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Common {

    public class DataTable {
        /// <summary>
        /// Holds one tagged value, where type says which member of _val or obj is live. Numeric,
        /// bool and Vector2 kinds share the bytes of _val, while strings, tables and user data live
        /// in obj. A Value made by the default constructor is Nil until a Set call gives it a kind.
        /// </summary>
        public class Value {
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
            private struct __Value {
                [System.Runtime.InteropServices.FieldOffset(0)]
                internal bool bVal;
                [System.Runtime.InteropServices.FieldOffset(0)]
                internal int iVal;
                [System.Runtime.InteropServices.FieldOffset(0)]
                internal Int64 iVal64;
                [System.Runtime.InteropServices.FieldOffset(0)]
                internal double dVal;
                [System.Runtime.InteropServices.FieldOffset(0)]
                internal UnityEngine.Vector2 vec2;
            }

            __Value _val;
            DataType type;
            /// <summary>
            /// Reference payload for String, Table and UserData; the numeric setters clear it when
            /// they change the kind, so an old reference is not kept alive.
            /// </summary>
            object obj;

            public DataType valueType
            {
                get { return type; }
            }


            public Value() { type = DataType.Nil; }
            public Value(bool value) { type = DataType.Bool; _val.bVal = value; }

            public Value(int value) { type = DataType.Integer; _val.iVal = value; }
            public Value(Int64 value) { type = DataType.Int64; _val.iVal64 = value; }

            public Value(double value) { type = DataType.Double; _val.dVal = value; }

            public Value(ref Int64 value) { type = DataType.Int64; _val.iVal64 = value; }
            public Value(ref double value) { type = DataType.Double; _val.dVal = value; }

            public Value(UnityEngine.Vector2 value) { type = DataType.Vector2; _val.vec2 = value; }
            public Value(ref UnityEngine.Vector2 value) { type = DataType.Vector2; _val.vec2 = value; }

            /// <summary>
            /// A null string is stored as empty here, whereas Set(string) stores the argument as
            /// given.
            /// </summary>
            public Value(string value) { type = DataType.String; obj = value == null ? string.Empty : value; }

            public Value(DataTable value) { type = DataType.Table; obj = value; }

            public Value(Value other) {
                type = other.type;
                if (type != DataType.Table) {
                    obj = other.obj;
                    // Copying the 8-byte iVal64 carries over whichever union member is live,
                    // including a Vector2 or a bool; obj is shared, so a String or UserData copy
                    // points at the same object.
                    _val.iVal64 = other._val.iVal64;
                } else {
                    // A table is deep-copied so the new Value owns its own nested table; changes
                    // to the copy never reach the source. A Table value holding null stays null.
                    obj = other.ToTable() == null ? null : new DataTable(other.ToTable());
                }
            }

            /// <summary>
            /// Numbers are true when nonzero, so NaN counts as true. Strings go through
            /// bool.TryParse, which accepts only true or false in any letter case, so "1" or "yes"
            /// read as false. Nil, Table, UserData and Vector2 always give false.
            /// </summary>
            public bool ToBoolean()
            {
                if (type == DataType.Bool)
                    return _val.bVal;

                if (type == DataType.Double)
                {
                    if (_val.dVal == 0)
                        return false;

                    return true;
                }
                else if (type == DataType.Integer)
                {
                    if (_val.iVal == 0)
                        return false;

                    return true;
                }
                else if (type == DataType.Int64)
                {
                    if (_val.iVal64 == 0)
                        return false;

                    return true;
                }
                else if (type == DataType.String)
                {
                    if (System.Boolean.TryParse(obj as string, out bool result))
                        return result;

                    return false;
                }

                return false;
            }
            /// <summary>
            /// Doubles are cast, truncating toward zero: 2.9 gives 2 and -2.9 gives -2. Strings
            /// must parse as a whole integer, so "3.5" yields 0, as do Nil, Table, UserData and
            /// Vector2.
            /// </summary>
            public Int64 ToInt64()
            {
                if (type == DataType.Integer)
                    return _val.iVal;

                if (type == DataType.Double)
                    return (Int64)_val.dVal;

                if (type == DataType.Int64)
                    return _val.iVal64;

                if (type == DataType.Bool)
                    if (_val.bVal)
                        return 1;
                    else
                        return 0;
                else if (type == DataType.String)
                {
                    if (Int64.TryParse(obj as string, out var num))
                        return num;

                    return 0;
                }

                return 0;
            }
            /// <summary>
            /// Same rules as ToInt64 but narrowed to int: in an unchecked context an Int64 keeps
            /// its low 32 bits, so 4294967297 reads as 1, and strings outside the int range fail to
            /// parse and give 0.
            /// </summary>
            public int ToInteger()
            {
                if (type == DataType.Integer)
                    return _val.iVal;

                if (type == DataType.Double)
                    return (int)_val.dVal;

                if (type == DataType.Int64)
                    return (int)_val.iVal64;

                if (type == DataType.Bool)
                    if (_val.bVal)
                        return 1;
                    else
                        return 0;
                else if (type == DataType.String)
                {
                    if (System.Int32.TryParse(obj as string, out var num))
                        return num;

                    return 0;
                }

                return 0;
            }
            /// <summary>
            /// Widens every numeric kind to double, so an Int64 beyond 2^53 may lose its lowest
            /// digits. Strings parse with double.TryParse under the current culture, so the
            /// accepted decimal separator depends on the thread's culture.
            /// </summary>
            public double ToNumber()
            {
                if (type == DataType.Double)
                    return _val.dVal;

                if (type == DataType.Integer)
                    return (double)_val.iVal;

                if (type == DataType.Int64)
                    return _val.iVal64;

                if (type == DataType.Bool)
                    if (_val.bVal)
                        return 1;
                    else
                        return 0;
                else if (type == DataType.String)
                {
                    if (double.TryParse(obj as string, out var num))
                        return num;

                    return 0;
                }

                return 0;
            }
            /// <summary>
            /// Numbers and bools use their default ToString, so doubles follow the current culture
            /// and bools print True or False. Nil and a Table holding null both print "null"; a
            /// non-null nested table is rendered at indent level 0. A String set to null through
            /// Set(string) comes back as null.
            /// </summary>
            public override string ToString()
            {
                if (type == DataType.String)
                    return obj as string;

                if (type == DataType.Integer)
                    return _val.iVal.ToString();

                if (type == DataType.Int64)
                    return _val.iVal64.ToString();

                if (type == DataType.Double)
                    return _val.dVal.ToString();

                if (type == DataType.Bool)
                    return _val.bVal.ToString();

                if (type == DataType.Vector2)
                    return _val.vec2.ToString();

                if (type == DataType.UserData)
                    return obj.ToString();

                if (type == DataType.Table)
                {
                    var table = obj as DataTable;
                    if (table == null)
                        return "null";

                    return table.ToString(0);
                }

                return "null";
            }
            /// <summary>
            /// Any non-Table kind gives null, the same result as a Table slot holding null, so
            /// callers cannot tell the two apart from this call.
            /// </summary>
            public DataTable ToTable()
            {
                if (type == DataType.Table)
                    return obj as DataTable;
                return null;
            }
            public object ToUserData()
            {
                if (type == DataType.UserData)
                    return obj;
                return null;
            }
            /// <summary>
            /// Any other kind gives Vector2.zero rather than failing.
            /// </summary>
            public UnityEngine.Vector2 ToVector2()
            {
                if (type == DataType.Vector2)
                    return _val.vec2;
                return UnityEngine.Vector2.zero;
            }

            /// <summary>
            /// Accepts any object, including null or a boxed value type, and replaces whatever kind
            /// was held before.
            /// </summary>
            public void SetUserData(object val)
            {
                type = DataType.UserData;
                obj = val;
            }
            /// <summary>
            /// Each numeric setter clears obj only when the kind changes; writing just the one
            /// union member is enough because the others share its bytes and are ignored once type
            /// is set.
            /// </summary>
            public void Set(bool val) { if (type != DataType.Bool) { type = DataType.Bool; obj = null; } _val.bVal = val; }
            public void Set(int val) { if (type != DataType.Integer) { type = DataType.Integer; obj = null; } _val.iVal = val; }
            public void Set(Int64 val) { if (type != DataType.Int64) { type = DataType.Int64; obj = null; } _val.iVal64 = val; }
            public void Set(ref Int64 val) { if (type != DataType.Int64) { type = DataType.Int64; obj = null; } _val.iVal64 = val; }
            public void Set(double val) { if (type != DataType.Double) { type = DataType.Double; obj = null; } _val.dVal = val; }
            public void Set(ref double val) { if (type != DataType.Double) { type = DataType.Double; obj = null; } _val.dVal = val; }
            /// <summary>
            /// A float is widened and stored as Double, so reading back as float is exact, but
            /// ToString shows the double's longer digits.
            /// </summary>
            public void Set(float val) { if (type != DataType.Double) { type = DataType.Double; obj = null; } _val.dVal = val; }
            /// <summary>
            /// The String and Table setters assign obj without touching _val; the stale union bytes
            /// go unused because type now points at obj.
            /// </summary>
            public void Set(string val) { type = DataType.String; obj = val; }
            public void Set(DataTable val) { type = DataType.Table; obj = val; }

            public void Set(UnityEngine.Vector2 val) { if (type != DataType.Vector2) { type = DataType.Vector2; obj = null; } _val.vec2 = val; }
            public void Set(ref UnityEngine.Vector2 val) { if (type != DataType.Vector2) { type = DataType.Vector2; obj = null; } _val.vec2 = val; }

            /// <summary>
            /// Each Get overload delegates to a To* conversion, so none of them fail; mismatches
            /// fall back to zero, false, "null" or null.
            /// </summary>
            public void Get(out bool val) { val = ToBoolean(); }
            public void Get(out int val) { val = ToInteger(); }
            public void Get(out Int64 val) { val = ToInt64(); }
            public void Get(out double val) { val = ToNumber(); }
            public void Get(out float val) { val = (float)ToNumber(); }
            public void Get(out string val) { val = ToString(); }
            public void Get(out DataTable val) { val = ToTable(); }
        }

        /// <summary>
        /// Nil is 0, so a default DataType and a fresh Value both mean empty, and Contains uses Nil
        /// as its match-any-kind wildcard.
        /// </summary>
        public enum DataType {
            Nil = 0,
            UserData = 1,
            Bool = 2,
            Integer = 3,
            Int64 = 4,
            Double = 5,
            String = 6,
            Table = 7,
            Vector2 = 8,
        }

        /// <summary>
        /// Both collections are created lazily by _CheckTable and _CheckArray, so readers must
        /// treat null as empty. Entries in m_table are never null because every insertion adds a
        /// new Value.
        /// </summary>
        Dictionary<string, Value> m_table;
        /// <summary>
        /// Slots may be null (padding added by Set with a large index) or the shared Nil default
        /// (left by Remove); GetValue(int) treats both as absent.
        /// </summary>
        List<Value> m_array;

        /// <summary>
        /// This one Nil instance is shared by every slot cleared through Remove. Set&lt;T&gt; gives
        /// such a slot a Value of its own, so the other removed slots stay absent.
        /// </summary>
        Value m_defaultValue = new Value();


        /// <summary>
        /// Holds, for each closed type T, the delegate that turns a Value into T; invoke prefers
        /// the registered _invoke and falls back to _default.
        /// </summary>
        public class Reader<T> {
            internal static Func<Value, T> _invoke;
            internal static Func<Value, T> _default;

            public static Func<Value, T> invoke
            {
                get
                {
                    return _invoke != null ? _invoke : _default;
                }
            }

            static Reader() {
                _invoke = null;
                // The fallback casts the UserData reference. For a reference type, a non-UserData
                // value gives null. For an unregistered value type, that null or an object of
                // another type makes the cast throw.
                _default = val => (T)val.ToUserData();
                // _invoke is cleared before DoInit runs ReaderInit's static constructor, which
                // assigns _invoke for the built-in types. Swapping these two steps would wipe the
                // registration for whichever Reader<T> was touched first. DoInit is empty, so
                // calling it only forces that static constructor to run.
                ReaderInit.DoInit();
            }
        }

        /// <summary>
        /// Mirrors Reader&lt;T&gt;: the default writer stores the argument as UserData, boxing
        /// value types.
        /// </summary>
        public class Writer<T> {
            internal static Action<Value, T> _invoke;
            internal static Action<Value, T> _default;

            public static Action<Value, T> invoke
            {
                get
                {
                    return _invoke != null ? _invoke : _default;
                }
            }

            static Writer() {
                _invoke = null;
                _default = (Value val, T value) => {
                    val.SetUserData(value);
                };
                // As in Reader<T>, _invoke must be reset before WriterInit runs, so that its
                // registration for this T survives.
                WriterInit.DoInit();
            }
        }

        /// <summary>
        /// Registers readers for the built-in types. Touching Reader&lt;X&gt; here runs
        /// Reader&lt;X&gt;'s own static constructor. Its nested DoInit call returns at once because
        /// ReaderInit is already initializing on this thread, so the assignment made here then
        /// sticks.
        /// </summary>
        internal static class ReaderInit {
            static ReaderInit() {
                Common.DataTable.Reader<bool>._invoke = s => s.ToBoolean();
                Common.DataTable.Reader<char>._invoke = s => (char)s.ToInteger();
                // Narrow types cast the int result, unchecked by default: 300 read as byte gives
                // 44.
                Common.DataTable.Reader<byte>._invoke = s => (byte)s.ToInteger();
                Common.DataTable.Reader<sbyte>._invoke = s => (sbyte)s.ToInteger();
                Common.DataTable.Reader<Int16>._invoke = s => (Int16)s.ToInteger();
                Common.DataTable.Reader<UInt16>._invoke = s => (UInt16)s.ToInteger();
                Common.DataTable.Reader<Int32>._invoke = s => s.ToInteger();
                // Reads through int, matching Writer<UInt32>, which stores (int)v: 4000000000 is
                // stored as -294967296 and cast back to 4000000000.
                Common.DataTable.Reader<UInt32>._invoke = s => (UInt32)s.ToInteger();
                Common.DataTable.Reader<Int64>._invoke = s => s.ToInt64();
                Common.DataTable.Reader<UInt64>._invoke = s => (UInt64)s.ToInt64();
                Common.DataTable.Reader<string>._invoke = s => s.ToString();
                Common.DataTable.Reader<float>._invoke = s => (float)s.ToNumber();
                Common.DataTable.Reader<double>._invoke = s => s.ToNumber();
                Common.DataTable.Reader<DataTable>._invoke = s => s.ToTable();
                // object reads only UserData, so Get<object> on a number or string returns null.
                Common.DataTable.Reader<object>._invoke = s => s.ToUserData();
                Common.DataTable.Reader<UnityEngine.Vector2>._invoke = s => s.ToVector2();
            }

            public static void DoInit() { }
        }

        internal static class WriterInit {
            /// <summary>
            /// The Value.Set overload is picked by the static type of v. byte, sbyte, Int16 and
            /// UInt16 convert implicitly and land in Set(int), and char is stored as its code, so
            /// 'A' becomes 65.
            /// </summary>
            static WriterInit() {
                Common.DataTable.Writer<bool>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<char>._invoke = (s, v) => s.Set((int)v);
                Common.DataTable.Writer<byte>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<sbyte>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<Int16>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<UInt16>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<Int32>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<UInt32>._invoke = (s, v) => s.Set((int)v);
                Common.DataTable.Writer<Int64>._invoke = (s, v) => s.Set(ref v);
                // A UInt64 above Int64.MaxValue wraps to a negative Int64 and reads back unchanged
                // through Reader<UInt64>.
                Common.DataTable.Writer<UInt64>._invoke = (s, v) => s.Set((Int64)v);
                Common.DataTable.Writer<string>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<float>._invoke = (s, v) => s.Set(v);
                Common.DataTable.Writer<double>._invoke = (s, v) => s.Set(ref v);
                Common.DataTable.Writer<DataTable>._invoke = (s, v) => s.Set(v);
                // Anything written as object becomes UserData, even a string or a number, so
                // Contains(name, DataType.String) is false and reading it as string goes through
                // obj.ToString.
                Common.DataTable.Writer<object>._invoke = (s, v) => s.SetUserData(v);
                Common.DataTable.Writer<UnityEngine.Vector2>._invoke = (s, v) => s.Set(ref v);
            }

            public static void DoInit() { }
        }


        public DataTable() { }

        /// <summary>
        /// Array entries are deep-copied through Value's copy constructor, which also deep-copies
        /// nested tables. Null padding slots and null table entries stay null.
        /// </summary>
        public DataTable(DataTable other) {
            if (other.m_array != null) {
                var asize = other.m_array.Count;
                m_array = new List<Value>(asize);
                for (var i = 0; i < asize; ++i)
                    m_array.Add(other.m_array[i] != null ? new Value(other.m_array[i]) : null);
            }
            if (other.m_table != null) {
                m_table = new Dictionary<string, Value>(other.m_table.Count);
                foreach (var kv in other.m_table) {
                    // Keyed entries are never null, so each is deep-copied without a check; the
                    // string keys themselves are shared.
                    m_table.Add(kv.Key, new Value(kv.Value));
                }
            }
        }

        /// <summary>
        /// Called by each writer before it touches its collection; readers test for null instead.
        /// </summary>
        private void _CheckTable() {
            if (m_table == null)
                m_table = new Dictionary<string, Value>();
        }

        private void _CheckArray() {
            if (m_array == null)
                m_array = new List<Value>();
        }

        /// <summary>
        /// Returns the live Value, not a copy, so later Set calls on the same key change it. Once
        /// the table exists, a null name makes the dictionary throw. Unlike the index overload
        /// there is no Nil check, though writers never leave a keyed entry Nil.
        /// </summary>
        public Value GetValue(string name) {
            if (m_table == null)
                return null;

            Value value = null;
            if (m_table.TryGetValue(name, out value)) {
                return value;

            }
            return null;
        }

        /// <summary>
        /// Negative and out-of-range indices, null padding and removed (Nil) slots all read as
        /// absent.
        /// </summary>
        public Value GetValue(int index) {
            if (m_array != null && m_array.Count > index && index >= 0) {
                var val = m_array[index];
                if (val != null && val.valueType != DataType.Nil)
                    return val;
            }
            return null;
        }

        /// <summary>
        /// Absent entries give 0; present ones go through Value.ToInteger, so unparseable strings,
        /// tables and other mismatched kinds give 0 as well.
        /// </summary>
        public int GetInteger(string name) {
            var val = GetValue(name);
            if (val != null)
                return val.ToInteger();
            return 0;
        }

        public int GetInteger(int index) {
            var val = GetValue(index);
            if (val != null)
                return val.ToInteger();
            return 0;
        }

        public double GetNumber(string name) {
            var val = GetValue(name);
            if (val != null)
                return val.ToNumber();
            return 0;
        }

        public double GetNumber(int index) {
            var val = GetValue(index);
            if (val != null)
                return val.ToNumber();
            return 0;
        }

        public bool GetBoolean(string name) {
            var val = GetValue(name);
            return val != null && val.ToBoolean();
        }

        public bool GetBoolean(int index) {
            var val = GetValue(index);
            return val != null && val.ToBoolean();
        }

        /// <summary>
        /// Absent gives an empty string, while a Table entry holding null gives "null" through
        /// Value.ToString.
        /// </summary>
        public string GetString(string name) {
            var val = GetValue(name);
            if (val != null)
                return val.ToString();
            return System.String.Empty;
        }

        public string GetString(int index) {
            var val = GetValue(index);
            if (val != null)
                return val.ToString();
            return System.String.Empty;
        }

        public object GetUserData(string name) {
            var val = GetValue(name);
            if (val != null)
                return val.ToUserData();
            return null;
        }

        public object GetUserData(int index) {
            var val = GetValue(index);
            if (val != null)
                return val.ToUserData();
            return null;
        }

        public DataTable GetTable(string name) {
            var val = GetValue(name);
            if (val != null)
                return val.ToTable();
            return null;
        }

        public DataTable GetTable(int index) {
            var val = GetValue(index);
            if (val != null)
                return val.ToTable();
            return null;
        }

        /// <summary>
        /// Returns true whenever the key exists, even if conversion falls back: a String "abc" read
        /// as int yields 0 and true.
        /// </summary>
        public bool TryGet<T>(string name, out T value) {
            var dv = GetValue(name);
            if (dv != null) {
                value = Reader<T>.invoke(dv);
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Unlike the keyed overload, this also returns false when the converted value is null,
        /// such as an Integer slot read as DataTable or object. Value types are never null here, so
        /// for them only an absent slot gives false.
        /// </summary>
        public bool TryGet<T>(int index, out T value) {
            var dv = GetValue(index);
            if (dv != null) {
                value = Reader<T>.invoke(dv);
                if (value != null)
                    return true;
                return false;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// A missing key gives default(T); a present one uses the registered reader, so a kind
        /// mismatch gives that reader's fallback.
        /// </summary>
        public T Get<T>(string name) {
            var dv = GetValue(name);
            if (dv != null) {
                return Reader<T>.invoke(dv);
            }
            return default(T);
        }

        public T Get<T>(int index) {
            var dv = GetValue(index);
            if (dv != null) {
                return Reader<T>.invoke(dv);
            }
            return default(T);
        }

        /// <summary>
        /// An existing Value is rewritten in place, so its kind can change and any reference
        /// obtained from GetValue sees the new content; a missing key gets a fresh Value.
        /// </summary>
        public void Set<T>(string name, T value) {
            _CheckTable();
            Value dv = null;
            if (m_table.TryGetValue(name, out dv)) {
                Writer<T>.invoke(dv, value);
            } else {
                dv = new Value();
                Writer<T>.invoke(dv, value);
                m_table.Add(name, dv);
            }
        }

        /// <summary>
        /// Only grows the capacity to size. When the capacity is already at least size, TrimExcess
        /// may shrink it toward Count instead. Elements are never added or removed.
        /// </summary>
        public void SetArrayCapacity(int size) {
            _CheckArray();
            if (m_array.Capacity < size) {
                m_array.Capacity = size;
            } else {
                m_array.TrimExcess();
            }
        }

        /// <summary>
        /// Writing past the end pads with null slots: with Count 2 and index 5, diff is 4, so Count
        /// becomes 6 and index 5 exists. A negative index returns false and changes nothing.
        /// </summary>
        public bool Set<T>(int index, T value) {
            if (index < 0)
                return false;
            _CheckArray();
            var diff = index - m_array.Count + 1;
            for (var i = 0; i < diff; ++i)
                m_array.Add(null);
            var val = m_array[index];
            // Padding slots and never-written slots are null, and removed slots hold the shared Nil
            // default, so a Value is made on first write.
            if (val == null || val == m_defaultValue)
                m_array[index] = val = new Value();
            // Writes in place, so a slot Value that a caller holds from GetValue changes too.
            Writer<T>.invoke(val, value);
            return true;
        }

        /// <summary>
        /// With the default Nil it matches any non-Nil entry; otherwise the kind must match
        /// exactly, so an entry stored as Integer is not found as Double.
        /// </summary>
        public bool Contains(string name, DataType type = DataType.Nil) {
            var val = GetValue(name);
            return val != null && ((val.valueType == type && type != DataType.Nil) || (type == DataType.Nil && val.valueType != DataType.Nil));
        }

        public bool Contains(int index, DataType type = DataType.Nil) {
            var val = GetValue(index);
            return val != null && ((val.valueType == type && type != DataType.Nil) || (type == DataType.Nil && val.valueType != DataType.Nil));
        }

        /// <summary>
        /// Unlike Set, this leaves an existing key untouched and returns false.
        /// </summary>
        public bool Add<T>(string name, T value) {
            _CheckTable();
            if (m_table.ContainsKey(name))
                return false;
            var val = new Value();
            Writer<T>.invoke(val, value);
            m_table.Add(name, val);
            return true;
        }

        /// <summary>
        /// Null when no keyed entry was ever written, and empty after ClearTable. The list is a
        /// snapshot, so removing keys while walking it does not disturb the loop.
        /// </summary>
        public List<string> GetTableKeys() {
            if (m_table == null)
                return null;
            return m_table.Keys.ToList();
        }

        public void ClearArray() {
            if (m_array != null)
                m_array.Clear();
        }
        public void ClearTable() {
            if (m_table != null)
                m_table.Clear();
        }

        /// <summary>
        /// Unlike ClearArray, this also releases the array's storage through TrimExcess; the
        /// dictionary keeps its capacity.
        /// </summary>
        public void Clear() {
            if (m_array != null) {
                m_array.Clear();
                m_array.TrimExcess();
            }
            if (m_table != null)
                m_table.Clear();
        }

        /// <summary>
        /// Counts padding and removed slots too, so it is one past the highest index written since
        /// the last clear, not the number of present values.
        /// </summary>
        public int GetArrayCount() {
            if (m_array == null)
                return 0;
            return m_array.Count;
        }

        public int GetTableCount() {
            if (m_table == null)
                return 0;
            return m_table.Count;
        }

        /// <summary>
        /// Same as Set: an existing slot is overwritten, unlike Add with a string key.
        /// </summary>
        public bool Add<T>(int index, T value) {
            return Set(index, value);
        }

        /// <summary>
        /// Removes the key outright, so GetTableCount drops; the index form only blanks a slot.
        /// </summary>
        public bool Remove(string name) {
            return m_table != null && m_table.Remove(name);
        }

        /// <summary>
        /// Count stays the same and the slot gets the table's shared Nil Value. It returns true for
        /// any index below Count, even if the slot was already empty.
        /// </summary>
        public bool Remove(int index) {
            if (m_array != null && m_array.Count > index) {
                m_array[index] = m_defaultValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keyed entries come first, each indented by level tabs. The array follows after a blank
        /// line and skips absent slots. A nested table prints a key line ending in a colon, then
        /// its own contents one level deeper and a trailing newline. For example, {a=1, b={c=2}}
        /// renders as a = 1, then b:, then a tab before c = 2, then an empty line.
        /// </summary>
        internal string ToString(int level) {
            StringBuilder sb = new StringBuilder();
            if (m_table != null) {
                foreach (var kv in m_table) {
                    var key = kv.Key;
                    var val = kv.Value;
                    if (level > 0) {
                        sb.Append('\t', level);
                    }

                    if (val.valueType != DataType.Table || val.ToTable() == null) {
                        sb.Append(string.Format("{0} = {1}\n", key, val.ToString()));
                    } else {
                        var tval = val.ToTable();
                        sb.Append(string.Format("{0}:\n", key));
                        sb.Append(string.Format("{0}\n", tval.ToString(level + 1)));
                    }
                }
            }

            if (m_array != null && m_array.Count > 0) {
                sb.Append('\n');
                for (int i = 0; i < m_array.Count; ++i) {
                    var val = m_array[i];
                    if (level > 0) {
                        sb.Append('\t', level);
                    }
                    if (val != null && val.valueType != DataType.Nil) {
                        if (val.valueType != DataType.Table || val.ToTable() == null) {
                            sb.Append(string.Format("[{0}] = {1}\n", i, val.ToString()));
                        } else {
                            var tval = val.ToTable();
                            sb.Append(string.Format("[{0}]:\n", i));
                            sb.Append(string.Format("{0}\n", tval.ToString(level + 1)));
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides object.ToString. A DataTable seen
        /// as object, for example inside string.Format, prints the type name, not this text.
        /// </summary>
        public new string ToString() {
            return ToString(0);
        }
    }
}
