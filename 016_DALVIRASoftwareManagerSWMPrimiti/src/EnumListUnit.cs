/*
 * Builds a list unit from an enum type, with one ListDimension per enum value, in the order
 * Enum.GetValues returns them. Each dimension is named by that value's GetDescription text. The
 * parentEnum field keeps the value passed in, so GetUnit can list the same enum type again. IDs
 * come from a static counter separate from DynamicListUnit's, starting at 266, so the first
 * instance gets 267.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    /// <inheritdoc cref="IUnit"/>
    public class EnumListUnit : IListUnit
    {
        /// <inheritdoc />
        public uint ID { get; }

        /// <summary>
        ///     Variable with last id
        /// </summary>
        private static uint UnitID = 266;

        /// <inheritdoc />
        public IDimension[] Dimensions { get => this.dimensions; }

        public Enum parentEnum;

        /// <inheritdoc />
        public bool AreEquals(IUnit value)
        {
            bool isEquals = true;
            if (this.dimensions.Length != value.Dimensions.Length)
                return false;
            for (int i = 0; i < this.dimensions.Length; i++)
            {
                if (!(dimensions[i].Name == value.Dimensions[i].Name))
                {
                    isEquals = false;
                    break;
                }
            }
            return isEquals;
        }

        private ISCPISupportDimension[] dimensions;

        /// <summary>
        ///     Constructor List Unit
        /// </summary>
        public EnumListUnit(Enum _initialValue)
        {
            UnitID++;
            this.ID = UnitID;
            this.parentEnum = _initialValue;
            // Only the type of the passed value is used; which member was passed does not change
            // the list.
            var array = Enum.GetValues(_initialValue.GetType());
            this.dimensions =
                new ListDimension[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                this.dimensions[i] = new ListDimension(((Enum)array.GetValue(i)).GetDescription(), "");
            }
        }
        /// <inheritdoc />
        public ISCPISupportDimension GetUnit(string unit)
        {
            var enumVals = new List<Enum>(Enum.GetValues(this.parentEnum.GetType()).Cast<Enum>());
            // Maps a description back to the dimension of the same name; text that matches no
            // member's description gives null.
            var ret = enumVals.Find(val => val.GetDescription() == unit);
            if (ret == null)
            {
                return null;
            }
            return dimensions.ToList().Find(dim => dim.Name == ret.GetDescription());
        }
    }

}
