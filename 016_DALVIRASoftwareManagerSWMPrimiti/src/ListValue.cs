/*
 * Holds one selection out of a list unit in one of two forms. The first is a string picked from a
 * DynamicListUnit built from given names. The second is an enum value backed by an EnumListUnit
 * whose dimensions are named by member descriptions. currentValue and m_dimension are kept in
 * step: the selected dimension is the one whose name matches the value, or matches its description
 * for enums. Writes through either Value property or the public string overload end in
 * SetValue(object, object), which raises OnValueChanged with the caller's sender on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <inheritdoc cref="IVirtualValue{TypeValue}"/>
    public class ListValue<inType> : IVirtualValue<inType>, IListValue
    {
        /// <summary>
        /// Set once by a constructor: a DynamicListUnit for string values or an EnumListUnit for
        /// enum values.
        /// </summary>
        private IListUnit m_unit;

        /// <inheritdoc />
        public IUnit Unit
        {
            get => this.m_unit;
        }

        private ISCPISupportDimension m_dimension;

        /// <inheritdoc />
        public IDimension Dimension => this.m_dimension;

        /// <summary>
        /// Kept from construction; for enums, SetValue uses its runtime type to list the enum
        /// members.
        /// </summary>
        private inType initalValue;
        private inType currentValue;
        private string stringValue;

        object IVirtualValue.Value
        {
            get
            {
                return currentValue;
            }
            set
            {
                ((IVirtualValue)this).SetValue(this, value);
            }
        }

        /// <inheritdoc />
        public inType Value
        {
            get => this.currentValue;
            // The result of SetValue is dropped, so assigning a name that is not in the list keeps
            // the old value and raises no event.
            set => this.SetValue(this, (object)value);
        }

        /// <param name="value">Value</param>
        public bool SetValue(object sender, object value)
        {
            // String form: the value must be a string equal to one of the dimension names, and the
            // match becomes both the selected dimension and the value. With names {"Low","High"},
            // "High" selects index 1 and returns true, while "Mid" returns false.
            if (typeof(inType) == typeof(string))
            {
                if (value.GetType() == typeof(inType))
                {
                    if (this.Unit.Dimensions.Any(d => d.Name == value.ToString()))
                    {
                        this.m_dimension = this.Unit.Dimensions.Where(d => d.Name == value.ToString()).FirstOrDefault() as ISCPISupportDimension;
                        this.currentValue = (inType)value;
                        this.OnValueChanged?.Invoke(sender, EventArgs.Empty);
                        return true;
                    }
                    return false;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            // An enum value of exactly inType is stored directly, and its dimension is looked up
            // by the value's description.
            if (value.GetType() == typeof(inType))
            {
                this.m_dimension = this.Unit.Dimensions.Where(d => d.Name == ((Enum)value).GetDescription()).FirstOrDefault() as ISCPISupportDimension;
                this.currentValue = (inType)value;
                this.OnValueChanged?.Invoke(sender, EventArgs.Empty);
                return true;
            }
            // Any other value is treated as text, and the cast throws InvalidCastException if it
            // is not a string. The text is first passed through the GetDescription overload on
            // Type and looked up as a description in the unit.
            this.m_dimension = this.m_unit.GetUnit(this.initalValue.GetType().GetDescription((string)value));
            if (this.m_dimension == null)
            {
                // If the description lookup finds nothing, the text is matched against the enum
                // member names instead. "Fast" finds the member declared as Fast and then its
                // dimension by description. Text that is neither a description nor a name gives
                // false.
                var pseudonyms = new List<string>(Enum.GetNames(typeof(inType)));
                var index = pseudonyms.FindIndex(inDim => inDim == (string)value);
                if (index == -1)
                    return false;
                this.m_dimension = this.m_unit.GetUnit(((Enum)Enum.GetValues(typeof(inType)).GetValue(index)).GetDescription());
            }
            var enumVals = new List<Enum>(Enum.GetValues(this.initalValue.GetType()).Cast<Enum>());
            // The stored value is recovered from the chosen dimension by finding the enum member
            // with the same description, so the value and the dimension name the same member.
            this.currentValue = (inType)(object)enumVals.Find(val => val.GetDescription() == this.m_dimension.Name);
            this.OnValueChanged?.Invoke(sender, EventArgs.Empty);
            return true;
        }

        /// <summary>
        ///     List primitive constructor
        /// </summary>
        /// <param name="_dimensions">Parametrs list in dynamic list from</param>
        /// <param name="_initialValue">Initial parametrs</param>
        public ListValue(string[] _dimensions, string _initialValue)
        {
            // This constructor is only for string lists; any other type argument throws
            // InvalidCastException.
            if (typeof(inType) != typeof(string))
                throw new InvalidCastException();
            this.m_unit = new DynamicListUnit(_dimensions);
            this.initalValue = (inType)(object)_initialValue;
            this.currentValue = this.initalValue;
            // If the initial value is not one of the names, the dimension starts as null and Index
            // reports -1.
            this.m_dimension = this.Unit.Dimensions.Where(d => d.Name == _initialValue).FirstOrDefault() as ISCPISupportDimension;
        }

        /// <summary>
        ///     List primitive constructor
        /// </summary>
        /// <param name="_initialValue">Initial parametrs</param>
        public ListValue(Enum _initialValue)
        {
            // inType must be an enum type, and the cast below throws InvalidCastException when the
            // passed value belongs to a different enum.
            if (!typeof(inType).IsEnum)
                throw new InvalidCastException();
            this.initalValue = (inType)(object)_initialValue;
            this.currentValue = this.initalValue;
            this.m_unit = new EnumListUnit(_initialValue); ;
            this.m_dimension = this.Unit.Dimensions.Where(d => d.Name == ((Enum)(object)this.initalValue).GetDescription()).FirstOrDefault() as ISCPISupportDimension;
        }

        /// <summary>
        ///     Index 
        /// </summary>
        /// <returns>Index</returns>
        public int Index
        {
            get
            {
                int index = -1;
                var a = new List<IDimension>(this.Unit.Dimensions);
                // The lambda compares IDimension references, which matches because m_dimension is
                // taken from this same array; a null dimension gives -1.
                index = a.FindIndex(dim => dim == this.Dimension);
                return index;
            }
        }
        /// <inheritdoc />
        public string DisplayPrecision
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
        /// <inheritdoc />

        public string MenuPrecision
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <inheritdoc />
        public event EventHandler OnValueChanged;

        /// <inheritdoc />
        public override string ToString()
        {
            // Enum values print as their description, which is also their dimension name; other
            // types use their own ToString.
            if (!typeof(inType).IsEnum)
                return this.currentValue.ToString();
            return ((Enum)(object)this.currentValue).GetDescription();
        }

        bool IVirtualValue<inType>.SetValue(object _Sender, inType _Value)
        {
            throw new NotImplementedException();
        }
        /// <inheritdoc />
        public bool SetValue(object _Sender, inType _Value, string _Dimension)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // The options are ignored and the call lands on SetValue(object, object).
            return this.SetValue(_Sender, _Value);
        }

        /// <inheritdoc />
        public bool SetDimension(object _Sender, string _Dimension)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetDimension(object _Sender, int _Dimension)
        {
            // Selects a dimension by position only; currentValue is not updated and no event is
            // raised.
            if (this.m_unit.Dimensions.Length > _Dimension)
            {
                this.m_dimension = this.m_unit.Dimensions[_Dimension] as ISCPISupportDimension;
                return true;
            }
            return false;
        }

        bool IVirtualValue.SetValue(object _Sender, string _Value)
        {
            // Resolves to SetValue(object, object), because explicitly implemented interface
            // members are not reachable through this.
            return this.SetValue(_Sender, _Value);
        }

        /// <inheritdoc />
        public IVirtualValue<inType> Add(IVirtualValue<inType> value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IVirtualValue<inType> Subtract(IVirtualValue<inType> value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IVirtualValue<inType> Multiply(double value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IVirtualValue<inType> Devide(double value)
        {
            throw new NotImplementedException();
        }

        public int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        ///     Is Equal operator
        /// </summary>
        /// <param name="a">This</param>
        /// <param name="b">Other</param>
        /// <returns>is equal</returns>
        public static bool operator ==(ListValue<inType> a, ListValue<inType> b)
        {
            // Two nulls are equal, and null against non-null is not; this check comes before any
            // member is read.
            if ((object)a == null || (object)b == null)
                return ReferenceEquals(a, b);
            if (a.Unit is DynamicListUnit)
            {
                // For list units, both the unit and the selected dimension are compared by
                // content, through the DynamicListUnit and ListDimension operators.
                return (a.Unit as DynamicListUnit) == b.Unit && (a.Dimension as ListDimension) == (b.Dimension as ListDimension);
            }
            // EnumListUnit declares no == operator, so the units here, like the IDimension values,
            // are compared as references.
            return (a.Unit as EnumListUnit) == b.Unit && a.Dimension == b.Dimension;
        }

        /// <summary>
        ///     Is not equal operator
        /// </summary>
        /// <param name="a">This</param>
        /// <param name="b">Other</param>
        /// <returns>is not equal</returns>
        public static bool operator !=(ListValue<inType> a, ListValue<inType> b)
        {
            if ((object)a == null || (object)b == null)
                return !ReferenceEquals(a, b);
            if (a.Unit is DynamicListUnit)
            {
                return !(a == b);
            }
            return (a.Unit as EnumListUnit) != b.Unit || a.Dimension != b.Dimension;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        /// <inheritdoc />
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <inheritdoc />
        public bool SetUnit(object _Sender, IUnit _Unit, string _Dimension)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0)
        {
            throw new NotImplementedException();
        }
    }
}
