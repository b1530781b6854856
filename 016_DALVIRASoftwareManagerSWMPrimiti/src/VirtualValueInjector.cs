/*
 * Wraps one virtual value and forwards reads, writes and arithmetic to it, but exposes its unit
 * through a FiltrableUnit so that dimensions can be hidden. Change events from the source are
 * raised again with this wrapper as sender. Subscribers therefore see the wrapper rather than the
 * inner value.
 */
using System;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// Wrapper for single virtual source. The VirtualValue event may be replaced and unit limited
    /// </summary>
    /// <typeparam name="vType"></typeparam>
    public class VirtualValueInjector<vType> : IVirtualValue<vType>
    {
        /// <summary>
        /// The wrapped value; every read, write and operation is delegated here.
        /// </summary>
        IVirtualValue<vType> source;

        /// <summary>
        /// Built once from source.Unit at construction, so it keeps filtering that unit object even
        /// if the source's unit changes later.
        /// </summary>
        FiltrableUnit unit;

        public VirtualValueInjector(IVirtualValue<vType> value)
        {
            this.source = value;
            // Rewrites the sender so that a subscriber comparing sender with this wrapper, as
            // WrappedProperty's InternalValueChange does, recognises its own value. Senders other
            // than the source pass through unchanged.
            this.source.OnValueChanged += (sender, args) => OnValueChanged?.Invoke((sender == source) ? this : sender, args);
            unit = new FiltrableUnit(source.Unit);
        }

        /// <summary>
        /// Only the unit is filtered. Dimension and SetDimension go straight to the source and are
        /// not checked against the hidden dimensions.
        /// </summary>
        public IUnit Unit => unit;


        public vType Value { get => source.Value; set => source.Value = value; }

        public IVirtualValue<vType> SourceValue => source;

        public IDimension Dimension => source.Dimension;

        public string DisplayPrecision { get=>source.DisplayPrecision; set=>source.DisplayPrecision=value; }
        public string MenuPrecision { get => source.MenuPrecision; set => source.MenuPrecision = value; }
        /// <summary>
        /// The non-generic interface property routes through the source's own non-generic
        /// implementation.
        /// </summary>
        object IVirtualValue.Value { get => ((IVirtualValue)source).Value; set => ((IVirtualValue)source).Value=value; }

        public event EventHandler OnValueChanged;

        /// <summary>
        /// The arithmetic methods return whatever the source returns, not wrapped by this class, so
        /// the result carries no filter.
        /// </summary>
        public IVirtualValue<vType> Add(IVirtualValue<vType> value) =>
            source.Add(value);

        /// <summary>
        /// Casts the source to IComparable, so the call fails if the source does not implement it.
        /// </summary>
        public int CompareTo(object obj) => 
            ((IComparable)source).CompareTo(obj);

        public IVirtualValue<vType> Devide(double value) =>
            source.Devide(value);

        public IVirtualValue<vType> Multiply(double value) =>
            source.Multiply(value);

        public bool SetDimension(object _Sender, string _Dimension) =>
            source.SetDimension(_Sender, _Dimension);

        public bool SetDimension(object _Sender, int _Dimension) =>
            source.SetDimension(_Sender, _Dimension);

        public bool SetUnit(object _Sender, IUnit _Unit, string _Dimension) =>
            throw new NotImplementedException();

        public bool SetUnit(object _Sender, IUnit _Unit, int _Dimension = 0) =>
            throw new NotImplementedException();

        public bool SetValue(object _Sender, vType _Value) =>
            source.SetValue(_Sender, _Value);

        public bool SetValue(object _Sender, vType _Value, string _Dimension) =>
            source.SetValue(_Sender, _Value, _Dimension);

        public bool SetValue(object _Sender, string _Value, IValueOptions _ValueOptions) => 
            source.SetValue(_Sender, _Value, _ValueOptions);

        /// <summary>
        /// The string and object overloads go through the source's non-generic IVirtualValue
        /// implementation.
        /// </summary>
        public bool SetValue(object _Sender, string _Value) => 
            ((IVirtualValue)source).SetValue(_Sender, _Value);

        public bool SetValue(object _Sender, object _Value) => 
            ((IVirtualValue)source).SetValue(_Sender, _Value);

        public IVirtualValue<vType> Subtract(IVirtualValue<vType> value) =>
            source.Subtract(value);

        public override string ToString() => source.ToString();


    }
}
