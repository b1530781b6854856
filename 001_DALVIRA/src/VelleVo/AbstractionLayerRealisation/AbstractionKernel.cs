/*
 * Holds fixed reference tables for the product and two helpers that build the outer shell of an
 * HTML table document. Each Assemblies entry gives one structural module's group, type,
 * abbreviation, Russian and English names and designation number; each Options entry gives an
 * option's code, type, description and revision text. HTML_DocHead and HTML_DocFoot only append
 * fixed fragments to a string the caller owns and passes by ref, so the caller must call
 * HTML_DocHead first, append table rows, then call HTML_DocFoot. The foot closes the elements the
 * head opens, in reverse order.
 */
namespace VelleVo.AbstractionLayerRealisation
{
    using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

    /// <summary>
    /// Ядро уровня абстракций
    /// </summary>
    public class AbstractionKernel
    {
        #region ДОПОЛНИТЕЛЬНЫЕ ИНСТРУМЕНТЫ

        /// <summary>
        /// Структура данных информации о конструктивном компоненте/сборке
        /// </summary>
        public struct sAssembly
        {
            /// <summary>
            /// Тип аппаратно-программной группы компонентов/сборок 
            /// </summary>
            public cuInfoGroupEnum AssModGroup;
            /// <summary>
            /// Тип вида компонента/сборки в рамках группы
            /// </summary>
            public cuInfoTypeEnum AssModType;
            /// <summary>
            /// Сокращенное наименование/альтернативный идентификатор компонента/сборки
            /// </summary>
            public string AssModAbbr;
            /// <summary>
            /// Наименование компонента/сборки (русскоязычный вариант)
            /// </summary>
            public string AssModNameRus;
            /// <summary>
            /// Наименование компонента/сборки (англоязычный вариант)
            /// </summary>
            public string AssModNameEng;
            /// <summary>
            /// Обозначение компонента/сборки 
            /// </summary>
            public string AssModNumber;
        }

        /// <summary>
        /// Структура данных информации об опции изделия
        /// </summary>
        private struct sOption
        {
            /// <summary>
            /// Код опции
            /// </summary>
            public string OptCode;
            /// <summary>
            /// Тип аппаратно-программной группы компонентов/сборок 
            /// </summary>
            public string OptType;
            /// <summary>
            /// Наименование опции (русскоязычный вариант)
            /// </summary>
            public string OptNameDescr;
            /// <summary>
            /// Ревизия/Степень соответствия функциональным требованиям версии ПО
            /// </summary>
            public string OptRevision;
        }

        /// <summary>
        /// Метод формирования нижнего блока (футера) для HTML-файла-документа
        /// </summary>
        /// <param name="pHTML">Текст HTML-файла-документа</param>
        public void HTML_DocFoot(ref string pHTML)
        {
            // Closes the table opened by HTML_DocHead, and does it first because that table sits
            // inside body. The method never checks what pHTML holds, so calling it without a
            // matching HTML_DocHead still appends the closing tags. If pHTML is null, C# string
            // concatenation treats null as empty, and the result is just the three closing tags.
            pHTML += "</table>";
            // Body is closed after the table and before html, which is the reverse of the order
            // HTML_DocHead opens them. Keeping that reverse order keeps the elements nested
            // correctly.
            pHTML += "</body>";
            // Closes the root element, so this is the last fragment of the document. Anything the
            // caller appends after this call falls outside html. Because the parameter is ref, the
            // caller's own variable holds the new, longer string when the method returns.
            pHTML += "</html>";
        }

        /// <summary>
        /// Метод формирования верхнего блока (хидера+тайтла) для HTML-файла-документа
        /// </summary>
        /// <param name="pHTML">Текст HTML-файла-документа</param>
        public void HTML_DocHead(ref string pHTML)
        {
            // The doctype must come first in the document. The method appends rather than assigns,
            // so pHTML should be empty or null on entry. Otherwise any earlier text ends up before
            // the declaration, and calling the method twice writes a second doctype and a second
            // table into the same string.
            pHTML += "<!DOCTYPE html>";
            // Opens the root element. The last append in HTML_DocFoot closes it.
            pHTML += "<html>";
            // Opens a head element that gets no content: the next append closes it straight away,
            // and no title or other metadata is written. The spaces inside both strings are kept
            // verbatim, so the text reads " <head>  </head>" with two spaces between the tags.
            pHTML += " <head> ";
            // Closes the empty head before body opens, so the head never contains any of the
            // content the caller adds later.
            pHTML += " </head>";
            // Opens the body element. Everything the caller appends between this method and
            // HTML_DocFoot lands inside it, and HTML_DocFoot's second append closes it.
            pHTML += "<body>";
            // Opens a table with border 1 and zero cell spacing, using unquoted attribute values.
            // The method leaves it open for the caller's rows. Worked example: starting from an
            // empty string, call this method, append "<tr><td>x</td></tr>", then call
            // HTML_DocFoot. The result is "<!DOCTYPE html><html> <head>  </head><body><table
            // border=1 cellspacing=0><tr><td>x</td></tr></table></body></html>".
            pHTML += "<table border=1 cellspacing=0>";
        }

