/*
 * Sorts Device objects by one of four properties. The comparer keeps the chosen property and its
 * direction between calls, and the caller reverses the direction by assigning the same property a
 * second time.
 */
using System;
using System.Collections.Generic;

namespace InstallationMonitor.Data
{
    internal class DeviceComparer : IComparer<Device>
    {

        public enum SortParameter { Name, IPAddress, Status, SerialNumber} ;

        private SortParameter myCurrentParameter;
        private bool myIsAscending;
        
        public DeviceComparer() 
        {
            myCurrentParameter = SortParameter.Name;
            // Sorting starts descending by name, so the first assignment of Name through
            // CurrentSortParameter switches it to ascending.
            myIsAscending = false ;
        }

        public SortParameter CurrentSortParameter
        {
            get { return myCurrentParameter; }
            set 
            {
                // Choosing a different property always starts ascending, and choosing the current
                // one again reverses the order. For example, assigning Status and then Status
                // again sorts descending by status.
                if (value != myCurrentParameter)
                {
                    myCurrentParameter = value;
                    myIsAscending = true;
                }
                else
                {
                    myIsAscending = !myIsAscending;
                }
            }
        }

        public int Compare(Device x, Device y)
        {
            int aValue;
            try
            {
                switch (myCurrentParameter)
                {
                    case SortParameter.IPAddress:
                        aValue = x.IPAddress.CompareTo(y.IPAddress);
                        break;
                    case SortParameter.SerialNumber:
                        aValue = x.SerialNumber.CompareTo(y.SerialNumber);
                        break;
                    case SortParameter.Status:
                        aValue = x.DeviceStatus.CompareTo(y.DeviceStatus);
                        break;
                    default:
                        aValue = x.FriendlyName.CompareTo(y.FriendlyName);
                        break;
                }
            }
            catch (Exception)
            {
                // A null x, or a null string property on x, throws inside the switch. The pair is
                // then counted as equal and the sort carries on.
                aValue = 0;
            }
            if (!myIsAscending)
            {
                return -aValue;
            }

            return aValue;
        }
    }
}
