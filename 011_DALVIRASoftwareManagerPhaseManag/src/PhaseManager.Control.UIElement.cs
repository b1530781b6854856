/*
 * Defines the serializable model of a UI description. Windows and examinations hold flat lists of
 * items, and each item records its parent ID, a list of child IDs and typed properties carrying a
 * numeric type code. A property's code is either passed in or derived from its generic argument.
 * Collections are exposed as live lists, so builders fill the model by adding to them and then
 * hand the whole graph to Json.NET. The Examination converter only writes, and it does so by
 * reflection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Base for elements that own a list of T. The list is protected so subclasses can expose it
    /// under their own names, and the ID and name are fixed at construction.
    /// </summary>
    public class UIElement<T>
    {
        private long _identificator;
        private string _name = string.Empty;
        protected List<T> _list = new List<T>();

        public UIElement(long identificator, string name)
        {
            _identificator = identificator;
            _name = name;
        }

        public long Identificator => _identificator;
        public string Name => _name;
    }


    /// <summary>
    /// A named, typed value attached to an item. Value is the only settable part; the ID, name and
    /// type code stay as constructed.
    /// </summary>
    public class UIElementProperty<T> : IUIElementProperty
    {

        private long _identificator;
        private T _value;
        private long _type;
        private string _name = string.Empty;

        public UIElementProperty(long identificator, string name, T val, long type)
        {
            _identificator = identificator;
            _name = name;
            _value = val;
            _type = type;
        }

        /// <summary>
        /// Takes the type code from T: the UIPropertyType of its element, with the array marker for
        /// lists and arrays (List&lt;string&gt; gives 0xFF80).
        /// </summary>
        public UIElementProperty(long identificator, string name, T val) : this(identificator, name, val, TypeCode(typeof(T))) { }

        /// <summary>
        /// Any array is treated as a collection, and so is any generic type, through its first type
        /// argument. The element's code is ORed with uipArrayOffset, so deeper nesting adds nothing
        /// more because the bit is already set. Every other type maps by its TypeCode, and any type
        /// without a case (char, float, decimal, DateTime and so on) falls back to uipString.
        /// </summary>
        static long TypeCode(System.Type t)
        {
            var element = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
            if (element != null)
                return (long)UIPropertyType.uipArrayOffset | TypeCode(element);
            return (long)(System.Type.GetTypeCode(t) switch
            {
                System.TypeCode.Byte => UIPropertyType.uipByte,
                System.TypeCode.Int16 => UIPropertyType.uipInt16,
                System.TypeCode.UInt16 => UIPropertyType.uipUInt16,
                System.TypeCode.Int32 => UIPropertyType.uipInt32,
                System.TypeCode.UInt32 => UIPropertyType.uipUInt32,
                System.TypeCode.Int64 => UIPropertyType.uipInt64,
                System.TypeCode.UInt64 => UIPropertyType.uipUInt64,
                System.TypeCode.Double => UIPropertyType.uipDouble,
                System.TypeCode.Boolean => UIPropertyType.uipBool,
                _ => UIPropertyType.uipString
            });
        }

        /// <summary>
        /// Json.NET skips Identificator, but ID returns the same field, so the value is still
        /// written once, under the name ID.
        /// </summary>
        [JsonIgnore]
        public long Identificator => _identificator;
        public string Name => _name;
        public long ID => _identificator;
        public T Value { get => _value; set => _value = value; }
        public long Type => _type;
    }


    /// <summary>
    /// A UI item whose inherited list of longs holds the IDs of its child items, so items form a
    /// tree by ID rather than by reference. Parent_ID links back the other way.
    /// </summary>
    public class UIElementItem : UIElement<long>
    {
        private long _parent_id;
        private long _type;
        private ushort _style;
        private uint _hotkey = 0x00EFEFEF;

        protected List<IUIElementProperty> _propertyList = new List<IUIElementProperty>();

        public UIElementItem( long identificator, string name, long type, long parent_id, ushort style, uint hotkey = 0x00EFEFEF ) : base(identificator, name)
        {
            _parent_id = parent_id;
            _type = type;
            _style = style;
            _hotkey = hotkey;
        }

        /// <summary>
        /// Without a style, the item takes the default style of its UI type.
        /// </summary>
        public UIElementItem(long identificator, string name, long type, long parent_id)
            : this(identificator, name, type, parent_id, DALVIRA.SoftwareManager.Abstractions.UIStyleAttribute.GetStyle((DALVIRA.SoftwareManager.Abstractions.UITypeEnum)type)) { }

        public uint HotKey => _hotkey;
        public ushort Style => _style;
        public long Parent_ID => _parent_id;
        public long Type => _type;
        public long Childs_count => _list.Count;
        /// <summary>
        /// Child_IDs and Properties return the item's own lists rather than copies. Adding to them
        /// is how callers build the tree, and the count properties reflect each addition at once.
        /// </summary>
        public List<long> Child_IDs => _list;
        public long Properties_count => _propertyList.Count;
        public List<IUIElementProperty> Properties => _propertyList;
    }


    public class ExaminationList
    {
        private List<Examination> _list = new List<Examination>();

        public ExaminationList() { }
        public long Examinations_count => _list.Count;
        public List<Examination> Examinations => _list;
    }


    public class Examination : UIElement<UIElementItem>
    {
        public Examination(long identificator, string name) : base(identificator, name) { }
        public long Elements_count => _list.Count;
        public List<UIElementItem> Elements => _list;
    }

    /// <summary>
    /// A plain container like ExaminationList: the count and the list read one backing list, and
    /// JSON output carries both.
    /// </summary>
    public class WindowsList
    {
        private List<Window> _list = new List<Window>();

        public WindowsList() { }
        public long Windows_count => _list.Count;
        public List<Window> Windows => _list;
    }

    public class Window : UIElement<UIElementItem>
    {

        public Window(long identificator, string name) : base(identificator, name) { }
        public bool IsModal { get; set; }
        public long Width { get; set; }
        public long Height { get; set; }
        public long Elements_count => _list.Count;
        public List<UIElementItem> Elements => _list;
    }


    /// <summary>
    /// Checks the value with JToken.FromObject, which serializes it once with a default serializer.
    /// Anything that is not a JSON object is written as that token. An object is instead written by
    /// walking the runtime type's public properties through reflection, so attributes such as
    /// JsonIgnore are not consulted.
    /// </summary>
    public class ExaminationConverter : JsonConverter<Examination>
    {

        public override void WriteJson(JsonWriter writer, Examination value, JsonSerializer serializer)
        {

            var token = Newtonsoft.Json.Linq.JToken.FromObject(value);
            if (token.Type != Newtonsoft.Json.Linq.JTokenType.Object)
            {
                token.WriteTo(writer);
                return;
            }

            writer.WriteStartObject();
            foreach (var property in value.GetType().GetProperties())
            {
                writer.WritePropertyName(property.Name);
                var propertyValue = property.GetValue(value);
                // Each value goes through the caller's serializer, so nested items keep its
                // settings and converters.
                serializer.Serialize(writer, propertyValue);
            }
            writer.WriteEndObject();
        }

        public override Examination ReadJson(JsonReader reader, Type objectType, Examination existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// With CanRead false, Json.NET does not use this converter for reading.
        /// </summary>
        public override bool CanRead => false;
    }
}