        /// <summary>
        /// Массив информации о конструктивных модулях в составе изделия
        /// </summary>
        public static sAssembly[] Assemblies = new sAssembly[]
        {
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupAT,
                    AssModType = cuInfoTypeEnum.cuInfoTypePres, AssModAbbr = "modPres",
                    AssModNameRus = "Модуль преселектора", AssModNameEng = "Preselector Assembly",
                    AssModNumber = "EVLAREX.468873.001" },
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupAT,
                    AssModType = cuInfoTypeEnum.cuInfoTypeIF, AssModAbbr = "modInfreq",
                    AssModNameRus = "Модуль ПЧ", AssModNameEng = "IF Assembly",
                    AssModNumber = "EVLAREX.434849.001" },
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupAT,
                    AssModType = cuInfoTypeEnum.cuInfoTypeHet, AssModAbbr = "modHet",
                    AssModNameRus = "Модуль гетеродинов", AssModNameEng = "Oscillators Assembly",
                    AssModNumber = "EVLAREX.434853.001" },
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupAT,
                    AssModType = cuInfoTypeEnum.cuInfoTypeError, AssModAbbr = "modCalibrator",
                    AssModNameRus = "Калибратор", AssModNameEng = "Calibrator",
                    AssModNumber = "EVLAREX.434813.001" },
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupDT,
                    AssModType = cuInfoTypeEnum.cuInfoTypeSM, AssModAbbr = "modShelfManager",
                    AssModNameRus = "Плата управления питанием", AssModNameEng = "ShelfManager",
                    AssModNumber = "EVLAREX.468362.001" },
            new sAssembly { AssModGroup = cuInfoGroupEnum.cuInfoGroupDT,
                    AssModType = cuInfoTypeEnum.cuInfoTypeError, AssModAbbr = "FPGADevice",
                    AssModNameRus = "Модуль ПЛИС", AssModNameEng = "FPGA Main",
                    AssModNumber = "EVLAREX.467452.001" },
        };

        /// <summary>
        /// Массив информации об опциях изделия
        /// </summary>
        private static sOption[] Options = new sOption[]
        {
            new sOption { OptCode = "LNA", OptType = "аппаратно-программная", OptNameDescr = "Встроенный отключаемый предусилитель для улучшения чувствительности изделий", OptRevision = "" },
            new sOption { OptCode = "ACC", OptType = "аппаратно-программная", OptNameDescr = "Встроенный отключаемый разделительный конденсатор на входе изделий, позволяющий защитить их входные цепи от постоянного напряжения", OptRevision = "" },
            new sOption { OptCode = "YIGNB", OptType = "аппаратно-программная", OptNameDescr = "Узкополосный ЖИГ-фильтр в составе преселектора изделий", OptRevision = "" },
            new sOption { OptCode = "YIGWB", OptType = "аппаратно-программная", OptNameDescr = "Широкополосный ЖИГ-фильтр в составе преселектора изделий", OptRevision = "" },
            new sOption { OptCode = "AT2", OptType = "аппаратно-программная", OptNameDescr = "Входной электронный аттенюатор с шагом ослабления 2 дБ", OptRevision = "" },
            new sOption { OptCode = "IF2RP", OptType = "аппаратно-программная", OptNameDescr = "Выход сигнала промежуточной частоты ПЧ2 на заднюю панель", OptRevision = "" },
            new sOption { OptCode = "IF3RP", OptType = "аппаратно-программная", OptNameDescr = "Выход сигнала промежуточной частоты ПЧ3 на заднюю панель", OptRevision = "" },
            new sOption { OptCode = "LOGVRP", OptType = "аппаратно-программная", OptNameDescr = "Выход сигнала логарифмического детектора ПЧ2 на заднюю панель", OptRevision = "" },

            new sOption { OptCode = "B10", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 10 МГц", OptRevision = "" },
            new sOption { OptCode = "B25", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 25 МГц", OptRevision = "" },
            new sOption { OptCode = "B40", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 40 МГц", OptRevision = "" },
            new sOption { OptCode = "B85", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 85 МГц", OptRevision = "" },
            new sOption { OptCode = "B160", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 160 МГц", OptRevision = "" },
            new sOption { OptCode = "B320", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 320 МГц", OptRevision = "" },
            new sOption { OptCode = "B510", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 510 МГц", OptRevision = "" },
            new sOption { OptCode = "B1200", OptType = "аппаратно-программная", OptNameDescr = "Максимальная ширина полосы анализа сигналов в режиме реального времени 1200 МГц", OptRevision = "" },
            new sOption { OptCode = "S11", OptType = "аппаратно-программная", OptNameDescr = "Опция измерения модуля коэффициента отражения устройств", OptRevision = "" },
            new sOption { OptCode = "S21", OptType = "аппаратно-программная", OptNameDescr = "Опция измерения модуля коэффициента передачи устройств", OptRevision = "" },
            new sOption { OptCode = "NF", OptType = "аппаратно-программная", OptNameDescr = "Опция измерения модуля коэффициента шума устройств", OptRevision = "" },
            new sOption { OptCode = "P1", OptType = "аппаратно-программная", OptNameDescr = "Опция измерения модуля нелинейных параметров устройств", OptRevision = "" },
            new sOption { OptCode = "DPLX", OptType = "аппаратно-программная", OptNameDescr = "Встроенный диплексер для возможности работы с внешними смесителями", OptRevision = "" },
            new sOption { OptCode = "EMI", OptType = "аппаратно-программная", OptNameDescr = "Опция измерительного приемника для оценки ЭМС", OptRevision = "" },
            new sOption { OptCode = "630D", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Core™ i7-5700EQ, 8 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "830D", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Core™ i7-5850EQ, 8 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "440D", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Xeon® Processor E3-1505L v6, 16 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "636D", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Xeon® Processor E3-1505M v6, 8 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "640D", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Xeon® Processor E3-1505M v6, 16 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "CPC522-01", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Xeon® E-2276ML, 16 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "CPC522-02", OptType = "аппаратно-программная", OptNameDescr = "Модуль управления на базе процессора Intel® Core™ i3-9100HL, 16 ГБ оперативной памяти", OptRevision = "" },
            new sOption { OptCode = "SSD256", OptType = "аппаратно-программная", OptNameDescr = "Извлекаемый твердотельный накопитель для записи отсчетов измеряемых сигналов емкостью 256 ГБ", OptRevision = "" },
            new sOption { OptCode = "SSD512", OptType = "аппаратно-программная", OptNameDescr = "Извлекаемый твердотельный накопитель для записи отсчетов измеряемых сигналов емкостью 512 ГБ", OptRevision = "" },
            new sOption { OptCode = "SSD1", OptType = "аппаратно-программная", OptNameDescr = "Извлекаемый твердотельный накопитель для записи отсчетов измеряемых сигналов емкостью 1 ТБ", OptRevision = "" },
            new sOption { OptCode = "SSD2", OptType = "аппаратно-программная", OptNameDescr = "Извлекаемый твердотельный накопитель для записи отсчетов измеряемых сигналов емкостью 2 ТБ", OptRevision = "" },
            new sOption { OptCode = "STRM", OptType = "аппаратно-программная", OptNameDescr = "Возможность передачи отсчетов измеряемых сигналов по оптическому каналу для записи на внешнее хранилище данных", OptRevision = "" },
            new sOption { OptCode = "PN", OptType = "программная", OptNameDescr = "Опция измерения спектральной плотности мощности фазового шума источников сигнала", OptRevision = "" },
            new sOption { OptCode = "ADEM", OptType = "программная", OptNameDescr = "Опция демодуляции сигналов с аналоговыми видами модуляции", OptRevision = "" },
            new sOption { OptCode = "DDEM", OptType = "программная", OptNameDescr = "Опция демодуляции сигналов с цифровыми видами модуляции", OptRevision = "" },
            new sOption { OptCode = "PULSE", OptType = "программная", OptNameDescr = "Опция измерения параметров импульсных сигналов", OptRevision = "" },
            new sOption { OptCode = "RTSA", OptType = "программная", OptNameDescr = "Опция для работы в режиме реального времени", OptRevision = "" },
        };

        #endregion
    }
}
