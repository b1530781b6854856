using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.Abstractions;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu
{
    /// <summary>
    /// Each Add helper builds one UIElementItem, links it under parent by adding its id to
    /// parent.Child_IDs, and registers it in window.Elements; both lists must get the id or the
    /// element is either orphaned or missing from the window.
    /// </summary>
    public class WidgetWrapper
    {
        /// <summary>
        /// Добавить маленькую кнопку "Закрыть" в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="imgPath">Путь к иконке</param>
        /// <param name="isEnabled">Доступна ли кнопка "Закрыть"</param>
        /// <returns></returns>
        public static UIElementItem AddCloseButton(Window window, UIElementItem parent, long id, string imgPath, bool isEnabled)
        {
            // Style 23 is fixed here rather than taken from UIStyleAttribute, so this button
            // ignores the default PushButton style.
            var pushButton = new UIElementItem(id, "ButtonAlignments", (int)UITypeEnum.PushButton, parent.Identificator, 23);

            var name = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", "X");
            var height = new UIElementProperty<int>((long)UIElementPropertyName.Height, "Height", 90);
            var width = new UIElementProperty<int>((long)UIElementPropertyName.Width, "Width", 95);
            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            var image = new UIElementProperty<string>((long)UIElementPropertyName.Image, "Image", imgPath);

            // Properties go in as image, caption, height, width, enabled; the size 90 by 95 is
            // fixed regardless of caption.
            pushButton.Properties.Add(image);
            pushButton.Properties.Add(name);
            pushButton.Properties.Add(height);
            pushButton.Properties.Add(width);
            pushButton.Properties.Add(enabled);

            parent.Child_IDs.Add(pushButton.Identificator);
            window.Elements.Add(pushButton);

            return pushButton;
        }

        /// <summary>
        /// Добавить большую кнопку "Назад" в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="imgPath">Путь к иконке</param>
        /// <param name="isVisible">Отображать ли кнопку "Назад"</param>
        /// <returns></returns>
        public static UIElementItem AddBackButton(Window window, UIElementItem parent, long id, string imgPath, bool isVisible)
        {
            // Same layout as the close button but with style 25 and a Visible property instead of
            // Enabled, so a hidden back button is still enabled.
            var pushButton = new UIElementItem(id, "ButtonAlignments", (int)UITypeEnum.PushButton, parent.Identificator, 25);

            var name = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", "Back");
            var height = new UIElementProperty<int>((long)UIElementPropertyName.Height, "Height", 90);
            var width = new UIElementProperty<int>((long)UIElementPropertyName.Width, "Width", 95);
            var visible = new UIElementProperty<bool>((long)UIElementPropertyName.Visible, "Visible", isVisible);
            var image = new UIElementProperty<string>((long)UIElementPropertyName.Image, "Image", imgPath);

            pushButton.Properties.Add(image);
            pushButton.Properties.Add(name);
            pushButton.Properties.Add(height);
            pushButton.Properties.Add(width);
            pushButton.Properties.Add(visible);

            parent.Child_IDs.Add(pushButton.Identificator);
            window.Elements.Add(pushButton);

            return pushButton;
        }

        /// <summary>
        /// Добавить контэйнер с горизонтальным/вертикальным выравниванием дочерних элементов
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="name">Название UI-элемента, рекомендуемый формат именования "[deviceName]Manager[Page Int]Menu" </param>
        /// <param name="isVertical">true - дочерние элементы будут выравниваться вертикально, false - горизонтально</param>
        /// <param name="style">По умолчанию - -1, если явно не указан стиль, берутся дефолтные атрибуты</param> 
        /// <returns></returns>
        public static UIElementItem AddContainer(Window window, UIElementItem parent, long id, string name, bool isVertical = false, int style = -1)
        {
            var type = isVertical ? UITypeEnum.VerticalAlignments : UITypeEnum.HorizontalAlignments;
            // A style of -1 means "not given" and is replaced with the default style for the
            // chosen container type.
            if (style == -1)
                style = UIStyleAttribute.GetStyle(type);
            // The int style is cast to ushort, so any value outside 0..65535 other than -1 wraps
            // silently.
            var container = new UIElementItem(id, name, (int)type, parent.Identificator, (ushort)style);

            parent.Child_IDs.Add(container.Identificator);
            window.Elements.Add(container);

            return container;
        }

        /// <summary>
        /// Добавить текстовый ярлык в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст ярлыка</param>
        /// <param name="style">По умолчанию - -1, если явно не указан стиль, берутся дефолтные атрибуты</param> 
        /// <returns></returns>
        public static UIElementItem AddLabel(Window window, UIElementItem parent, long id, string caption, int style = -1)
        {
            var type = UITypeEnum.CaptionLabel;
            if (style == -1)
                style = UIStyleAttribute.GetStyle(type);
            // The element name is the caption plus "Label", so two labels with the same caption
            // get the same name; only the id keeps them apart.
            var label = new UIElementItem(id, caption + "Label", (int)type, parent.Identificator, (ushort)style);

            var cptn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            label.Properties.Add(cptn);

            parent.Child_IDs.Add(label.Identificator);
            window.Elements.Add(label);

            return label;
        }

        /// <summary>
        /// Добавить ярлык с изображением в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="imgPath">Путь к изображению</param>
        /// <param name="caption">Текст ярлыка</param>
        /// <returns></returns>
        public static UIElementItem AddImageLabel(Window window, UIElementItem parent, long id, string imgPath, string caption)
        {
            // Style 21 and width 550 are fixed, and the image goes in the LabelImage property, not
            // Image as on buttons.
            var label = new UIElementItem(id, caption + "Label", (int)UITypeEnum.CaptionLabel, parent.Identificator, 21);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            var image = new UIElementProperty<string>((long)UIElementPropertyName.LabelImage, "Image", imgPath);
            var width = new UIElementProperty<int>((long)UIElementPropertyName.Width, "Width", 550);

            label.Properties.Add(image);
            label.Properties.Add(captn);
            label.Properties.Add(width);

            parent.Child_IDs.Add(label.Identificator);
            window.Elements.Add(label);

            return label;
        }

        /// <summary>
        /// Добавить кнопку с текстом в боковое меню в дочерние элементы parent, рекомендуемый формат id для данного типа UI-элемента 7 цифр
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст кнопки</param>
        /// <param name="isEnabled">Доступна ли кнопка</param>
        /// <returns></returns>
        public static UIElementItem AddMenuButton(Window window, UIElementItem parent, long id, string caption, bool isEnabled)
        {
            // Menu buttons use style 0 instead of the PushButton default, which sets them apart
            // from AddButton.
            var item = new UIElementItem(id, "Button" + caption, (int)UITypeEnum.PushButton, parent.Identificator, (ushort)0);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            item.Properties.Add(enabled);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            return item;
        }


        /// <summary>
        /// Добавить кнопку с текстом в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст кнопки</param>
        /// <param name="isEnabled">Доступна ли кнопка</param>
        /// <returns></returns>
        public static UIElementItem AddButton(Window window, UIElementItem parent, long id, string caption, bool isEnabled)
        {
            // Takes the default PushButton style every time; there is no style parameter here.
            var style = UIStyleAttribute.GetStyle(UITypeEnum.PushButton);
            var item = new UIElementItem(id, "Button" + caption, (int)UITypeEnum.PushButton, parent.Identificator, style);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            item.Properties.Add(enabled);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            return item;
        }

        /// <summary>
        /// Добавить кнопку с изображением в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="imgPath">Путь к изображению</param>
        /// <param name="isEnabled">Доступна ли кнопка</param>
        /// <returns></returns>
        public static UIElementItem AddImageButton(Window window, UIElementItem parent, long id, string imgPath, bool isEnabled)
        {
            var style = UIStyleAttribute.GetStyle(UITypeEnum.PushButton);
            // Every image button gets the same name "Button", so only the id tells them apart.
            var item = new UIElementItem(id, "Button", (int)UITypeEnum.PushButton, parent.Identificator, style);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            item.Properties.Add(enabled);

            var image = new UIElementProperty<string>((long)UIElementPropertyName.Image, "Image", imgPath);
            item.Properties.Add(image);

            return item;
        }

        /// <summary>
        /// Добавить комбобокс в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст слева от комбобокса</param>
        /// <param name="selectedIndex">Выбранный элемент. Рекомендуется указывать индекс, равный позиции текущего параметра девайса в списке captions</param>
        /// <param name="captions">Тексты выбора</param>
        /// <param name="values">Для каждого параметра в captions соответствующий порядковый номер в списке values</param>
        /// <param name="isEnabled">Доступен ли комбобокс</param>
        /// <param name="tooltip">По умолчанию ""</param>
        /// <returns></returns>
        public static UIElementItem AddComboBox(Window window, UIElementItem parent, long id, string caption, int selectedIndex, ICollection<string> captions, ICollection<uint> values, bool isEnabled, string tooltip = "")
        {
            // No style is passed, so whatever default the UIElementItem constructor uses applies.
            var comboBox = new UIElementItem(id, "AutoAlignCombobox", (int)UITypeEnum.ComboBox, parent.Identificator);
            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            comboBox.Properties.Add(captn);

            var tltip = new UIElementProperty<string>((long)UIElementPropertyName.Tooltip, "ToolTip", tooltip);
            comboBox.Properties.Add(tltip);

            // The list length comes from captions only; values is not checked against it, so the
            // two collections must be passed with equal counts and in the same order.
            var rangeValue = new UIElementProperty<uint>((long)UIElementPropertyName.BoxListLength, "BoxListLength", (uint)captions.Count);
            comboBox.Properties.Add(rangeValue);

            var weCaption = new UIElementProperty<List<string>>((long)UIElementPropertyName.BoxListCaptions, "BoxListCaptions", captions.ToList<string>());
            comboBox.Properties.Add(weCaption);

            var weValue = new UIElementProperty<List<uint>>((long)UIElementPropertyName.BoxListValues, "BoxListValues", values.ToList());
            comboBox.Properties.Add(weValue);

            // selectedIndex is passed through unchecked; an index outside captions is not caught
            // here.
            var boxList = new UIElementProperty<int>((long)UIElementPropertyName.BoxListSelectedIndex, "BoxListSelectedIndex", selectedIndex);
            comboBox.Properties.Add(boxList);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            comboBox.Properties.Add(enabled);

            parent.Child_IDs.Add(comboBox.Identificator);
            window.Elements.Add(comboBox);

            return comboBox;
        }

        /// <summary>
        /// Добавить таблицу в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="colomns">Количество колонок в таблице</param>
        /// <param name="data">Данные таблицы, количество элементов должно быть кратно количеству колонок</param>
        /// <returns></returns>
        public static UIElementItem AddDataGrid(Window window, UIElementItem parent, long id, uint colomns, ICollection<string> data)
        {
            // Every grid gets the name "TableShowSystemInfo" regardless of content.
            var dataGrid = new UIElementItem(id, "TableShowSystemInfo", (int)UITypeEnum.DataGridView, parent.Identificator);

            var colomnCount = new UIElementProperty<uint>((long)UIElementPropertyName.ColumnCount, "ColumnCount", colomns);
            dataGrid.Properties.Add(colomnCount);

            // Cells are one flat list read row by row; for example, 3 columns and 6 strings give 2
            // rows. The count is not checked to be a multiple of colomns.
            var tableWidgetCellVals = new UIElementProperty<List<string>>((long)UIElementPropertyName.TableWidgetCellValues, "TableWidgetCellValues", data.ToList());
            dataGrid.Properties.Add(tableWidgetCellVals);

            parent.Child_IDs.Add(dataGrid.Identificator);
            window.Elements.Add(dataGrid);

            return dataGrid;
        }

        /// <summary>
        /// Добавить карточку в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст карточки</param>
        /// <param name="isVertical">true - дочерние элементы будут выравниваться вертикально, false - горизонтально</param>
        /// <returns></returns>
        public static UIElementItem AddGroupBox(Window window, UIElementItem parent, long id, string caption, bool isVertical = false)
        {
            var type = UITypeEnum.HorizontalGroupbox;
            // The style is always the VerticalGroupbox default, even when a horizontal group box
            // is built.
            var sz = UIStyleAttribute.GetStyle(UITypeEnum.VerticalGroupbox);
            if (isVertical)
            {
                type = UITypeEnum.VerticalGroupbox;
            }
            var showBox = new UIElementItem(id, "ShowBox", (int)type, parent.Identificator, sz);

            var name = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            showBox.Properties.Add(name);

            parent.Child_IDs.Add(showBox.Identificator);
            window.Elements.Add(showBox);

            return showBox;
        }

        /// <summary>
        /// Добавить комбобокс и лайн в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст лейбла</param>
        /// <param name="value">Значение комбобокса</param>
        /// <param name="currentIndex">Текущий выбранный элемент</param>
        /// <param name="captions">Тексты выбора комбобокса</param>
        /// <param name="values">Значения текст комбобокса, должны лежать в том же порядке, что captions</param>
        /// <param name="isEnabled">Доступны ли элементы</param>
        /// <param name="isActual">true - заливка элементов зеленая, false - элементы выглядят как обычно</param>
        /// <param name="tooltip">Всплывающая подсказка</param>
        /// <returns></returns>
        public static UIElementItem AddContentEditComboBox(Window window, UIElementItem parent, long id, string caption, string value, int currentIndex, ICollection<string> captions, ICollection<uint> values, bool isEnabled, bool isActual, string tooltip = "")
        {
            var style = UIStyleAttribute.GetStyle(UITypeEnum.LineComboBoxCaption);
            var item = new UIElementItem(id, caption + "EditText", (int)UITypeEnum.LineComboBoxCaption, parent.Identificator, style);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            var weCaption = new UIElementProperty<List<string>>((long)UIElementPropertyName.BoxListCaptions, "BoxListCaptions", captions.ToList<string>());
            item.Properties.Add(weCaption);

            // The values are stored under the BoxListValues id, as in AddComboBox.
            var weValues = new UIElementProperty<List<uint>>((long)UIElementPropertyName.BoxListValues, "BoxListValues", values.ToList());
            item.Properties.Add(weValues);

            // The edit line length is fixed at 16.
            var lineEditLen = new UIElementProperty<uint>((long)UIElementPropertyName.LineEditLength, "LineEditLength", 16);
            item.Properties.Add(lineEditLen);

            var boxListLen = new UIElementProperty<uint>((long)UIElementPropertyName.BoxListLength, "BoxListLength", (uint)captions.Count);
            item.Properties.Add(boxListLen);

            var boxSelectedInd = new UIElementProperty<int>((long)UIElementPropertyName.BoxListSelectedIndex, "BoxListSelectedIndex", currentIndex);
            item.Properties.Add(boxSelectedInd);

            var toolTip = new UIElementProperty<string>((long)UIElementPropertyName.Tooltip, "ToolTip", tooltip);
            item.Properties.Add(toolTip);

            var val = new UIElementProperty<string>((long)UIElementPropertyName.LineEditText, "LineEditText", value);
            item.Properties.Add(val);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            item.Properties.Add(enabled);

            // The Actual property is added only when true; when false it is left out entirely, not
            // set to false.
            if (isActual)
            {
                var actual = new UIElementProperty<bool>((long)UIElementPropertyName.Actual, "isActual", true);
                item.Properties.Add(actual);
            }

            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            return item;
        }

        /// <summary>
        /// Добавить элемент управления виджетами в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <returns></returns>
        public static UIElementItem AddStacked(Window window, UIElementItem parent, long id)
        {
            // A stacked view has no properties of its own; its children are added under its id
            // later.
            var item = new UIElementItem(id, "ContentPlaceholder", (int)UITypeEnum.StackedView, parent.Identificator);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            return item;
        }

        /// <summary>
        /// Добавить группу радио-кнопок в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст слева от кнопок</param>
        /// <param name="selectedIndex">Текущий выбранный элемент</param>
        /// <param name="captions">Текст кнопок, применяется, если кнопки не нумерованные</param>
        /// <param name="values">Значения кнопок, каждому captions соответствует свое values по индексу</param>
        /// <param name="isEnabled">Доступны для нажатия кнопки</param>
        /// <param name="toolTip">Подписи к каждой отдельной кнопке, подписи можно не указывать</param>
        /// <returns></returns>
        public static UIElementItem AddRadioButtonGroup(Window window, UIElementItem parent, long id, string caption, int selectedIndex, ICollection<string> captions, ICollection<uint> values, bool isEnabled, string toolTip = "")
        {
            // Here the element is linked into parent and window before its properties are filled;
            // since the same object is filled, the order does not change the result.
            var item = new UIElementItem(id, caption + "RadioButtonGroup", (int)UITypeEnum.RadioButtonGroup, parent.Identificator);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            var boxSelectedInd = new UIElementProperty<int>((long)UIElementPropertyName.BoxListSelectedIndex, "BoxListSelectedIndex", selectedIndex);
            item.Properties.Add(boxSelectedInd);

            var weCaption = new UIElementProperty<List<string>>((long)UIElementPropertyName.BoxListCaptions, "BoxListCaptions", captions.ToList<string>());
            item.Properties.Add(weCaption);

            var weValues = new UIElementProperty<List<uint>>((long)UIElementPropertyName.BoxListValues, "BoxListValues", values.ToList());
            item.Properties.Add(weValues);

            var lineEditLen = new UIElementProperty<uint>((long)UIElementPropertyName.LineEditLength, "LineEditLength", 16);
            item.Properties.Add(lineEditLen);

            var boxListLen = new UIElementProperty<uint>((long)UIElementPropertyName.BoxListLength, "BoxListLength", (uint)captions.Count);
            item.Properties.Add(boxListLen);

            var tltip = new UIElementProperty<string>((long)UIElementPropertyName.Tooltip, "ToolTip", toolTip);
            item.Properties.Add(tltip);

            // The edit text always starts empty for radio groups.
            var val = new UIElementProperty<string>((long)UIElementPropertyName.LineEditText, "LineEditText", "");
            item.Properties.Add(val);

            var enabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", isEnabled);
            item.Properties.Add(enabled);

            return item;
        }

        /// <summary>
        /// Добавить свитч в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст слева</param>
        /// <param name="selectedIndex">Текущее выбранное значение</param>
        /// <param name="captions">Текст по краям свитча</param>
        /// <param name="toolTip">Подсказка, по умолчанию ""</param>
        /// <returns></returns>
        public static UIElementItem AddContentSwitch(Window window, UIElementItem parent, long id, string caption, bool selectedIndex, ICollection<string> captions, string toolTip = "")
        {
            var item = new UIElementItem(id, caption + "ContentSwitch", (int)UITypeEnum.Switch, parent.Identificator);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            var weCaption = new UIElementProperty<List<string>>((long)UIElementPropertyName.BoxListCaptions, "BoxListCaptions", captions.ToList<string>());
            item.Properties.Add(weCaption);

            // The bool selectedIndex parameter becomes the switch's checked state; captions holds
            // the texts shown at its two ends.
            var swtchSelectedVal = new UIElementProperty<bool>((long)UIElementPropertyName.PressedCheckedSelected, "PressedCheckedSelected", selectedIndex);
            item.Properties.Add(swtchSelectedVal);

            var tltip = new UIElementProperty<string>((long)UIElementPropertyName.Tooltip, "ToolTip", toolTip);
            item.Properties.Add(tltip);

            return item;
        }

        /// <summary>
        /// Добавить слайдер в дочерние элементы parent
        /// </summary>
        /// <param name="window"></param>
        /// <param name="parent"></param>
        /// <param name="id">Уникальный айдишник UI-элемента</param>
        /// <param name="caption">Текст слева</param>
        /// <param name="min">Минимальное значений слайдера</param>
        /// <param name="max">Максимальное значение слайдера</param>
        /// <param name="value">Текущее значение слайдера</param>
        /// <param name="enabled">Доступен ли слайдер</param>
        /// <param name="toolTip">Подсказка, по умолчанию ""</param>
        /// <returns></returns>
        public static UIElementItem AddContentSlider(Window window, UIElementItem parent, long id, string caption, int min, int max, int value, bool enabled, string toolTip = "")
        {
            var style = UIStyleAttribute.GetStyle(UITypeEnum.SliderLocal);
            var item = new UIElementItem(id, caption + "ContentSlider", (int)UITypeEnum.SliderLocal, parent.Identificator, style);
            parent.Child_IDs.Add(item.Identificator);
            window.Elements.Add(item);

            var captn = new UIElementProperty<string>((long)UIElementPropertyName.Caption, "Caption", caption);
            item.Properties.Add(captn);

            var minimun = new UIElementProperty<int>((long)UIElementPropertyName.MinValue, "MinValue", min);
            item.Properties.Add(minimun);

            var maxValue = new UIElementProperty<int>((long)UIElementPropertyName.MaxValue, "MaxValue", max);
            item.Properties.Add(maxValue);

            // The slider value goes in as a one-string list under the TableWidgetCellValues id,
            // not as an int; for example, 40 is stored as ["40"]. min, max and value are not
            // checked against each other.
            var val = new UIElementProperty<List<string>>((long)UIElementPropertyName.TableWidgetCellValues, "Value", new List<string>() { value.ToString() });
            item.Properties.Add(val);

            var tltip = new UIElementProperty<string>((long)UIElementPropertyName.Tooltip, "ToolTip", toolTip);
            item.Properties.Add(tltip);

            var isEnabled = new UIElementProperty<bool>((long)UIElementPropertyName.Enabled, "Enabled", enabled);
            item.Properties.Add(isEnabled);

            return item;
        }

        /// <summary>
        /// Добавить свойство выравнивания
        /// </summary>
        /// <param name="element"></param>
        /// <param name="height"></param>
        public static void AddAlignmentProp(UIElementItem element, int height)
        {
            // This adds the same Height property as AddHeightProp.
            var prop = new UIElementProperty<int>((long)UIElementPropertyName.Height, "Height", height);
            element.Properties.Add(prop);
        }

        /// <summary>
        /// Добавить свойство высоты
        /// </summary>
        /// <param name="element"></param>
        /// <param name="height"></param>
        public static void AddHeightProp(UIElementItem element, int height)
        {
            var prop = new UIElementProperty<int>((long)UIElementPropertyName.Height, "Height", height);
            // Adds a new Height property without removing any existing one, so calling this on a
            // button that already has a height leaves two.
            element.Properties.Add(prop);
        }

        /// <summary>
        /// Добавить свойство ширины
        /// </summary>
        /// <param name="element"></param>
        /// <param name="width"></param>
        public static void AddWidthProp(UIElementItem element, int width)
        {
            var prop = new UIElementProperty<int>((long)UIElementPropertyName.Width, "Width", width);
            element.Properties.Add(prop);
        }
    }
}
