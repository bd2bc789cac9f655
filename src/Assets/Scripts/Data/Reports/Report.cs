/*
 * Holds a report as plain data: a title and a list of tables. Each table has fixed columns and
 * rows of text cells added in order. The read-only properties wrap the internal lists and arrays
 * without copying them, so callers can read through them but cannot add.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Data.Reports
{
    public enum ReportDetail
    {
        Full,
        Minimal
    }

    /// <summary>
    /// A titled report made of tables of text cells
    /// </summary>
    public class Report
    {
        public class Table
        {
            public class Column
            {
                public string header { get; private set; }
                public float widthFraction { get; private set; }
                public TextAnchor alignment { get; private set; }

                /// <summary>
                /// widthFraction and alignment are stored as given, with no check on their range.
                /// </summary>
                public Column(string header, float widthFraction, TextAnchor alignment)
                {
                    this.header = header;
                    this.widthFraction = widthFraction;
                    this.alignment = alignment;
                }
            }

            public class Row
            {
                private readonly string[] m_Cells;

                /// <summary>
                /// The cell array is kept as passed in, so later changes to that array show
                /// through; the number of cells is not checked against the number of columns.
                /// </summary>
                public ReadOnlyCollection<string> cells { get { return new ReadOnlyCollection<string>(m_Cells); } }

                public Row(string[] cells)
                {
                    m_Cells = cells;
                }
            }

            private readonly Column[] m_Columns;
            private readonly List<Row> m_Rows = new List<Row>();

            public string title { get; private set; }
            public bool showColumns = true;
            public ReadOnlyCollection<Column> columns { get { return new ReadOnlyCollection<Column>(m_Columns); } }
            public ReadOnlyCollection<Row> rows { get { return m_Rows.AsReadOnly(); } }

            public Table(string title, Column[] columns)
            {
                this.title = title;
                m_Columns = columns;
            }

            /// <summary>
            /// Makes a table with no title.
            /// </summary>
            public Table(Column[] columns) : this(null, columns)
            {
            }

            public void AddRow(Row row)
            {
                // Rows are kept in the order they are added.
                m_Rows.Add(row);
            }
        }

        private readonly List<Table> m_Tables = new List<Table>();

        public string title { get; private set; }
        public ReadOnlyCollection<Table> tables { get { return m_Tables.AsReadOnly(); } }

        public Report(string title)
        {
            this.title = title;
        }

        public void AddTable(Table table)
        {
            m_Tables.Add(table);
        }
    }
}
