/*
 * Lets a user pick a file cabinet and enter a search value for each of its fields in a property
 * grid, then returns those entries as a MetadataCollection. On load the cabinet list comes from
 * DocuwareProxy, is bound to the toolstrip combo, any preset cabinet is reselected and the grid is
 * filled; each later selection rebuilds the grid from that cabinet's fields, prefilled from the
 * collection assigned through MetadataCollection. Grid edits mark the control dirty and raise
 * ValueChanged. DocuwareProxy and MetadataCollection are used directly during load and grid
 * filling, so both must be assigned before the control loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Telmevio.Configuration.UIEditors;
using Telmevio.Configuration.UserControls;
using Telmevio.Controls.Telmevio.Controls;
using Telmevio.Docuware;

namespace Telmevio.Configuration.UserControls
{
  public partial class DocuwareSearch : UserControl
  {
    private DocuwareProxyBase _docuwareProxy;
    /// <summary>
    /// Only read while the grid is built, to prefill values; the public getter returns a new
    /// collection built from the grid, not this one.
    /// </summary>
    private MetadataCollection _metadataCollection;
    /// <summary>
    /// Initial value of the operator row shown in search mode; the public getter reads the grid row
    /// instead.
    /// </summary>
    private SearchMode _searchModeOperator;
    private List<DocuwareField> _fields;
    private bool _hideFileCabinetSelection;
    /// <summary>
    /// Cabinet chosen through the setters before load, reapplied after binding the list because
    /// setting DataSource replaces the selection.
    /// </summary>
    private Guid _presetFileCabinetGuid;

    public event EventHandler ValueChanged;

    /// <summary>
    /// Nothing in this class resets the flag, so IsDirty stays true after the first change.
    /// </summary>
    public void OnValueChanged()
    {
      _isDirty = true;
      ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    private bool _isDirty = false;
    private bool _isSearchMode = false;
    private bool _allowVariableSelection = true;
    private bool _isLoading = false;

    private string _valueDescriptionString = "Search Value";

    public DocuwareSearch()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Each cabinet field gets a category named after its display name, holding a read-only
    /// database-name row and an editable value row; the optional operator row goes first under its
    /// own category.
    /// </summary>
    private void ComboFileCabinetsOnSelectedValueChanged(object sender, EventArgs eventArgs)
    {
      if (tsComboFileCabinets.ComboBox.SelectedValue == null)
        return;

      var fileCabinetGuid = (Guid)tsComboFileCabinets.ComboBox.SelectedValue;
      if (fileCabinetGuid == Guid.Empty)
        return;

      _fields = _docuwareProxy.GetFields(fileCabinetGuid);
      _fields.Sort();

      // Removing before adding keeps one subscription, since this runs on every selection change.
      gridFields.PropertyValueChanged -= OnPropertyValueChanged;
      gridFields.PropertyValueChanged += OnPropertyValueChanged;
      gridFields.ShowCustomProperties = true;
      gridFields.ToolbarVisible = false;

      gridFields.Item.Clear();

      if (_isSearchMode)
      {
        var prop = new CustomProperty("Search Operator",
          _searchModeOperator, false,
          "1. Search Settings",
          "Choose the operator how the fields are related to each other.", true);
        // SearchModeOperator finds this row by this exact Tag string.
        prop.Tag = "SearchModeOperator";
        gridFields.Item.Add(prop);
      }

      foreach (DocuwareField docuwareField in _fields)
      {
        gridFields.Item.Add("Database Name", docuwareField.DatabaseName, true,
          "Field: " + docuwareField.DisplayName,
          "", true);

        var val = string.Empty;

        // Fields with no entry in the collection start with an empty value.
        if (_metadataCollection.Contains(docuwareField.DatabaseName))
          val = _metadataCollection[docuwareField.DatabaseName].FieldValue;

        if (ExtendedTag == null)
          ExtendedTag = new ExtendedTagAttribute();

        ExtendedTag.UIEditorPropertyValues = new Dictionary<string, object> {{"HtmlEnabled", false}};
        // Attaches the editor settings to this value instance, so the custom editor receives
        // HtmlEnabled false.
        TypeDescriptor.AddAttributes(val,
          new Attribute[]
          {
            ExtendedTag
          });

        var prop = new CustomProperty();
        prop.Name = _valueDescriptionString;
        prop.Value = val;
        prop.IsReadOnly = false;
        prop.Visible = true;
        prop.Description = "Please enter a Docuware like search string";
        prop.Category = "Field: " + docuwareField.DisplayName;
        prop.CustomEditor = new UISimpleTypeEditor();
        // GetSearchCriteria keeps only rows whose Tag is a DocuwareField, so this Tag is what
        // marks a value row.
        prop.Tag = docuwareField;

        gridFields.Item.Add(prop);
      }

      gridFields.Refresh();
    }

    /// <summary>
    /// Value rows are recognised by their label, which equals ValueDescriptionString; the edited
    /// value is a new instance, so the editor attribute is attached to it again. Any property
    /// change, including the operator, raises ValueChanged.
    /// </summary>
    private void OnPropertyValueChanged(object o, PropertyValueChangedEventArgs args)
    {
      if (args.ChangedItem.GridItemType == GridItemType.Property &&
          args.ChangedItem.Label == _valueDescriptionString)
        if (args.ChangedItem.GridItemType == GridItemType.Property)
        {
          if (ExtendedTag == null)
            ExtendedTag = new ExtendedTagAttribute();

          ExtendedTag.UIEditorPropertyValues = new Dictionary<string, object> {{"HtmlEnabled", false}};
          TypeDescriptor.AddAttributes(args.ChangedItem.Value,
            new Attribute[]
            {
              ExtendedTag
            });
        }

      OnValueChanged();
    }

    public DocuwareProxyBase DocuwareProxy
    {
      set { _docuwareProxy = value; }
      get { return _docuwareProxy; }
    }

    public MetadataCollection MetadataCollection
    {
      get { return GetSearchCriteria(); }
      set
      {
        if (value == null)
          throw new ArgumentNullException(nameof(value));

        _metadataCollection = value;
      }
    }

    public bool AllowVariableSelection
    {
      get { return _allowVariableSelection; }
      set { _allowVariableSelection = value; }
    }

    public SearchMode SearchModeOperator
    {
      get
      {
        // Returns the operator as currently edited; the default value comes back when search mode
        // is off or the grid has not been built.
        foreach (CustomProperty property in gridFields.Item)
          if (property.Tag as string == "SearchModeOperator")
            return (SearchMode)property.Value;

        return default(SearchMode);
      }
      set { _searchModeOperator = value; }
    }

    public bool IsSearchMode
    {
      get { return _isSearchMode; }
      set { _isSearchMode = value; }
    }

    public bool IsDirty => _isDirty;

    public DocuwareFileCabinet SelectedFileCabinet
    {
      get
      {
        if (tsComboFileCabinets.ComboBox == null)
          return new DocuwareFileCabinet();
        else
          return (tsComboFileCabinets.ComboBox.SelectedItem as DocuwareFileCabinet);
      }
      set
      {
        // Kept for the load, where binding the cabinet list replaces the selection.
        _presetFileCabinetGuid = value?.Guid ?? Guid.Empty;
        tsComboFileCabinets.ComboBox.SelectedItem = value;
      }
    }

    public Guid SelectedFileCabinetGuid
    {
      get
      {
        if (tsComboFileCabinets.ComboBox == null)
          return Guid.Empty;
        else
          return (Guid)tsComboFileCabinets.ComboBox.SelectedValue;
      }
      set
      {
        _presetFileCabinetGuid = value;
        tsComboFileCabinets.ComboBox.SelectedValue = value;
      }
    }

    public bool HideFileCabinetSelection
    {
      get { return _hideFileCabinetSelection; }
      set
      {
        _hideFileCabinetSelection = value;
        tsLabelFileCabinet.Visible = !value;
        tsComboFileCabinets.Visible = !value;
      }
    }

    public ExtendedTagAttribute ExtendedTag { get; set; }

    public string ValueDescriptionString
    {
      get { return _valueDescriptionString; }
      set { _valueDescriptionString = value; }
    }

    /// <summary>
    /// Example: a value row for field ORDER with value "4711" yields the entry ORDER = "4711"; rows
    /// whose value is blank or whitespace are skipped.
    /// </summary>
    private MetadataCollection GetSearchCriteria()
    {
      var mc = new MetadataCollection();
      // An empty Guid is stored when no cabinet is selected.
      mc.FileCabinetGuid = SelectedFileCabinet?.Guid ?? Guid.Empty;
      foreach (CustomProperty customProperty in gridFields.Item)
      {
        var docuwareField = customProperty.Tag as DocuwareField;

        if (docuwareField != null && !string.IsNullOrWhiteSpace(customProperty.Value as string))
          mc.SetValue(docuwareField.DatabaseName,
            customProperty.Value as string, true);
      }

      return mc;
    }

    private void DocuwareSearch_Load(object sender, EventArgs e)
    {
      _isLoading = true;

      List<DocuwareFileCabinet> list = _docuwareProxy.GetFileCabinets(true);

      tsComboFileCabinets.ComboBox.DisplayMember = "Name";
      tsComboFileCabinets.ComboBox.ValueMember = "Guid";
      tsComboFileCabinets.ComboBox.DataSource = list;
      // Reselected before the handler is subscribed, so binding and reselection do not build the
      // grid.
      if (_presetFileCabinetGuid != Guid.Empty)
        tsComboFileCabinets.ComboBox.SelectedValue = _presetFileCabinetGuid;
      tsComboFileCabinets.ComboBox.SelectedValueChanged += ComboFileCabinetsOnSelectedValueChanged;

      // Selecting the value that is already selected raises no event, so the fields of the
      // selected cabinet are loaded here.
      if (SelectedFileCabinet != null)
      {
        ComboFileCabinetsOnSelectedValueChanged(this, EventArgs.Empty);
      }

      _isLoading = false;
    }
  }
}
