/*
 * Event data that asks for a unit by name: UnitName is fixed at construction, and Unit stays null
 * until something sets it.
 */
using System;

namespace SELVEREN.Common.Units
{
    public class FindUnitEventArgs : EventArgs
    {
        private readonly string _unitName;

        public FindUnitEventArgs(string unitName)
        {
            _unitName = unitName;
        }

        public Unit Unit { get; set; }

        public string UnitName
        {
            get
            {
                return _unitName;
            }
        }
    }
}
