namespace LANDETRO.DorneNix.ArchiveViewer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DBConnection;
    
    using LANDETRO.Common.Logging;
    using LANDETRO.DorneNix.ArchiveViewer.IDatabase;
    using LANDETRO.DorneNix.Archiving.DataLayer.Common;

    public partial class MainForm : Form
    {
        protected static ILogger _log = null;

        private bool m_bIsFilterShown;
        private int m_SplitContainerCollapseSplitterDistance;
        private int m_SplitContainerExpandSplitterDistance;	
        
        private FilterDirection m_Direction = FilterDirection.InOut;
        private List<FilterControlsLiner> m_filtercontrols = new List<FilterControlsLiner>();
        
        private int m_iMajorVer;
        private string m_sResendPickupFilder;        
        private IArchiveConnection m_ArchiveConnection;

        static MainForm()
        {
            // The logger is configured once per process, before any form instance logs.
            LogManager.Initialize("HKEY_LOCAL_MACHINE\\Software\\LANDETRO Fax & Voice\\DorneNix\\Config");
            _log = LogManager.GetLogger("ArchiveViewer");
        }

        #region Class FilterTypeEntry

        //Populates the ComboBox that represents each Filter Type
        private class FilterTypeEntry
        {
            public FilterControlType ControlType { get; set; }
            public string DisplayText { get; set; }
            public FilterType FilterType { get; set; }
            public FilterDirection Direction;

            public override string ToString()
            {
                return DisplayText;
            }

            public enum FilterControlType
            {
                Combobox,
                Textbox,
                TextboxNumbersOnly,
                DatePicker
            }
        }
        #endregion //FilterEntry

        #region Class FilterControlsLiner

        //Links the Filter type ComboBox with the actual filter value Control
        private class FilterControlsLiner
        {
            public ComboBox FilterTypeComboBox;
            public Control FilterValueControl;
            public Button RemoveButton;
        }
        #endregion //FilterControlsLiner
        private enum FilterDirection
        {
            In, Out, InOut
        };

        private static FilterTypeEntry[] m_FilterTypeCmbList;

        private static Dictionary<FMArchiveColumnHeaders, string> m_DataGridHeaders;

        public MainForm()
        {
            // The culture must be set before InitializeComponent so that the resources load in the
            // chosen language.
            SetLanguage(FMConfigurationManager.GetLanguage());
           
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            
            FilterTableLayoutPanel.RowCount = 0;

            // The collapsed height is taken from this value; the expanded height of 115 is used on
            // the first show.
            MainSplitContainer.SplitterDistance = 50;
            m_SplitContainerCollapseSplitterDistance = MainSplitContainer.SplitterDistance;
            m_SplitContainerExpandSplitterDistance = 115;
            ToggleFilter(false);
            populateFilterTypeComboBoxList();
            populateDataGridHeaderList();
        }

        private bool canUseArchiveViewer()
        {
            // The viewer requires major version 17 or higher.
            return m_iMajorVer >= 17;
        }

        //Shows the Filter options
        private void btnFilter_Click(object sender, EventArgs e)
        {
            ToggleFilter(!m_bIsFilterShown);
            // The flag is flipped after ToggleFilter, because ToggleFilter is passed the new state
            // directly.
            m_bIsFilterShown = !m_bIsFilterShown;            
        }

        protected void ToggleFilter(bool Show)
        {
            if (Show)
            {
                // Showing an empty filter panel adds one row first, which also grows
                // SplitterDistance by 31.
                if (m_filtercontrols.Count <= 0)
                {
                    //We want at least 1 filter to show
                    btnAddFilter_Click(null, null);
                }

                MainSplitContainer.SplitterDistance = m_SplitContainerExpandSplitterDistance;
            }
            else
            {
                // save size
                if (m_filtercontrols.Count > 0)
                {
                    m_SplitContainerExpandSplitterDistance = MainSplitContainer.SplitterDistance;
                }

                MainSplitContainer.SplitterDistance = m_SplitContainerCollapseSplitterDistance;
            }
            FilterTableLayoutPanel.Visible = Show;
            btnAddFilter.Visible = Show;
            if (Show)
            {
                AcceptButton = btnApply;
            }
            btnApply.Visible = Show;
            
            MainSplitContainer.Panel1.PerformLayout();
        }
        
        private void btnAddFilter_Click(object sender, EventArgs e)
        {
            // Up to five rows in total: the fifth add disables the button, and the guard also
            // covers the direct call from ToggleFilter.
            if (m_filtercontrols.Count > 4)
                return; //Max of 5 search fields

            if (m_filtercontrols.Count == 4)
            {
                btnAddFilter.Enabled = false; //Making Max filters be 5
            }

            var filterControlLiner = new FilterControlsLiner();

            filterControlLiner.FilterTypeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            var filtercmblistToAdd = getAvailableFilterComboList();
            foreach (var f in filtercmblistToAdd)
            {
                filterControlLiner.FilterTypeComboBox.Items.Add(f);
            }
            filterControlLiner.FilterTypeComboBox.SelectedIndexChanged += FilterTypeComboBox_SelectedIndexChanged;
            filterControlLiner.FilterTypeComboBox.Tag = filterControlLiner;
            filterControlLiner.FilterTypeComboBox.Size = new Size(250, 20);

            // Every new row starts with a plain textbox until a type is chosen; an empty value
            // makes ApplyFilter skip that row.
            filterControlLiner.FilterValueControl = getNewValueControl(FilterTypeEntry.FilterControlType.Textbox);

            filterControlLiner.RemoveButton = new Button();
            filterControlLiner.RemoveButton.Click += btnRemoveFilter_Click;
            filterControlLiner.RemoveButton.Tag = filterControlLiner;
            filterControlLiner.RemoveButton.BackgroundImage = ArchiveViewerFormStrings.IcnDelete;
            filterControlLiner.RemoveButton.BackgroundImageLayout = ImageLayout.Center;
            filterControlLiner.RemoveButton.FlatStyle = FlatStyle.Flat;
            filterControlLiner.RemoveButton.FlatAppearance.BorderSize = 0;
            filterControlLiner.RemoveButton.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
            filterControlLiner.RemoveButton.Size = new Size(20, 20);
            
            m_filtercontrols.Add(filterControlLiner);
            FilterTableLayoutPanel.SuspendLayout();

            FilterTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            FilterTableLayoutPanel.Controls.Add(filterControlLiner.FilterTypeComboBox, 0, FilterTableLayoutPanel.RowCount);
            FilterTableLayoutPanel.Controls.Add(filterControlLiner.FilterValueControl, 1, FilterTableLayoutPanel.RowCount);
            // RowCount++ is post-increment, so all three controls share the same row and the count
            // is then one higher.
            FilterTableLayoutPanel.Controls.Add(filterControlLiner.RemoveButton, 2, FilterTableLayoutPanel.RowCount++);
            
            MainSplitContainer.SplitterDistance += 31;
            FilterTableLayoutPanel.ResumeLayout();
            FilterTableLayoutPanel.PerformLayout();
        }

        //Get List of Filter ComboBoxes that are available for use
        private FilterTypeEntry[] getAvailableFilterComboList()
        {
            var filterList = new List<FilterTypeEntry>();
            foreach (var filtercmds in m_FilterTypeCmbList)
            {
                // With direction InOut every entry is offered; otherwise entries whose FilterType
                // is 0 are dropped, along with entries bound only to the other direction, so a
                // direction-specific filter cannot be combined with the opposite direction.
                if (m_Direction == FilterDirection.InOut ||
                     (filtercmds.FilterType != 0 && (filtercmds.Direction == m_Direction || filtercmds.Direction == FilterDirection.InOut)))
                    filterList.Add(filtercmds);
            }

            // Types already chosen in any row are removed, so each filter type can be picked at
            // most once across all rows.
            foreach (var filtercontrol in m_filtercontrols)
            {
                var ftEntry = (FilterTypeEntry)filtercontrol.FilterTypeComboBox.SelectedItem;
                if (ftEntry != null)
                    filterList.Remove(ftEntry);
            }
            return filterList.ToArray();
        }

        //Handles the Changing of the Change of the Filter ComboBox and inserts the appropriate 'Filter Value type' control for the selected item
        private void FilterTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = (ComboBox)sender;
            var selectedItem = (FilterTypeEntry)cmb.SelectedItem;
            
            if (selectedItem != null)
            {
                FilterTableLayoutPanel.SuspendLayout();
                var filtercontrolLiner = (FilterControlsLiner)cmb.Tag;
                var cellPosition = FilterTableLayoutPanel.GetPositionFromControl(filtercontrolLiner.FilterValueControl);
                FilterTableLayoutPanel.Controls.Remove(filtercontrolLiner.FilterValueControl);

                filtercontrolLiner.FilterValueControl = getNewValueControl(selectedItem.ControlType);
                FilterTableLayoutPanel.Controls.Add(filtercontrolLiner.FilterValueControl, cellPosition.Column, cellPosition.Row);
                FilterTableLayoutPanel.ResumeLayout();

                // Direction is recomputed from all rows; a type tied to one direction narrows
                // m_Direction, which in turn limits the types offered in the other rows.
                m_Direction = FilterDirection.InOut;
                foreach (var fControl in m_filtercontrols)
                {
                    var rowItem = (FilterTypeEntry)fControl.FilterTypeComboBox.SelectedItem;
                    if (rowItem == null)
                        continue;
                    if (rowItem.FilterType == FilterType.Direction)
                    {
                        if (!string.IsNullOrEmpty(fControl.FilterValueControl.Text))
                            m_Direction = (string.Compare(fControl.FilterValueControl.Text, ArchiveViewerFormStrings.strIn, true) == 0) ? FilterDirection.In : FilterDirection.Out;
                    }
                    else if (rowItem.Direction != FilterDirection.InOut)
                        m_Direction = rowItem.Direction;
                }

                // Direction and Result are the only Combobox types, so the cast is valid; only the
                // Direction combo updates m_Direction on change.
                if (selectedItem.FilterType == FilterType.Direction)
                {
                    var cmbVal = (ComboBox)filtercontrolLiner.FilterValueControl;
                    cmbVal.Items.Add(ArchiveViewerFormStrings.strIn);
                    cmbVal.Items.Add(ArchiveViewerFormStrings.strOut);
                    cmbVal.SelectedIndexChanged += cmbval_SelectedIndexChanged;
                }
                else if (selectedItem.FilterType == FilterType.Result)
                {
                    var cmbVal = (ComboBox)filtercontrolLiner.FilterValueControl;
                    cmbVal.Items.Add(ArchiveViewerFormStrings.strCmbResultValSuccess);
                    cmbVal.Items.Add(ArchiveViewerFormStrings.strCmbResultValFailure);
                }

                //Refresh every filter type combo so that it offers the available entries and drops
                //the one that has just been selected in another ComboBox

                var filterAvailableList = getAvailableFilterComboList();
                // Syncs every row's type list with the new availability: missing entries are
                // added, and stale entries are removed.
                foreach (var filtercontrol in m_filtercontrols)
                {
                    var cmbFilterType = filtercontrol.FilterTypeComboBox;
                    var selectedItemDescription = cmbFilterType.SelectedItem;
                    foreach (var filterEntry in filterAvailableList)
                    {
                        if (!cmbFilterType.Items.Contains(filterEntry))
                            cmbFilterType.Items.Add(filterEntry);
                    }

                    foreach (var item in cmbFilterType.Items.Cast<object>().ToList())
                    {
                        if (item != selectedItemDescription && !filterAvailableList.Contains(item))
                        {
                            cmbFilterType.Items.Remove(item);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Any text other than the localized In, including an empty selection, maps to Out.
        /// </summary>
        private void cmbval_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cmb = (ComboBox)sender;
            m_Direction = (string.Compare(cmb.Text, ArchiveViewerFormStrings.strIn, true) == 0) ? FilterDirection.In : FilterDirection.Out;
        }

        //Before creating a new type of control, you should probably make sure that an empty search field will always mean the search will be skipped
        private Control getNewValueControl(FilterTypeEntry.FilterControlType controlType)
        {
            Control rtnControl = null;

            switch (controlType)
            {
                case FilterTypeEntry.FilterControlType.Combobox:
                    rtnControl = new ComboBox {DropDownStyle = ComboBoxStyle.DropDownList};
                    break;
                case FilterTypeEntry.FilterControlType.DatePicker:
                    rtnControl = new DateTimePicker();
                    break;
                case FilterTypeEntry.FilterControlType.TextboxNumbersOnly:
                    rtnControl = new TextBox();
                    rtnControl.KeyPress += result_KeyPressOnlyDigits;
                    break;
                default:
                    rtnControl = new TextBox();
                    break;
            }
            rtnControl.Size = new Size(150, 20);
            rtnControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right;
            return rtnControl;
        }

        private void result_KeyPressOnlyDigits(object sender, KeyPressEventArgs e)
        {
            // Control keys such as Backspace are still allowed; any other non-digit keypress is
            // dropped.
            e.Handled = !char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar);
        }
        
        private void btnRemoveFilter_Click(object sender, EventArgs e)
        {
            var filtercontrol = (FilterControlsLiner)((Button)sender).Tag;
            m_filtercontrols.Remove(filtercontrol);
            
            // Direction is recomputed from the remaining rows, since the removed row may have been
            // the one that narrowed it.
            m_Direction = FilterDirection.InOut;
            foreach (var fControl in m_filtercontrols)
            {
                var selectedItem = (FilterTypeEntry)fControl.FilterTypeComboBox.SelectedItem;
                if (selectedItem != null)
                {
                    if (selectedItem.FilterType == FilterType.Direction)
                        m_Direction = (string.Compare(fControl.FilterValueControl.Text, ArchiveViewerFormStrings.strIn, true) == 0) ? FilterDirection.In : FilterDirection.Out;
                    else if (selectedItem.Direction != FilterDirection.InOut)
                        m_Direction = selectedItem.Direction;
                }
            }
           
            FilterTableLayoutPanel.SuspendLayout();
            FilterTableLayoutPanel.Controls.Remove(filtercontrol.FilterTypeComboBox);
            FilterTableLayoutPanel.Controls.Remove(filtercontrol.FilterValueControl);
            FilterTableLayoutPanel.Controls.Remove(filtercontrol.RemoveButton);
            // All controls are cleared and re-added so that rows are compacted with no gaps left
            // by the removed row.
            FilterTableLayoutPanel.Controls.Clear();

            FilterTableLayoutPanel.RowStyles.Clear();
            var rowIndex = 0;
            foreach (var fControl in m_filtercontrols)
            {
                // A row with no type chosen gets a fresh type list and a plain textbox, so it
                // offers the types freed by the removed row.
                if (string.IsNullOrEmpty(fControl.FilterTypeComboBox.Text))
                {
                    //This resets the Filter Combo controls so that it doesn't require the user to keep hitting the same filter
                    //if no filters are remaining. This is like this also because the control is still used even though the 
                    //filter hit was filled in due to avoid the control being deleted
                    fControl.FilterTypeComboBox.Items.Clear();
                    foreach (var filter in getAvailableFilterComboList())
                    {
                        fControl.FilterTypeComboBox.Items.Add(filter);
                    }
                    fControl.FilterValueControl = getNewValueControl(FilterTypeEntry.FilterControlType.Textbox);
                }

                FilterTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                FilterTableLayoutPanel.Controls.Add(fControl.FilterTypeComboBox, 0, rowIndex);
                FilterTableLayoutPanel.Controls.Add(fControl.FilterValueControl, 1, rowIndex);
                FilterTableLayoutPanel.Controls.Add(fControl.RemoveButton, 2, rowIndex++);
            }

            FilterTableLayoutPanel.RowCount = rowIndex;
            // Undoes the 31 pixels added per row in btnAddFilter_Click; the two values must stay
            // in step.
            MainSplitContainer.SplitterDistance -= 31;
            FilterTableLayoutPanel.ResumeLayout(false);
            FilterTableLayoutPanel.PerformLayout();

            btnAddFilter.Enabled = true;

            // Removing a row reapplies the filter at once; Apply does not need to be pressed.
            Task.Factory.StartNew(() =>
            {
                ApplyFilter();
            });
        }
       
        protected bool LoadConfiguration()
        {
            try
            {
                _log.Info("MainForm: LoadConfiguration...");

                m_iMajorVer = FMConfigurationManager.GetFMMajorVersion();
                m_sResendPickupFilder = FMConfigurationManager.GetResendPickupFilder();
                m_ArchiveConnection = FMConfigurationManager.GetArchiveConnection();

                _log.Info("MainForm: MajorVer:           " + m_iMajorVer);
                _log.Info("MainForm: ResendPickupFilder: " + m_sResendPickupFilder);

                _log.Info("MainForm: Configuration Loaded");                               
                                                                  
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged at Info level; the caller only sees false.
                _log.Info("MainForm: Configuration ex: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// This method will set the language that should show up in the windows form depending on what was passed in
        /// </summary>
        /// <param name="language">ANSI language</param>        
        private void SetLanguage(string language)
        {
            // Language names are compared case-insensitively; any other value keeps the default UI
            // culture.
            if (string.Compare(language, "german", true) == 0)
            {
                var newCulture = new CultureInfo("de");
                ArchiveViewerFormStrings.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
            }
            else if (string.Compare(language, "spanish", true) == 0)
            {
                var newCulture = new CultureInfo("es");
                ArchiveViewerFormStrings.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
            }
            else if (string.Compare(language, "italian", true) == 0)
            {
                var newCulture = new CultureInfo("it");
                ArchiveViewerFormStrings.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;
            }
        }

        //Calls the backend to apply the Filters selected by the user on the database and step by step displays these filtered records 
        //that match all the criteria on the Grid
        //Called from OnLoad to initially populate the grid with all database records as well as the Apply button on filter when the user applies any filters
        protected void ApplyFilter()
        {
            DataGridViewColumn sortedColumn = null;
            ListSortDirection sortedDirection = ListSortDirection.Ascending;
            var criteria = new Dictionary<FilterType, object>();
            
            // Captures the sort state and reads every filter control on the UI thread, because
            // ApplyFilter runs on a worker task started by Apply, Load and Remove; the database
            // calls below run off the UI thread so the form stays responsive.
            this.Invoke((MethodInvoker)(() =>
            {
                btnApply.Enabled = false;
                sortedColumn = dataGridViewMain.SortedColumn;
                sortedDirection = (dataGridViewMain.SortOrder == SortOrder.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                
                foreach (var fControl in m_filtercontrols) //Load all selected filters
                {
                    var selectedItem = (FilterTypeEntry)fControl.FilterTypeComboBox.SelectedItem;
                    if (selectedItem != null)
                    {
                        if (selectedItem.ControlType == FilterTypeEntry.FilterControlType.DatePicker)
                            criteria[selectedItem.FilterType] = ((DateTimePicker)fControl.FilterValueControl).Value;
                        else if (selectedItem.FilterType == FilterType.Direction)
                            m_Direction = (string.Compare(fControl.FilterValueControl.Text, ArchiveViewerFormStrings.strIn, true) == 0) ? FilterDirection.In : FilterDirection.Out;
                        else if (selectedItem.FilterType == FilterType.Result && !string.IsNullOrEmpty(fControl.FilterValueControl.Text))
                        {
                            // Success maps to 1 and Failure to 0; an empty Result row does not filter.
                            var tmp = (fControl.FilterValueControl.Text == ArchiveViewerFormStrings.strCmbResultValSuccess) ? 1 : 0;
                            criteria[selectedItem.FilterType] = tmp; //Value is cast into a int
                        }
                        else if (!string.IsNullOrEmpty(fControl.FilterValueControl.Text))
                            criteria[selectedItem.FilterType] = fControl.FilterValueControl.Text;
                    }
                }
            }));

            DataTable dt = null;
            try
            {
                _log.Info("MainForm: ApplyFilter - Direction: " + m_Direction);
                
                if (m_Direction == FilterDirection.In)
                    dt = m_ArchiveConnection.GetInboundRecords(m_DataGridHeaders, criteria);
                else if (m_Direction == FilterDirection.Out)
                    dt = m_ArchiveConnection.GetOutboundRecords(m_DataGridHeaders, criteria);
                else
                {
                    //This means that both Inbound and Outbound should be loaded into a single DataTable
                    //since the DataGrid doesn't support multiple tables in the source. 
                    //We know that Incoming and Outcoming fax tables are identical
                    //so its safe to take the column descriptions and number of columns of the outbound table and
                    //Merge it with the resulting inbound table's rows.
                    var dtOut = m_ArchiveConnection.GetOutboundRecords(m_DataGridHeaders, criteria);
                    var dtIn = m_ArchiveConnection.GetInboundRecords(m_DataGridHeaders, criteria);
                    // Must run before Merge: Merge reconciles column schemas, and an outbound
                    // column longer than the inbound one would clash with inbound values; index 4
                    // assumes both tables share the same column order.
                    dtOut.Columns[4].MaxLength = 4000; //Inbound seems to have 4k max on this column. All comments come after '|' sepparator so should be safe to crop to 4k
                    dtOut.Merge(dtIn);
                    dt = dtOut;
                }
                // Column 0 holds the direction; its values are replaced by localized strings
                // below, which can be longer than the stored values, so the length limit and
                // read-only flag are lifted first.
                dt.Columns[0].MaxLength = 255; //we accept more than 'In' and 'Out' values so lets increase the field length
                dt.Columns[0].ReadOnly = false; //allow user to edit this field
                // Any value other than "IN" (case-insensitive) becomes the localized Out text, so
                // a null or unexpected direction shows as Out.
                foreach (DataRow row in dt.Rows) //we substitute the values that can have localized strings
                {
                    var dir = (string)row[0];
                    if (string.Compare(dir, "IN", true) == 0)
                    {
                        row[0] = ArchiveViewerFormStrings.strIn;
                    }
                    else
                    {
                        row[0] = ArchiveViewerFormStrings.strOut;
                    }
                }
                
            }
            catch (Exception e)
            {
                _log.Error("MainForm: ApplyFilter failed with: " + e.Message);
            }
            // Back on the UI thread to bind the result; dt stays null if any step above threw, so
            // a failed merge or a failed localization loop both end in the search-failed message
            // rather than a partial table.
            this.Invoke((MethodInvoker)(() =>
            {
                dataGridViewMain.DataSource = dt;
                if(dt == null) //nothing was found with the specified criteria or something went wrong in the middle of the process DataTable creation should be last step
                {
                    DataGridResultColumn.Visible = false;
                    MessageBox.Show(ArchiveViewerFormStrings.strSearchFailed, ArchiveViewerFormStrings.strSearch,
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                    
                }
                else
                {
                    //Hidden columns are not supposed to be visible on the Db 
                    //and should only be used to 'fill' the extended fax details
                    //upon switching to a new fax details.
                    dataGridViewMain.Columns[ArchiveViewerFormStrings.HeaderResult].Visible = false;
                    dataGridViewMain.Columns[ArchiveViewerFormStrings.HeaderID].Visible = false;
                    dataGridViewMain.Columns[ArchiveViewerFormStrings.HeaderDirection].FillWeight = 40;
                    dataGridViewMain.Columns[ArchiveViewerFormStrings.HeaderTotalPages].FillWeight = 40;
                    // Places the result icon column second to last; set after binding because
                    // binding adds the data columns after the designer column.
                    DataGridResultColumn.DisplayIndex = dataGridViewMain.ColumnCount - 2;
                    DataGridResultColumn.Visible = true;

                    // The sort is reapplied by header text because rebinding replaces the column
                    // objects, so the old column reference no longer belongs to the grid.
                    if (sortedColumn != null)
                        dataGridViewMain.Sort(dataGridViewMain.Columns[sortedColumn.HeaderText],
                                            sortedDirection);
                }

                btnApply.Enabled = true;
            }));
        }


        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            closeConnections();                       
        }

        protected void closeConnections()
        {
            if(m_ArchiveConnection != null)
            {
                m_ArchiveConnection.CloseConnection();
            }
        }

        protected void populateFilterTypeComboBoxList()
        {
            m_FilterTypeCmbList = new[]
            {
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.Direction, 
                        ControlType = FilterTypeEntry.FilterControlType.Combobox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbDirection,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.DateFrom, 
                        ControlType = FilterTypeEntry.FilterControlType.DatePicker, 
                        DisplayText = ArchiveViewerFormStrings.strCmbDateFrom,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.DateTo, 
                        ControlType = FilterTypeEntry.FilterControlType.DatePicker, 
                        DisplayText = ArchiveViewerFormStrings.strCmbDateTo,
                        Direction = FilterDirection.InOut
                    },                
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.Subject, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbSubject,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.LineNumber, 
                        ControlType = FilterTypeEntry.FilterControlType.TextboxNumbersOnly, 
                        DisplayText = ArchiveViewerFormStrings.strCmbLineNumber,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.RemoteID, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbRemoteID,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.Result, 
                        ControlType = FilterTypeEntry.FilterControlType.Combobox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbResult,
                        Direction = FilterDirection.InOut
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.RecipientCompany, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbRecipientCompany,
                        Direction = FilterDirection.Out
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.RecipientName, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbRecipientName,
                        Direction = FilterDirection.Out
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.RecipientNumber, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbRecipientNumber,
                        Direction = FilterDirection.Out
                    },
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.SenderEmail, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbSenderEmail,
                        Direction = FilterDirection.Out
                    },   
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.SenderName, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbSenderName,
                        Direction = FilterDirection.Out
                    },                         
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.BillingCode, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbBillingCode,
                        Direction = FilterDirection.Out
                    },   
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.DTMF_DID, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbDTMF_DID,
                        Direction = FilterDirection.In
                    },   
                new FilterTypeEntry 
                    {
                        FilterType = FilterType.RoutedTo, 
                        ControlType = FilterTypeEntry.FilterControlType.Textbox, 
                        DisplayText = ArchiveViewerFormStrings.strCmbRoutedTo,
                        Direction = FilterDirection.In
                    },   

            };
        }

        //Get value for each datagrid header
        protected void populateDataGridHeaderList()
        {
            m_DataGridHeaders = new Dictionary<FMArchiveColumnHeaders, string>();
            m_DataGridHeaders[FMArchiveColumnHeaders.ID] = ArchiveViewerFormStrings.HeaderID;
            m_DataGridHeaders[FMArchiveColumnHeaders.Date] = ArchiveViewerFormStrings.HeaderDate;
            m_DataGridHeaders[FMArchiveColumnHeaders.SenderName] = ArchiveViewerFormStrings.HeaderSenderName;
            m_DataGridHeaders[FMArchiveColumnHeaders.RecipientName] = ArchiveViewerFormStrings.HeaderRecipientRoutedTo;
            m_DataGridHeaders[FMArchiveColumnHeaders.Subject] = ArchiveViewerFormStrings.HeaderSubject;
            m_DataGridHeaders[FMArchiveColumnHeaders.TotalPages] = ArchiveViewerFormStrings.HeaderTotalPages;
            m_DataGridHeaders[FMArchiveColumnHeaders.Result] = ArchiveViewerFormStrings.HeaderResult;
            m_DataGridHeaders[FMArchiveColumnHeaders.Direction] = ArchiveViewerFormStrings.HeaderDirection;
            m_DataGridHeaders[FMArchiveColumnHeaders.Info] = ArchiveViewerFormStrings.HeaderInfo;
        }
       
        //Populates the Grid with the correct Result Image (Success / Failure icon) depending on the Result hidden property / column above
        private void dataGridViewMain_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Only the unbound icon column is supplied here in virtual mode; the Result value is
            // read from the hidden bound column and must be an int.
            if (e.RowIndex >= 0 && e.ColumnIndex == DataGridResultColumn.Index)
            {
                var dgvRow = (DataRowView) dataGridViewMain.Rows[e.RowIndex].DataBoundItem;
                var iResult = (int) dgvRow.Row.Field<int>(ArchiveViewerFormStrings.HeaderResult); //Actually is a int not a string            
                
                var fStatus = (StatusCodeFax)iResult;
                // Any status other than SUCCESS shows the failure icon.
                if (fStatus == StatusCodeFax.Success)
                {
                    e.Value = ArchiveViewerFormStrings.IcnSuccess;
                }                
                else
                {
                    e.Value = ArchiveViewerFormStrings.IcnFailed;    
                }
            }
        }

        //Called when clicking the Apply button
        private void btnApply_Click(object sender, EventArgs e)
        {
            /*Update table*/
            Task.Factory.StartNew(() =>
            {
                ApplyFilter();
            });            
        }

        //Shows the selected fax's details on the details screen and AlsoProvides Resend capabilities
        protected void ShowFaxDetails(string FaxID, FaxDirection Direction)
        {
            try
            {
                object ArchiveFax = null;
                if (Direction == FaxDirection.In)
                {
                    ArchiveFax = m_ArchiveConnection.GetInboundRecord(FaxID);
                }
                else
                {
                    ArchiveFax = m_ArchiveConnection.GetOutboundRecord(FaxID);
                }

                // Opened modally; the details form gets the shared connection and the resend
                // folder.
                var detailsForm = new DetailsForm(Direction, ArchiveFax, m_ArchiveConnection, m_sResendPickupFilder);
                detailsForm.ShowDialog();
            }
            catch (Exception e)
            {
                _log.Info("MainForm: ShowFaxDetails failed with: " + e.Message);
                MessageBox.Show(ArchiveViewerFormStrings.strDetailsFormError, ArchiveViewerFormStrings.strDetailsForm,
                           MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        //Change cursor style when hovering every cell 
        private void dataGridViewMain_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            var dgv = sender as DataGridView;
            if (e.ColumnIndex < 0 || e.RowIndex < 0)
            {
                dgv.Cursor = Cursors.Default;
                return;
            }          


            dgv.Cursor = Cursors.Hand;
        }

        private void dataGridViewMain_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        //Handles the user double click on a row header
        private void dataGridViewMain_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var dgv = (DataGridView)sender;
            // CurrentRow can be null on an empty grid; the direction cell holds localized text, so
            // the localized In string is compared.
            if (dgv != null && dgv.CurrentRow.Selected)
            {
                var dir = (string)dgv.CurrentRow.Cells[ArchiveViewerFormStrings.HeaderDirection].Value;
                var selectedID = (string)dgv.CurrentRow.Cells[ArchiveViewerFormStrings.HeaderID].Value;
                ShowFaxDetails(selectedID, string.Compare(dir, ArchiveViewerFormStrings.strIn, true) == 0 ? FaxDirection.In : FaxDirection.Out);    
            }
        }

        //Handles the user single click on a particular cell
        private void dataGridViewMain_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report negative indexes and are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex < 0)                            
                return;                        

            var dgv = (DataGridView)sender;
            if (dgv != null && dgv.CurrentRow.Selected)
            {                
                var dir = (string) dgv.CurrentRow.Cells[ArchiveViewerFormStrings.HeaderDirection].Value;
                var selectedID = (string) dgv.CurrentRow.Cells[ArchiveViewerFormStrings.HeaderID].Value;                
                ShowFaxDetails(selectedID, string.Compare(dir, ArchiveViewerFormStrings.strIn, true) == 0 ? FaxDirection.In : FaxDirection.Out);                
            }                        
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            var bErrorLoadingForm = false;
            var sMsgBoxMsg = string.Empty;
            var sMsgBoxHeader = string.Empty;

            // Checks run in order: configuration, version, then connection; the first failure
            // shows its message and closes the form.
            if (!LoadConfiguration())
            {
                bErrorLoadingForm = true;
                sMsgBoxHeader = ArchiveViewerFormStrings.strConfigErr;
                sMsgBoxMsg = ArchiveViewerFormStrings.strConfigErrMsg;
            }
            else if (!canUseArchiveViewer())
            {
                bErrorLoadingForm = true;
                sMsgBoxHeader = ArchiveViewerFormStrings.strValidFM;
                sMsgBoxMsg = ArchiveViewerFormStrings.strValidFMMsg;
            }
            else if(!m_ArchiveConnection.TestConnection())
            {
                bErrorLoadingForm = true;
                sMsgBoxHeader = ArchiveViewerFormStrings.strTestConnection;
                sMsgBoxMsg = ArchiveViewerFormStrings.strTestConnectionMsg;
            }

            if (bErrorLoadingForm)
            {
                MessageBox.Show(sMsgBoxMsg, sMsgBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                this.Close();
                return;
            }
            
            //Update Filters
            Task.Factory.StartNew(() =>
                {
                    ApplyFilter();
                });
        }
    }
}
