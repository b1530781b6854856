#pragma warning disable CS0067
using System;
using DALVIRA.SoftwareManager.Abstractions;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <summary>
    /// Carries no data; the event itself is the whole signal.
    /// </summary>
    public class WrappedPropertyEventArgs : EventArgs
    {
        public WrappedPropertyEventArgs() { }
    }

    /// <summary>
    /// A wrapper over hardware property to allow information transferring from the source (hardware) up to subscribers
    /// </summary>
    /// <typeparam name="VType"></typeparam>
    public class WrappedProperty<VType> : IHardwareProperty<VType>
    {
        #region Fields
        private IVirtualValue<VType> value;
        private bool bIsLocked;
        private object propertySyncRoot;
        private string propertyLocker;
        private bool bIsEnabled;
        private bool bIsFocused;
        private bool bIsFocusChanged;
       
        #endregion

        #region Properties

        public IVirtualValue<VType> Value => value;

        /// <summary>
        /// A wrapper over SetNeutralValue/GetValue from AbstractHardwareProperty
        /// </summary>
        public double NeutralValue { get => value.Dimension.ToNeutral(Convert.ToDouble(this.value.Value)); set => this.value.Value = (VType)(object)this.value.Dimension.FromNeutral(value); }

        public bool IsLocked => bIsLocked;
        #endregion
        /// <summary>
        ///  An Action that should be fired if an argument has been changed.
        /// </summary>
        public Action<VType> UpdateAction { get; set; }


        public Action<VType, EventArgs> UpdateValueHandler { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="initalValue">initial hardware property value</param>
        /// <param name="id">Property name</param>
        public WrappedProperty(IVirtualValue<VType> initalValue, string id)
        {
           
            value = initalValue;
            // Every change to the wrapped value passes through InternalValueChange.
            value.OnValueChanged += InternalValueChange;

            bIsLocked = false;
            // An empty locker string means unlocked, so an empty manager ID can never hold the
            // lock.
            propertyLocker = "";
            propertySyncRoot = new object();
            ID = id;
            UpdateAction = null;
            bIsEnabled = true;

        }



        public string ID { get; }

        public bool isOverlappedSCPI => throw new NotImplementedException();

        IVirtualValue IHardwareProperty.Value => value;

        public string Type => "hwprop";

        public string Parameter => "";

        /// <summary>
        /// Default event for property updating
        /// </summary>
        public event EventHandler OnHardwarePropetyUpdate;
        /// <summary>
        /// Event is raised if a wrapped property requests assigned UI to round values from UI.
        /// </summary>
        public event EventHandler RoundingRequested;


        public event EventHandler OnCompleted;

        public event EventHandler OnArtifactEvent;

        public string ToString(IFormatProvider provider) => $"{ID}: {Value}";
        public bool SetValue(object _Sender, string strValue) => ((IVirtualValue)value).SetValue(_Sender, strValue);

        public bool SetValue(object _Sender, string strValue, IValueOptions valueOptions) => value.SetValue(_Sender, strValue, valueOptions);

        public void requestRounding() => RoundingRequested?.Invoke(this, new WrappedPropertyEventArgs());

        /// <summary>
        /// Raises events to listeners if a new property value has been applied
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InternalValueChange(object sender, EventArgs e)
        {
            // A change from the value itself is reported to subscribers; a change from any other
            // sender is passed on to the update actions instead.
            if (sender == null) return;
            if (sender == value)
            {

                OnHardwarePropetyUpdate?.Invoke(this, new WrappedPropertyEventArgs());
                return;
            }
            // Neutralizable values hand UpdateAction the neutral-space number. The call is
            // skipped while UpdateAction is null, and the cast needs VType to be double.
            if(value is NeutralizablePhysicalValue)
            {
                UpdateAction?.Invoke((VType)(object)NeutralValue);
                return;
            }
            // The same applies when an injector wraps a neutralizable value; the source's
            // dimension converts the current value.
            if(value is VirtualValueInjector<double> && (value as VirtualValueInjector<double>).SourceValue is NeutralizablePhysicalValue)
            {
                UpdateAction?.Invoke((VType)(object)((value as VirtualValueInjector<double>).SourceValue as NeutralizablePhysicalValue).Dimension.ToNeutral(Convert.ToDouble(this.value.Value)));
                return;
            }
            // Only this last path also raises UpdateValueHandler.
            UpdateAction?.Invoke(value.Value);
            UpdateValueHandler?.Invoke(value.Value,e);
        }

        /// <summary>
        /// Locks property by any source. This function does not guarantee property locking (it lets other objects check if property is locked).
        /// A managed property is locked by Hardware manager.
        /// </summary>
        /// <param name="managerID">Source of lock</param>
        /// <returns>True, if locking has been successfull</returns>
        [SWManagerMethod]
        public bool Lock(string managerID)
        {
            lock (propertySyncRoot)
            {
                // Only the first caller gets the lock, and locking again, even with the same ID,
                // returns false.
                if (propertyLocker.CompareTo("") == 0)
                {
                    propertyLocker = managerID;
                    bIsLocked = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Releases property lock by any source
        /// A managed property is locked by Hardware manager.
        /// </summary>
        /// <param name="managerID">Source of lock</param>
        /// <returns>True, if locking released successfully</returns>
        [SWManagerMethod]
        public bool Unlock(string managerID)
        {
            lock (propertySyncRoot)
            {

                // Only the holder's ID releases the lock; any other ID leaves it held.
                if (propertyLocker.CompareTo(managerID) == 0)
                {
                    propertyLocker = "";
                    bIsLocked = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// force set a property value
        /// </summary>
        public void SelfSetValue()
        {
            // Passing a sender other than the value sends the current value to the update actions
            // and does not raise OnHardwarePropetyUpdate.
            InternalValueChange(this, EventArgs.Empty);
        }

        public bool IsEnabled
        {
            get
            {
                return bIsEnabled;
            }
            set
            {
                bIsEnabled = value;
                // Every enable change, even to the same state, sends the current value again.
                SelfSetValue();
            }
        }

        public bool IsFocused {
            get
            {
                return bIsFocused;
            }
            set
            {
                // Records whether this assignment changed focus; assigning the same focus again
                // clears the flag.
                bIsFocusChanged= bIsFocused != value;
                bIsFocused = value;
            }
        }

        public bool IsFocusChanged
        {
            get
            {
                return bIsFocusChanged;
            }
            set
            {
                bIsFocusChanged= value;
            }
        }
        public bool IsAvailable { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public VType Maximum { get; set; }

        public VType Minimum { get; set; }

        /// <summary>
        /// Gets current value of a property as a string
        /// </summary>
        /// <returns></returns>
        public Task<string> GetValue()
        {
            return Task.FromResult(Value.ToString());
        }

        /// <summary>
        /// Sets a property value from a string
        /// </summary>
        /// <param name="strValue"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public Task<bool> SetValue(string strValue, CancellationToken token)
        {
            // Completes at once; the token is never checked.
            return Task.FromResult(SetValue(this,strValue));

        }
    }
}
