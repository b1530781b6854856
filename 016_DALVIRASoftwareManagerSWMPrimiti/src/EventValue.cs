/*
 * Holds a single bool and raises OnValueChanged each time it is written, whether or not the value
 * actually changes. Writes through the Value property or the untyped interface Value pass this
 * object as the event sender, while the two-argument object overload of SetValue passes the
 * caller's sender. Each instance creates its own EventUnit and reports no dimension. String input
 * is read as false only for "0". The arithmetic, comparison, precision, dimension and unit members
 * throw NotImplementedException.
 */
using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <inheritdoc cref="IVirtualValue"/>
    public class EventValue : IVirtualValue<bool>
    {
        private bool myValue;

        /// <inheritdoc />
        public IUnit Unit { get; }

        /// <inheritdoc />
        public bool Value
        {
            get => this.myValue;
            set
            {
                this.myValue = value;
                this.OnValueChanged?.Invoke(this, EventArgs.Empty);
            }

        }

        /// <inheritdoc />
        public IDimension Dimension { get => null; }

        object IVirtualValue.Value
        {
            get => this.myValue;
            set
            {
                // Unboxing requires a boxed bool: a boxed int or a string throws
                // InvalidCastException, and null throws NullReferenceException.
                this.myValue = (bool)value;
                this.OnValueChanged?.Invoke(this, EventArgs.Empty);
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


        /// <summary>
        ///     Primitive constructor
        /// </summary>
        /// <param name="initValue">Initial value</param>
        public EventValue(bool initValue)
        {
            // Each value gets a new EventUnit, but EventUnit equality goes by its fixed ID, so the
            // units of different EventValues still compare equal.
            this.Unit = new EventUnit();
            this.myValue = initValue;
        }

        /// <inheritdoc />
        public IVirtualValue<bool> Add(IVirtualValue<bool> value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public int CompareTo(object obj)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IVirtualValue<bool> Devide(double value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public IVirtualValue<bool> Multiply(double value)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetDimension(object _Sender, string _Dimension)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetDimension(object _Sender, int _Dimension)
        {
            throw new NotImplementedException();
        }

        /// <inheritdoc />
        public bool SetValue(object _Sender, bool _Value)
        {
            // Goes through the Value setter, so the event is raised with this object as sender and
            // the given sender is not used.
            this.Value = _Value;
            return true;
        }
        /// <inheritdoc />
        public bool SetValue(object _Sender, bool _Value, string _Dimension)
        {
            throw new NotImplementedException();
        }
        /// <inheritdoc />
        public bool SetValue(object _Sender, string _Value)
        {
            // Only the exact text "0" gives false; "1", "true", "false" and "" all give true. The
            // cast to object routes the call to the object overload below.
            return this.SetValue(_Sender, (object)(_Value != "0"));
        }

        /// <inheritdoc />
        public bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions)
        {
            // The options are ignored; the text is handled as in the two-argument string overload.
            return this.SetValue(_Sender, _Value);
        }
        /// <inheritdoc />
        public bool SetValue(object _Sender, object _Value)
        {
            // Here the event reports the caller's sender rather than this object, unlike the Value
            // setter.
            this.myValue = (bool)_Value;
            this.OnValueChanged?.Invoke(_Sender, EventArgs.Empty);
            return true;
        }

        /// <inheritdoc />
        public IVirtualValue<bool> Subtract(IVirtualValue<bool> value)
        {
            throw new NotImplementedException();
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
