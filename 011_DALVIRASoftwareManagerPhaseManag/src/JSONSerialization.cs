/*
 * Turns a measurement model made of views, an optional header and footer, pads, tabs and UI items
 * into one JSON document that describes a tree of UI elements. PrepareUIElemets builds a single
 * Examination and appends every UIElementItem to its flat Elements list. It links the tree both
 * ways: each child gets its parent's Identificator in its constructor, and the parent lists the
 * child in Child_IDs. For each UI item, AddAndFillControlProperties adds properties that depend on
 * the item's type, and it calls GetComboListItems to turn an enum or a unit's dimensions into list
 * captions, values and a current index. IDs come from the model objects where they have one,
 * otherwise from the injected IUniqueSource, and the finished list is serialized with Json.NET.
 */
using DALVIRA.SoftwareManager.Abstractions;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Stateless apart from the ID source, so one instance can build several documents, each
    /// drawing fresh IDs from the same source.
    /// </summary>
    public class JSONSerialization {
        /// <summary>
        /// Read once for each element or button that has no ID of its own in the model, and each
        /// read is used as that element's ID.
        /// </summary>
        IUniqueSource uniqueSource;

        /// <summary>
        /// The source is stored as given, and nothing here checks it for null; the first UniqueID
        /// read in PrepareUIElemets needs it.
        /// </summary>
        public JSONSerialization(IUniqueSource uniqueSource)
        {
            this.uniqueSource = uniqueSource;
        }

        /// <summary>
        /// Fills the three ref outputs from the property's value type, which is one of three cases:
        /// enum, string or double. For any other type the lists stay as passed in and currIndex
        /// keeps its incoming value.
        /// </summary>
        private void GetComboListItems(IHardwareProperty property, ref List<string> itemCaptions, ref List<uint> itemValues, ref uint currIndex)
        {
            // Uses the runtime type of the property object, not the declared interface. That type
            // must be generic, or indexing the empty argument array throws; for example, a
            // property object closed over double yields typeof(double).
            Type UnderlyingType = property.GetType().GetGenericArguments()[0];
            // Enum case: one entry per enum value, in the order Enum.GetValues returns them, which
            // is sorted by value rather than by declaration order.
            if (UnderlyingType.IsEnum)
            {
                foreach (var value in Enum.GetValues(UnderlyingType))
                {
                    // The caption starts as the member name and is replaced when the member
                    // carries an attribute.
                    string caption = value.ToString();
                    System.Reflection.MemberInfo[] memInfo = UnderlyingType.GetMember(caption);
                    if (memInfo.Length > 0)
                    {
                        object[] attrs = memInfo[0].GetCustomAttributes(false);
                        // Only the first attribute is read, and it is cast to
                        // DescriptionAttribute, so any member with attributes must have that one
                        // first or the cast throws.
                        if (attrs.Length > 0)
                            caption = ((DescriptionAttribute)attrs[0]).Descrition;
                    }
                    itemCaptions.Add(caption);
                    // Unboxing to int requires the enum's underlying type to be int. A negative
                    // member wraps when converted to uint, so -1 becomes 4294967295.
                    itemValues.Add((uint)(int)value);
                }

                // The current value must implement IListValue; otherwise the as-cast yields null
                // and reading Index throws.
                currIndex = (uint)(property.Value as IListValue).Index;
            }
            else if (UnderlyingType == typeof(string))
            {
                // String case: the entries are the unit's dimensions, copied into a List so that
                // FindIndex can be used, and each caption is the dimension's Name.
                var dimList = new List<IDimension>((property as IHardwareProperty<string>).Value.Unit.Dimensions);
                foreach (IDimension dimension in dimList)
                {
                    // The value is the first position that compares equal, so if the same
                    // dimension appears twice, for example [A, B, A], the values come out as 0, 1,
                    // 0 rather than 0, 1, 2.
                    int index = dimList.FindIndex(dim => dim == dimension);
                    itemCaptions.Add(dimension.Name);
                    itemValues.Add((uint)index);
                }

                currIndex = (uint)(property.Value as IListValue).Index;
            }
            else if (UnderlyingType == typeof(double))
            {
                // Double case: same list as the string case, but the selection comes from the
                // property's current Dimension instead of a list index.
                var dimList = new List<IDimension>((property as IHardwareProperty<double>).Value.Unit.Dimensions);
                foreach (IDimension dimension in dimList)
                {
                    int index = dimList.FindIndex(dim => dim == dimension);
                    itemCaptions.Add(dimension.Name);
                    itemValues.Add((uint)index);
                }
                // If the current dimension is not in the list, FindIndex returns -1, which wraps
                // to 4294967295 here; the callers cast it back to int, giving -1 as the selected
                // index.
                currIndex = (uint)dimList.FindIndex(dim => dim == (property as IHardwareProperty<double>).Value.Dimension);
            }
        }

        /// <summary>
        /// Builds one element for a UI item under the given parent. isActual is passed on only by
        /// the Selector/DoubleMeasureDisplay branch, which then adds an isActual flag.
        /// </summary>
        private UIElementItem AddAndFillControlProperties(IUIProperty uiitem, UIElementItem _parent, bool isActual = false)
        {
            // The element name is built from the numeric UI type, so a UIType value of 3 yields
            // "SomeName_3", and the type code is stored as the same integer.
            UIElementItem _item = new UIElementItem(uiitem.ID, "SomeName_" + (int)uiitem.UIType, (int)uiitem.UIType, _parent.Identificator, uiitem.Style, uiitem.HotKey);

            // Each case adds only the properties its control kind reads; a type without a case,
            // such as a container, gets nothing here and only receives the Enabled property added
            // after the switch.
            switch (uiitem.UIType)
            {
                // Button: a caption and a pressed flag that always starts false; nothing is read
                // from the hardware value.
                case UITypeEnum.Button:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);
                    var CheckboxProperty = new UIElementProperty<bool>(PropertyTypesEnum.PressedCheckedSelected, "PressedCheckedSelected", false, 32);
                    _item.Properties.Add(CheckboxProperty);
                    break;
                }

                case UITypeEnum.UintDisplay:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);
                    // Text is the outer Value's ToString, unlike the Selector branch, which
                    // formats Value.Value.
                    var textItemProperty = new UIElementProperty<string>(PropertyTypesEnum.Text, "Text", uiitem.HWProperty.Value.ToString(), 128);
                    _item.Properties.Add(textItemProperty);
                    break;
                }

                case UITypeEnum.Input:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);
                    var ToolTipProperty = new UIElementProperty<string>(PropertyTypesEnum.ToolTip, "ToolTip", "", 128);
                    _item.Properties.Add(ToolTipProperty);

                    // Input fields get a fixed BoxListLength of 4 and, like selectors, a drop-down
                    // list filled from the hardware property.
                    var lineEditLenght = new UIElementProperty<uint>(PropertyTypesEnum.BoxListLength, "BoxListLength", 4, 4);
                    _item.Properties.Add(lineEditLenght);

                    List<string> itemCaptions = new List<string>();
                    List<uint> itemValues = new List<uint>();
                    uint currIndex = 0;
                    // The lists start empty and currIndex starts at 0, which stays the selected
                    // index when the value type is none of the three handled kinds.
                    GetComboListItems(uiitem.HWProperty, ref itemCaptions, ref itemValues, ref currIndex);

                    var ListCaptionsProperty = new UIElementProperty<List<string>>(PropertyTypesEnum.ListCaptions, "BoxListCaptions", itemCaptions, 0xFF80);
                    _item.Properties.Add(ListCaptionsProperty);
                    var ListValuesProperty = new UIElementProperty<List<uint>>(PropertyTypesEnum.ListValues, "BoxListValues", itemValues, 0xFF04);
                    _item.Properties.Add(ListValuesProperty);
                    var selectedIndexProperty = new UIElementProperty<int>(PropertyTypesEnum.BoxListSelectedIndex, "BoxListSelectedIndex", (int)currIndex, 3);
                    _item.Properties.Add(selectedIndexProperty);
                    break;
                }

                // Selector and DoubleMeasureDisplay share one layout: caption, list captions and
                // values, edit lengths, selection, tooltip and current text.
                case UITypeEnum.Selector:
                case UITypeEnum.DoubleMeasureDisplay:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);

                    List<string> itemCaptions = new List<string>();
                    List<uint> itemValues = new List<uint>();
                    uint currIndex = 0;
                    GetComboListItems(uiitem.HWProperty, ref itemCaptions, ref itemValues, ref currIndex);

                    var ListCaptionsProperty = new UIElementProperty<List<string>>(PropertyTypesEnum.ListCaptions, "BoxListCaptions", itemCaptions, 0xFF80);
                    _item.Properties.Add(ListCaptionsProperty);
                    var ListValuesProperty = new UIElementProperty<List<uint>>(PropertyTypesEnum.ListValues, "BoxListValues", itemValues, 0xFF04);
                    _item.Properties.Add(ListValuesProperty);
                    // LineEditLength is fixed at 16 and BoxListLength at 4 for both kinds of
                    // control.
                    var textLineEditLenght = new UIElementProperty<uint>(PropertyTypesEnum.LineEditLength, "LineEditLength", 16, 4);
                    _item.Properties.Add(textLineEditLenght);
                    var lineEditTextLenght = new UIElementProperty<uint>(PropertyTypesEnum.BoxListLength, "BoxListLength", 4, 4);
                    _item.Properties.Add(lineEditTextLenght);
                    var selectedIndexProperty = new UIElementProperty<int>(PropertyTypesEnum.BoxListSelectedIndex, "BoxListSelectedIndex", (int)currIndex, 3);
                    _item.Properties.Add(selectedIndexProperty);
                    var ToolTipProperty = new UIElementProperty<string>(PropertyTypesEnum.ToolTip, "ToolTip", "", 128);
                    _item.Properties.Add(ToolTipProperty);
                    // The edit text is the inner value formatted with ToString, so it uses that
                    // type's default formatting.
                    var textItemProperty = new UIElementProperty<string>(PropertyTypesEnum.Text, "LineEditText", uiitem.HWProperty.Value.Value.ToString(), 128);
                    _item.Properties.Add(textItemProperty);
                    // Only the control whose ID equals the tab's ActualID gets this flag; all
                    // other controls omit the property entirely instead of sending false.
                    if (isActual)
                    {
                        var isActualProperty = new UIElementProperty<bool>(PropertyTypesEnum.isActual, "isActual", true, 32);
                        _item.Properties.Add(isActualProperty);
                    }
                    break;
                }

                case UITypeEnum.Checkbox:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);
                    var ToolTipProperty = new UIElementProperty<string>(PropertyTypesEnum.ToolTip, "ToolTip", "", 128);
                    _item.Properties.Add(ToolTipProperty);
                    // The checked state is read from the inner hardware value, so a checkbox needs
                    // a property that holds a boolean.
                    var CheckboxProperty = new UIElementProperty<bool>(PropertyTypesEnum.PressedCheckedSelected, "PressedCheckedSelected", (bool)uiitem.HWProperty.Value.Value, 32);
                    _item.Properties.Add(CheckboxProperty);
                    break;
                }

                case UITypeEnum.ToggleButton:
                {
                    var captionProperty = new UIElementProperty<string>(PropertyTypesEnum.Caption, "Caption", uiitem.Caption, 128);
                    _item.Properties.Add(captionProperty);

                    List<string> itemCaptions = new List<string>();
                    List<uint> itemValues = new List<uint>();
                    uint currIndex = 0;
                    // Only the captions of the gathered list are sent for a toggle button; its
                    // values and current index are not added as properties.
                    GetComboListItems(uiitem.HWProperty, ref itemCaptions, ref itemValues, ref currIndex);

                    // The property name is "ListCaptions" here, while the other list-based
                    // controls use "BoxListCaptions" for the same PropertyTypesEnum value.
                    var ListCaptionsProperty = new UIElementProperty<List<string>>(PropertyTypesEnum.ListCaptions, "ListCaptions", itemCaptions, 0xFF80);
                    _item.Properties.Add(ListCaptionsProperty);
                    // Index is reached through dynamic binding, so a value without an Index member
                    // fails at run time with a binder exception. Convert.ToBoolean maps index 0 to
                    // false and any other index, such as 1, to true.
                    UIElementProperty<bool> CheckboxProperty = new UIElementProperty<bool>(PropertyTypesEnum.PressedCheckedSelected, "PressedCheckedSelected", Convert.ToBoolean(((dynamic)uiitem.HWProperty.Value).Index), 32L);
                    _item.Properties.Add(CheckboxProperty);
                    var ToolTipProperty = new UIElementProperty<string>(PropertyTypesEnum.ToolTip, "ToolTip", "", 128);
                    _item.Properties.Add(ToolTipProperty);
                    break;
                }
                
                // TableView gets fixed content that does not depend on the UI item: five column
                // headers and a cell list.
                case UITypeEnum.TableView:
                {
                    var columncount = new UIElementProperty<uint>(PropertyTypesEnum.TableWidgetColumnCount, "TableWidgetColumnCount", 5, 4);
                    _item.Properties.Add(columncount);
                    var columnName = new UIElementProperty<List<string>>(PropertyTypesEnum.TableWidgetColumnName, "TableWidgetColumnName", new List<string> { "Fout", "2-15", "15-24", "24-31", "31-40" }, 0xFF80);
                    _item.Properties.Add(columnName);
                    // The 20 cell strings fall into four groups of five, one string per column
                    // given by the count of 5 above.
                    var cellvaules = new UIElementProperty<List<string>>(PropertyTypesEnum.TableWidgetCellValues, "TableWidgetCellValues",
                        new List<string> {
                        "Cum1", "1", "2", "2", "2",
                        "Ctrl1", "0", "1", "1", "1",
                        "Ctrl2", "0", "1", "0", "1",
                        "Ctrl3", "0", "0", "0", "0" }, 0xFF80);
                    _item.Properties.Add(cellvaules);
                    break;
                }
            }

            // Added to every element whatever its type, so HWProperty must be non-null for all UI
            // items, including buttons and tables.
            var visibleProperty = new UIElementProperty<bool>(PropertyTypesEnum.Enabled, "Enabled", uiitem.HWProperty.IsEnabled, 32);
            _item.Properties.Add(visibleProperty);

            return _item;
        }

        /// <summary>
        /// Builds the whole document in one pass and writes it to jsonOutput. buttonConfigID and
        /// menuId are assigned here, while buttonSystemMenuID is only read, so the caller must set
        /// it beforehand. Exceptions from the steps below propagate to the caller rather than
        /// turning into an error code.
        /// </summary>
        public JSONSerializationError PrepareUIElemets(in IUIMeasurement measurment, ref string jsonOutput, ref long buttonConfigID, ref long buttonSystemMenuID, ref long menuId)
        {
            // The document always holds exactly one examination, with ID 1, and every element is
            // appended to its Elements list.
            var examinations = new ExaminationList();
            examinations.Examinations.Add(new Examination(1, "Phaze"));
            Examination examination = examinations.Examinations[0];

            // The root container has parent 0 and type code 1, and the last argument packs 0xEF
            // into three bytes, giving 0xEFEFEF; this value recurs for most elements below.
            UIElementItem _main = new UIElementItem(uniqueSource.UniqueID, "lhGlobal", 1, 0, UIStyleAttribute.GetStyle(UITypeEnum.HorizontalWidgetContainer), 0xEF << 16 | 0xEF << 8 | 0xEF);
            UIElementProperty<bool> fullscreenProperty = new UIElementProperty<bool>(PropertyTypesEnum.FullScreen, "FullScreen", true, 32);
            _main.Properties.Add(fullscreenProperty);


            // The two stretch entries match the root's at most two children, the upper and lower
            // parts, which are added to Child_IDs at the very end in that order.
            UIElementProperty<uint[]> stretchProperty = new UIElementProperty<uint[]>(PropertyTypesEnum.Stretch, "Stretch", new uint[2] { 3, 1 }, 0xFF00);
            _main.Properties.Add(stretchProperty);
            examination.Elements.Add(_main);

            UIElementItem _upper = null;
            // The upper stack is created only when there is at least one view; a header or footer
            // alone produces no upper part.
            if (measurment.Views.Count > 0)
            {
                _upper = new UIElementItem(uniqueSource.UniqueID, "lcswMenu", 0, _main.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.CStackedWidget), 0xEF << 16 | 0xEF << 8 | 0xEF);
                examination.Elements.Add(_upper);

                UIElementItem _split, _pict;
                // The header, if any, becomes the upper stack's first child, ahead of the splitter
                // and the footer.
                if (measurment.Header != null)
                {
                    var _ctopODD = new UIElementItem(measurment.Header.ID, "cHtmlHeader", (int)UITypeEnum.HTMLView, _upper.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.HTMLView), 0xEF << 16 | 0xEF << 8 | 0xEF);
                    // The HTML source is sent as two strings: the process's current working
                    // directory and the header's HTML value. The directory is read at build time.
                    var _HtmlPathProperty = new UIElementProperty<string[]>(PropertyTypesEnum.HTMLSource, "HTMLSource", new string[2] {Directory.GetCurrentDirectory(), measurment.Header.HTML }, 0xFF80);
                    _ctopODD.Properties.Add(_HtmlPathProperty);
                    var _HtmlHeightProperty = new UIElementProperty<int>(PropertyTypesEnum.HTMLHeight, "HTMLHeight", 150, 3);
                    _ctopODD.Properties.Add(_HtmlHeightProperty);

                    _upper.Child_IDs.Add(_ctopODD.Identificator);
                    examination.Elements.Add(_ctopODD);
                }

                // The splitter gets a fresh ID and the literal type code 16, and it holds the
                // picture container plus any styled table views.
                _split = new UIElementItem(uniqueSource.UniqueID, "splitter", 16, _upper.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.vSplitter), 0xEF << 16 | 0xEF << 8 | 0xEF);
                examination.Elements.Add(_split);

                // The vertical container inside the splitter receives the unstyled tables, graphs
                // and top/bottom tables of all views; its SizePolicy is sent as the two bytes 7,
                // 7.
                _pict = new UIElementItem(uniqueSource.UniqueID, "vertgraphandodd", 0, _split.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.VerticalWidgetContainer), 0xEF << 16 | 0xEF << 8 | 0xEF);
                examination.Elements.Add(_pict);
                var _pictSizePolicyProperty = new UIElementProperty<List<byte>>(PropertyTypesEnum.SizePolicy, "SizePolicy", new List<byte>() { 7, 7 }, 0xFF00);
                _pict.Properties.Add(_pictSizePolicyProperty);


                // The container is registered first, so it stays the splitter's first child before
                // any styled table views added in the loop.
                _split.Child_IDs.Add(_pict.Identificator);
                _upper.Child_IDs.Add(_split.Identificator);
                foreach (var view in measurment.Views)
                {
                    UIElementItem _ctopODD, _cxygView, _cbottomODD;

                    // Table views are placed by their style: Style 0 puts the table inside the
                    // picture container with the default table style, while a non-zero style, for
                    // example 5, makes it a direct child of the splitter using that style.
                    if (view is ITableView)
                    {
                        // The parent ID in the constructor and the Child_IDs list chosen below
                        // follow the same Style test, so both directions of the link agree.
                        _ctopODD = new UIElementItem(view.ID, "ctableView" + view.ID, (int)UITypeEnum.TableView, view.Style == 0 ? _pict.Identificator : _split.Identificator, view.Style == 0 ? UIStyleAttribute.GetStyle(UITypeEnum.TableView) : view.Style, 0xEF << 16 | 0xEF << 8 | 0xEF);
                        if (view.Style != 0)
                            _split.Child_IDs.Add(_ctopODD.Identificator);
                        else
                            _pict.Child_IDs.Add(_ctopODD.Identificator);

                        examination.Elements.Add(_ctopODD);

                        var columnCount = new UIElementProperty<int>(PropertyTypesEnum.ColumnCount, "ColumnCount", (view as ITableView).ColumnCount, 4);
                        _ctopODD.Properties.Add(columnCount);
                        var rowCnt = new UIElementProperty<int>(PropertyTypesEnum.RowCount, "RowCount", (view as ITableView).RowCount, 4);
                    }
                    else
                    {
                        // Other views expand into up to three stacked elements in the picture
                        // container, in order: an optional top table, the XY graph and an optional
                        // bottom table.
                        if (view.TopODD != null)
                        {
                            _ctopODD = new UIElementItem(view.TopODD.ID, "ctopODD" + view.TopODD.ID, (int)UITypeEnum.TableView, _pict.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.TableView), 0xEF << 16 | 0xEF << 8 | 0xEF);
                            examination.Elements.Add(_ctopODD);

                            _pict.Child_IDs.Add(_ctopODD.Identificator);
                            var columnCount = new UIElementProperty<int>(PropertyTypesEnum.ColumnCount, "ColumnCount", view.TopODD.ColumnCount, 4);
                            _ctopODD.Properties.Add(columnCount);
                            var rowCnt = new UIElementProperty<int>(PropertyTypesEnum.RowCount, "RowCount", view.TopODD.RowCount, 4);
                            var visibility = new UIElementProperty<bool>(PropertyTypesEnum.Visible, "Visible", view.TopODD.IsVisible, 32);
                            _ctopODD.Properties.Add(visibility);
                            var HeightProperty = new UIElementProperty<int>(PropertyTypesEnum.Height, "Height", 80, 3);
                            _ctopODD.Properties.Add(HeightProperty);
                        }

                        // The graph takes the view's own ID, while the tables above and below take
                        // the IDs of their TopODD and BottomODD objects.
                        _cxygView = new UIElementItem(view.ID, "cxygView" + view.ID, (int)UITypeEnum.XYGraph, _pict.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.XYGraph), 0xEF << 16 | 0xEF << 8 | 0xEF);
                        examination.Elements.Add(_cxygView);

                        _pict.Child_IDs.Add(_cxygView.Identificator);
                        // The X range of the graph is fixed at 0 to 5 and does not depend on the
                        // view's data.
                        var minxGraphProperty = new UIElementProperty<int>(PropertyTypesEnum.XYGraphMinX, "XYGraphMinX", 0, 16);
                        _cxygView.Properties.Add(minxGraphProperty);
                        var maxxGraphProperty = new UIElementProperty<int>(PropertyTypesEnum.XYGraphMaxX, "XYGraphMaxX", 5, 16);
                        _cxygView.Properties.Add(maxxGraphProperty);

                        // Same shape as the top table: column count, visibility from the model and
                        // a fixed height of 80.
                        if (view.BottomODD != null)
                        {
                            _cbottomODD = new UIElementItem(view.BottomODD.ID, "cbottomODD" + view.BottomODD.ID, (int)UITypeEnum.TableView, _pict.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.TableView), 0xEF << 16 | 0xEF << 8 | 0xEF);
                            examination.Elements.Add(_cbottomODD);

                            _pict.Child_IDs.Add(_cbottomODD.Identificator);
                            var columnCount = new UIElementProperty<int>(PropertyTypesEnum.ColumnCount, "ColumnCount", view.BottomODD.ColumnCount, 4);
                            _cbottomODD.Properties.Add(columnCount);
                            var rowCnt = new UIElementProperty<int>(PropertyTypesEnum.RowCount, "RowCount", view.BottomODD.RowCount, 4);
                            var visibility = new UIElementProperty<bool>(PropertyTypesEnum.Visible, "Visible", view.BottomODD.IsVisible, 32);
                            _cbottomODD.Properties.Add(visibility);
                            var HeightProperty = new UIElementProperty<int>(PropertyTypesEnum.Height, "Height", 80, 3);
                            _cbottomODD.Properties.Add(HeightProperty);
                        }
                    }
                }

                // The footer is the upper stack's last child. It is handled only inside the views
                // branch, so a footer is dropped when there are no views.
                if (measurment.Footer != null)
                {
                    var _cHtmlFooter = new UIElementItem(measurment.Footer.ID, "cHtmlFooter", (int)UITypeEnum.HTMLView, _upper.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.HTMLView), 0xEF << 16 | 0xEF << 8 | 0xEF);
                    var _HtmlPathProperty = new UIElementProperty<string[]>(PropertyTypesEnum.HTMLSource, "HTMLSource", new string[2] { Directory.GetCurrentDirectory(), measurment.Footer.HTML }, 0xFF80);
                    _cHtmlFooter.Properties.Add(_HtmlPathProperty);
                    var _HtmlHeightProperty = new UIElementProperty<int>(PropertyTypesEnum.HTMLHeight, "HTMLHeight", 80, 3);
                    _cHtmlFooter.Properties.Add(_HtmlHeightProperty);

                    // Pairs are flattened into one list, key then value, so pairs (k1, v1) and
                    // (k2, v2) become [k1, v1, k2, v2].
                    var contenthotkeys = new List<uint>();
                    foreach(var pair in measurment.Footer.contentHotkeys)
                    {
                        contenthotkeys.Add(pair.Key);
                        contenthotkeys.Add((uint)pair.Value);
                    }
                    var _contenthotkeysProperty = new UIElementProperty<List<uint>>(PropertyTypesEnum.HotKeys, "HotKeys", contenthotkeys, 0xFF04);
                    _cHtmlFooter.Properties.Add(_contenthotkeysProperty);

                    _upper.Child_IDs.Add(_cHtmlFooter.Identificator);
                    examination.Elements.Add(_cHtmlFooter);
                }
            }


            // A menu ID is drawn whether or not any pads exist, so the caller always receives a
            // fresh menuId, even when no sidebar element uses it.
            menuId = uniqueSource.UniqueID;
            UIElementItem _lower = null;
            // The sidebar is created only when there is at least one pad; otherwise the root has
            // no lower child.
            if (measurment.Pads.Count > 0)
            {
                _lower = new UIElementItem(menuId, "lcswMenu", 11, _main.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.CSidebarWidget), 0xEF << 16 | 0xEF << 8 | 0xEF);

                // The config button ID is assigned only in this branch; with no pads, the caller's
                // buttonConfigID stays unchanged.
                buttonConfigID = uniqueSource.UniqueID;
                // The button description is a JSON string built by concatenation and nested as a
                // string value, so an ID of 42 gives {"id":42,"caption":"","hotkey":77}.
                var configButton = new UIElementProperty<string>(PropertyTypesEnum.ConfigMenuButton, "configBtnId", "{\"id\":" + buttonConfigID + ",\"caption\":\"\",\"hotkey\":" + 77 + "}", 128);
                _lower.Properties.Add(configButton);
                // Uses whatever buttonSystemMenuID the caller passed in.
                var systemmenuButton = new UIElementProperty<string>(PropertyTypesEnum.SystemMenuButton, "systemmenuBtnId", "{\"id\":" + buttonSystemMenuID + ",\"caption\":\"\",\"hotkey\":" + 115 + "}", 128);
                _lower.Properties.Add(systemmenuButton);
                var widthLower = new UIElementProperty<long>(PropertyTypesEnum.Width, "width", 470, 3);
                _lower.Properties.Add(widthLower);

                examination.Elements.Add(_lower);

                List<string> menuCaptions = new List<string>();
                // Each pad becomes a tab widget under the sidebar, with its tabs along the bottom
                // edge, and its caption is collected for the sidebar's own list.
                foreach (var pad in measurment.Pads)
                {
                    UIElementItem _lwgMenuTabCtrl = new UIElementItem(pad.ID, "lwgMenuTabCtrl", (int)UITypeEnum.TabWidget, _lower.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.TabWidget), 0xEF << 16 | 0xEF << 8 | 0xEF);
                    UIElementProperty<uint> orientationProperty = new UIElementProperty<uint>(PropertyTypesEnum.Orientation, "Orientation", (uint)(TabWidgetSideEnum.bottom), 2);
                    _lwgMenuTabCtrl.Properties.Add(orientationProperty);
                    examination.Elements.Add(_lwgMenuTabCtrl);
                    _lower.Child_IDs.Add(_lwgMenuTabCtrl.Identificator);
                    // The caption positions follow pad order, so index i in the sidebar list
                    // refers to the i-th tab widget in the sidebar's Child_IDs.
                    menuCaptions.Add(pad.Caption);

                    var subMenuCaptions = new List<string>();
                    // Each tab becomes a scroll area holding a vertical menu box, and the tab's
                    // controls go into that box.
                    foreach (var tab in pad.Tabs)
                    {
                        UIElementItem _scrollArea = new UIElementItem(tab.ID, "scrollArea", (int)UITypeEnum.ScrollArea, _lwgMenuTabCtrl.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.ScrollArea), 0xEF << 16 | 0xEF << 8 | 0xEF);
                        examination.Elements.Add(_scrollArea);
                        _lwgMenuTabCtrl.Child_IDs.Add(_scrollArea.Identificator);

                        // The menu box takes a fresh ID, and in the position that gets 0xEFEFEF
                        // elsewhere it receives the tab's Hotkey.
                        UIElementItem _lwgMenuTab = new UIElementItem(uniqueSource.UniqueID, "lwgMenuTab", (int)UITypeEnum.VertBoxMenu, _scrollArea.Identificator, UIStyleAttribute.GetStyle(UITypeEnum.VertBoxMenu), tab.Hotkey);
                        examination.Elements.Add(_lwgMenuTab);
                        _scrollArea.Child_IDs.Add(_lwgMenuTab.Identificator);

                        subMenuCaptions.Add(tab.Caption);

                        // Every UI item is tested against every tab, so an item is placed under
                        // each tab its Pad equals, and items whose Pad matches no tab are left out
                        // of the document.
                        foreach (var uiitem in measurment.UIs)
                        {
                            if (uiitem.Pad.Equals(tab))
                            {
                                // The control is built and linked to the menu box before the next
                                // item, so children keep the order of measurment.UIs.
                                UIElementItem _item = AddAndFillControlProperties(uiitem, _lwgMenuTab, tab.ActualID == uiitem.ID);
                                examination.Elements.Add(_item);
                                _lwgMenuTab.Child_IDs.Add(_item.Identificator);
                            }
                        }

                        // Added after the controls, so every menu box carries the spacer flag even
                        // when no control matched it.
                        var _BottomSpacer = new UIElementProperty<bool>(PropertyTypesEnum.BottomSpacer, "BottomSpacer", true, 32);
                        _lwgMenuTab.Properties.Add(_BottomSpacer);
                    }

                    // Tab captions follow tab order, and index 0 is preselected, so the first tab
                    // of each pad starts active.
                    var captionProperty = new UIElementProperty<List<string>>(PropertyTypesEnum.ListCaptions, "BoxListCaptions", subMenuCaptions, 0xFF80);
                    _lwgMenuTabCtrl.Properties.Add(captionProperty);
                    var selectedProperty = new UIElementProperty<int>(PropertyTypesEnum.BoxListSelectedIndex, "BoxListSelectedIndex", 0, 3);
                    _lwgMenuTabCtrl.Properties.Add(selectedProperty);
                }

                // The sidebar lists the pad captions with index 0 selected, so the first pad
                // starts shown.
                var captionProperty2 = new UIElementProperty<List<string>>(PropertyTypesEnum.ListCaptions, "BoxListCaptions", menuCaptions, 0xFF80);
                _lower.Properties.Add(captionProperty2);

                var _setProperty = new UIElementProperty<int>(PropertyTypesEnum.BoxListSelectedIndex, "BoxListSelectedIndex", 0, 3);
                _lower.Properties.Add(_setProperty);
            }

            // The root's children are added only now, after both branches ran, and their order,
            // upper before lower, matches the two stretch entries.
            if (_upper != null)
                _main.Child_IDs.Add(_upper.Identificator);
            if (_lower != null)
                _main.Child_IDs.Add(_lower.Identificator);
            // All elements are serialized as one flat list, and the tree is rebuilt from the
            // parent IDs and Child_IDs.
            jsonOutput = JsonConvert.SerializeObject(examinations, Formatting.Indented);

            // Success is the only value this method returns; any failure leaves as an exception
            // before this point.
            return JSONSerializationError.Success;
        }
    }
}
