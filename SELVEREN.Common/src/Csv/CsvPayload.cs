/*
 * Holds parsed delimited data as a header list plus a sequence of rows, each row a list of cells
 * in header order. Rows can be added one at a time only when the payload owns a list, which the
 * header-only constructor creates. A payload built over a caller's enumerable depends on that
 * enumerable for AddData to work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELVEREN.Common.Csv
{
    /// <summary>
    /// Represents csv data with a header and row data
    /// </summary>
    public class CsvPayload
    {
        #region Private Fields

        /// <summary>
        /// The header row describing the columns of the _data. The indexes
        /// in this list match the indexes in each _data entry.
        /// </summary>
        private readonly IList<string> _header;
        /// <summary>
        /// The _data. Each entry in the list represents a row in the 
        /// _data. Each item in the row's list represents a cell in the row.
        /// The row list must be arranged by columns which match the ordering
        /// of the header row list.
        /// </summary>
        private readonly IEnumerable<IList<string>> _data;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvPayload"/> class.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if header is null.
        /// </exception>
        public CsvPayload(IList<string> header)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }
            this._header = header;
            // A List is created here so that AddData can append to it.
            _data = new List<IList<string>>();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CsvPayload"/> class.
        /// </summary>
        /// <param name="header">The header.</param>
        /// <param name="data">The _data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if header is null.
        /// </exception>
        public CsvPayload(IList<string> header, IEnumerable<IList<string>> data)
        {
            if (header == null)
            {
                throw new ArgumentNullException("header");
            }
            this._header = header;
            // The enumerable is kept as given and may be null. AddData works only if it implements
            // IList of rows, so a lazy LINQ query or null makes AddData throw
            // InvalidOperationException.
            this._data = data;
        }
        #endregion

        /// <summary>
        /// Gets the header.
        /// </summary>
        /// <value>The header.</value>
        public ReadOnlyCollection<string> Header
        {
            get
            {
                // A new read-only wrapper is made on each call; it shows later changes to the
                // underlying list but cannot change it.
                return new ReadOnlyCollection<string>(_header);
            }
        }

        /// <summary>
        /// The stored enumerable itself is returned, so callers can still change the row lists it
        /// holds.
        /// </summary>
        public IEnumerable<IList<string>> Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Adds row to the csv payload
        /// </summary>
        /// <param name="data">The data.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if the value is null.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown if the _data enumerable does not support add.
        /// </exception>
        public void AddData(IList<string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // The as cast is how the payload tells a growable store from a plain enumerable; a
            // null store also goes to the exception branch.
            var dataList = _data as IList<IList<string>>;
            if (dataList != null)
            {
                dataList.Add(data);
            }
            else
            {
                throw new InvalidOperationException(string.Format("The data {0} is not a list so AddData cannot be used",data));
            }
        }
    }
}
