/*
 * Lays tile controls into mainGrid row by row. Each added tile takes the cell at the current
 * cursor, then the column advances and wraps to the next row after the last column. The Rows and
 * Columns setters rebuild the grid's row and column definitions, and a tile that starts a row past
 * the defined ones appends a new row. Columns must be set before Tiles, because the wrap point
 * comes from maxColumns.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GrapeCity.Installers.JalraLio.Controls
{
    /// <summary>
    /// Interaction logic for DTITileContainerControl.xaml
    /// </summary>
    public partial class DTITileContainerControl : UserControl
    {
        #region Fields

        private List<DTITileControl> _dtiTileControls;
        /// <summary>
        /// currentRow and currentColumn mark the next free cell; maxRows and maxColumns back Rows
        /// and Columns.
        /// </summary>
        private int currentRow, currentColumn, maxRows, maxColumns;

        #endregion

        #region Constructor

        public DTITileContainerControl()
        {
            InitializeComponent();
            ClearTiles();
            _dtiTileControls = new List<DTITileControl>();
            currentColumn = currentRow = maxColumns = maxRows =  0;
        }

        /// <summary>
        /// Here maxColumns stays 0, so the wrap test in AddTile is always true. Every tile goes
        /// into column 0 of a newly added row, which stacks the tiles in a single column.
        /// </summary>
        public DTITileContainerControl(List<DTITileControl> tiles)
        {
            InitializeComponent();
            _dtiTileControls = new List<DTITileControl>();
            currentColumn = currentRow = maxColumns = maxRows = 0;
            Tiles = tiles;
        }

        /// <summary>
        /// Rows and Columns create that many row and column definitions up front, before any tile
        /// is added.
        /// </summary>
        public DTITileContainerControl(int maxRows, int maxColumns)
        {
            InitializeComponent();
            this._dtiTileControls = new List<DTITileControl>();
            this.Rows = maxRows;
            this.Columns = maxColumns;
            this.currentColumn = currentRow = 0;
        }

        public DTITileContainerControl(int maxRows, int maxColumns, List<DTITileControl> tiles)
        {
            InitializeComponent();
            // If tiles is null, the Tiles setter only clears the grid, so _dtiTileControls stays
            // null and the Tiles getter returns null.
            this.Rows = maxRows;
            this.Columns = maxColumns;
            this.currentColumn = currentRow = 0;
            // The tile list comes straight from the caller.
            this.Tiles = tiles;
        }

        #endregion

        #region Properties

        public List<DTITileControl> Tiles
        {
            get { return this._dtiTileControls; }

            // A null value clears the children but keeps the list and the cursor. A non-null value
            // replaces the list and appends each tile after the current cursor, without clearing
            // earlier children.
            set
            {
                if (value == null)
                {
                    mainGrid.Children.Clear();
                    return;
                }

                this._dtiTileControls = value;
                foreach (var tile in this._dtiTileControls)
                {
                    this.AddTile(tile);
                }
            }
        }

        public int Rows
        {
            get { return maxRows; }
            set
            {
                this.maxRows = value;
                this.SetGridRows();
            }
        }

        public int Columns
        {
            get { return maxColumns; }
            set
            {
                this.maxColumns = value;
                this.SetGridColumns();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the children are removed; the cursor and the row definitions stay, so later tiles
        /// continue from the old position.
        /// </summary>
        public void ClearTiles()
        {
            mainGrid.Children.Clear();
        }

        private void AddTile(DTITileControl newTile)
        {
            // A row is added only when a new row starts beyond the defined ones. For example, with
            // Rows 2 and Columns 3, tiles 1 to 3 fill row 0 and tiles 4 to 6 fill row 1. Tile 7
            // lands at row 2, column 0, and since 2 >= 2 a third row is added.
            if (this.currentRow >= this.Rows && this.currentColumn == 0)
            {
                RowDefinition row = new RowDefinition();
                mainGrid.RowDefinitions.Add(row);
            }

            Grid.SetRow(newTile, this.currentRow);
            Grid.SetColumn(newTile, this.currentColumn);
            mainGrid.Children.Add(newTile);

            // After the last column is filled, the cursor wraps to column 0 of the next row.
            if (this.currentColumn >= maxColumns - 1)
            {
                this.currentColumn = 0;
                this.currentRow++;
                return;
            }
            this.currentColumn++;
        }

        private void mainGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clearing the definitions does not move the children; the tiles keep their Grid.Column
        /// values.
        /// </summary>
        private void SetGridColumns()
        {
            mainGrid.ColumnDefinitions.Clear();
            for (int i = 0; i < this.Columns; i++)
            {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }
        }

        /// <summary>
        /// This resets the count to Rows, dropping any rows AddTile appended. WPF places tiles
        /// whose row index is past the end in the last row.
        /// </summary>
        private void SetGridRows()
        {
            mainGrid.RowDefinitions.Clear();
            for (int i = 0; i < this.Rows; i++)
            {
                RowDefinition row = new RowDefinition();
                mainGrid.RowDefinitions.Add(row);
            }
        }
        #endregion
    }
}
