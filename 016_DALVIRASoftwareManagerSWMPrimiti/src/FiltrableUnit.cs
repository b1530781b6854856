/*
 * Wraps another unit and hides the dimensions chosen by name, while ID and AreEquals still come
 * from the wrapped unit. SetFilter stores the matching dimension objects from the source. The
 * Dimensions getter copies the source list and strips those objects. Both run under a lock on the
 * same bag, so a reader never sees a filter that is only half rebuilt.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.SWMPrimitives
{
    public class FiltrableUnit : IUnit
    {
        private IUnit sourceUnit;
        private ConcurrentBag<IDimension> filtered;

        public FiltrableUnit(IUnit unit)
        {
            sourceUnit = unit;
            filtered = new ConcurrentBag<IDimension>();
        }

        /// <summary>
        /// Replaces the whole previous filter. The names given are the ones hidden, and they are
        /// matched case-sensitively against each source dimension. For example, with source
        /// dimensions Hz and kHz, SetFilter(["kHz"]) makes Dimensions return only Hz.
        /// </summary>
        public void SetFilter(string[] filteredNames)
        {
            lock (filtered)
            {
                filtered.Clear();
                foreach (var dim in sourceUnit.Dimensions)
                {
                    if (!String.IsNullOrEmpty(filteredNames.FirstOrDefault(value => string.Compare(value, dim.Name) == 0)))
                    {
                        filtered.Add(dim);
                    }
                }
            }
        }

        public uint ID => sourceUnit.ID;

        public IDimension[] Dimensions
        {
            get
            {
                var retVal = new List<IDimension>(sourceUnit.Dimensions);
                lock (filtered)
                {
                    // The removal tests the stored dimension objects that SetFilter picked from
                    // the same source.
                    retVal.RemoveAll(dim => filtered.Contains(dim));
                }
                return retVal.ToArray();
            }
        }

        /// <summary>
        /// Compares the wrapped unit's full dimension list, ignoring the filter, by name and
        /// position.
        /// </summary>
        public bool AreEquals(IUnit value)
        {
            bool areEqual = true;

            if (sourceUnit.Dimensions.Length != value.Dimensions.Length)
            {
                return false;
            }


            for (int i = 0; i < sourceUnit.Dimensions.Length; i++)
            {
                if (sourceUnit.Dimensions[i].Name != value.Dimensions[i].Name)
                {
                    areEqual = false;
                    break;
                }
            }


            return areEqual;
        }
    }
}
