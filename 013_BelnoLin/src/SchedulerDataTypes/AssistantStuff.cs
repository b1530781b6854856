/*
 * Builds text fragments for log files and estimates the buffer sizes a scheduler configuration
 * will need. The logging helpers turn byte arrays into lowercase hex, turn a lambda that reads a
 * register field into a "name = value" line, and describe a scheduler block by its BitfieldName
 * attribute, its DEST and a byte count. All of them except the bare hex helper return a string
 * ending in a newline, and none writes anything itself. PredictConfigSize walks the spans and
 * their analog points (and, for ByAtt, every digital point) and adds block lengths to three
 * running totals. It then scales those totals by the three public static overhead coefficients,
 * which any caller can change and which every later call reads.
 */
using static BelnoLin.SchedulerAbstract.AnalogPointBlocks;
using static BelnoLin.SchedulerAbstract.DigitalPointBlocks;
using static BelnoLin.SchedulerAbstract.SchedulerBlocks;
using static BelnoLin.SchedulerAbstract.SpanBlocks;
using BelnoLin.BitFieldConstructor;
using static BelnoLin.BitFieldConstructor.BitFieldThatSucks_old;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using BelnoLin.SchedulerAbstract;

namespace BelnoLin.SchedulerDataTypes
{
    // Представляет собой набор методов, используемых для вывода  информации в файлы лога
    public class AssistantStuff
    {
        // Возвращает hex-представление byte-массива
        public static string ComposeVector(byte[] data)
        {
            // Each byte becomes exactly two hex digits, so the result is twice as long as the
            // array and keeps array order: {0x0A, 0xFF} gives "0aff". An empty array gives an
            // empty string. A null array fails at the LINQ Count() call with
            // ArgumentNullException.
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < data.Count(); i++)
            {
                // Each byte is formatted on its own with "x2", so leading zeros are kept and
                // letters are lowercase: 0x05 becomes "05", not "5", and 0xAB becomes "ab".
                builder.Append(data[i].ToString("x2"));
            }

            return builder.ToString();
        }

        // Формирует строку из аргумента
        public static string LogText(string txt)
        {
            // No trimming or escaping is done. A null argument concatenates as an empty string, so
            // the result is just the platform newline.
            return txt + Environment.NewLine;
        }

        // Формируем строку лога из поля регистра, начиная от имени самого поля
        public static string LogField(Expression<Func<BitFieldConstructor.BitFieldThatSucks_old.Register.OneField>> f, bool hex = false)
        {
            // The cast succeeds only when the lambda body is a direct member access such as () =>
            // reg.SomeField. Any other body, such as a method call, a conversion or a constant,
            // throws InvalidCastException here. The logged name is the last member's own name, not
            // the whole access path.
            string name = ((MemberExpression)f.Body).Member.Name;

            // The expression is compiled and invoked on every call, so the field is read at the
            // moment of logging and each call pays the compilation cost.
            var field = f.Compile()();

            // With hex set, an integral value of 255 renders as "0xFF" with uppercase digits;
            // without it, as "255". When the lambda returns null, the null-conditional yields
            // null, which interpolation prints as nothing, so the line shows "0x" or an empty
            // value.
            string value = hex ? $"0x{field?.value:X}" : $"{field?.value}";

            // Example: a lambda reading a member named GAIN whose value is 3 gives "GAIN = 3"
            // followed by the newline.
            return name + " = " + value + Environment.NewLine;
        }

        // Формируем строку лога из поля регистра, начиная от имени самого поля
        public static string LogField(Expression<Func<BitFieldConstructor.Register.OneField>> f, bool hex = false)
        {
            // This overload matches the one above step for step but accepts the OneField type of
            // BitFieldConstructor.Register instead of the one nested in BitFieldThatSucks_old. The
            // member-access rule for the lambda body is the same.
            string name = ((MemberExpression)f.Body).Member.Name;

            var field = f.Compile()();

            // Null handling is the same as above: a null field prints an empty value, or "0x" when
            // hex is set. With hex set, value must support the X format specifier, as integral
            // types do.
            string value = hex ? $"0x{field?.value:X}" : $"{field?.value}";

            return name + " = " + value + Environment.NewLine;
        }

        // Формируем строку лога из поля регистра, начиная от имени самого поля
        public static string LogField(Expression<Func<byte[]>> f)
        {
            // The byte-array overload needs the same member-access body, for example () =>
            // cfg.Payload. The array it returns goes through ComposeVector, so a null array throws
            // instead of printing an empty value.
            string name = ((MemberExpression)f.Body).Member.Name;

            string value = ComposeVector(f.Compile()());

            return name + " = " + value + Environment.NewLine;
        }

        // Формирует строку описания блока, используя атрибут BitfieldName и длину самого блока
        // Используется в случае, если этот блок не поддерживает внешнюю передачу данных
        public static string LogBlock(ISchedulerBlock block)
        {
            // GetType() inspects the block's concrete runtime class, not the interface it was
            // passed as. The inherit flag is false, so a BitfieldName placed only on a base class
            // is not found.
            object[] attrs = block.GetType().
                GetCustomAttributes(typeof(BitfieldName), false);

            // name is assigned in both branches below, so this initial empty string never reaches
            // the format call.
            string name = "";
            // When no attribute is found, name is null and string.Format prints it as an empty
            // string, giving "Блок , DEST = ...". When more than one is returned, only the first
            // is used.
            if (attrs.Length > 0)
            {
                name = ((BitfieldName)attrs[0])?.Name;
            }
            else
            {
                name = null;
            }

            // The printed byte count is block.length plus 128 (127 + 1). PredictConfigSize adds
            // the same amount, as max_DMA_packet_size, to each padded entry. A block of length 40
            // is reported as 168 bytes. DEST is formatted through its own ToString.
            return string.Format("Блок {0}, DEST = {1}, {2} байт", name, block.DEST, block.length + 127 + 1)
                + Environment.NewLine;
        }

        // Формирует строку описания блока, используя атрибут BitfieldName и длину, переданную в качестве аргумента
        // Используется в случае, если этот блок поддерживает внешнюю передачу данных
        public static string LogBlock(ISchedulerBlock block, int length)
        {
            // The attribute lookup is the same as in the single-argument overload; only the
            // printed byte count differs.
            object[] attrs = block.GetType().
                GetCustomAttributes(typeof(BitfieldName), false);

            string name = "";
            if (attrs.Length > 0)
            {
                name = ((BitfieldName)attrs[0])?.Name;
            }
            else
            {
                name = null;
            }

            // Here length is printed exactly as passed, with no 128 added, so the caller decides
            // whether the figure includes padding.
            return string.Format("Блок {0}, DEST = {1}, {2} байт", name, block.DEST, length)
                + Environment.NewLine;
        }

        /// <summary>
        /// Logs the block's serialised bytes from GetBytes as unlabelled hex, followed by a blank
        /// line that separates entries in the log.
        /// </summary>
        public static string LogConfig(ISchedulerBlock block)
        {
            return ComposeVector(block.GetBytes()) + Environment.NewLine + Environment.NewLine;
        }

        /// <summary>
        /// Works like the block overload but takes raw bytes and prefixes them with "Data: ". An
        /// empty array gives "Data: " followed by the blank line.
        /// </summary>
        public static string LogConfig(byte[] data)
        {
            return "Data: " + ComposeVector(data) + Environment.NewLine + Environment.NewLine;
        }

        /// <summary>
        /// These three multipliers are applied once, at the end of PredictConfigSize, to the
        /// data-side descriptor total, the padded data stream total and the padded configuration
        /// stream total, in that order. They are public, static and writable, so a change made
        /// anywhere affects every later prediction in the process.
        /// </summary>
        public static double AXIoverheadCoeff = 2.0;
        public static double MMTSoverheadCoeff = 2.0;
        /// <summary>
        /// The configuration stream gets a smaller margin than the other two. A raw total of 1001
        /// becomes ceil(1201.2) = 1202 here, while under a 2.0 coefficient the same raw total would
        /// become 2002.
        /// </summary>
        public static double CONFoverheadCoeff = 1.2;

        /// <summary>
        /// Returns (data-side descriptor bytes, padded data stream bytes, padded configuration
        /// stream bytes). A block sent on the data stream adds its length plus 128 to the data
        /// total. A block sent on the configuration stream adds its length plus 128 to the
        /// configuration total, paired with one _AXI_MMTS_DMA entry plus 128 on the data total.
        /// Most entries also add _AXI_DMA.length per descriptor to the data-side total. nfft enters
        /// only as nfft * 4 bytes for the window block and for the default sweep's TimePath
        /// descriptors. spans must not be null, and for sweeps other than ByAtt and TimePath it
        /// must have at least one element.
        /// </summary>
        public static (ulong, ulong, ulong) PredictConfigSize(List<Span> spans, uint nfft, SweepTypeEnum sweepType, bool FreqCouner)
        {
            ulong totalPoints = 0;
            // Sum of descriptor sizes: _AXI_DMA.length for each descriptor counted, multiplied by
            // the descriptor count where a block needs several.
            ulong totalConfigSize_dataSideBytes = 0;
            // Sum over the data DMA stream: data blocks plus one _AXI_MMTS_DMA entry for each
            // configuration entry, every one padded by 128 except the per-point AT_CONF entries.
            ulong totalSize_DMA_data_padded = 0;
            // Sum over the configuration DMA stream, each entry padded by 128; a one-byte
            // placeholder entry therefore costs 129 bytes.
            ulong totalSize_DMA_conf_padded = 0;

            // Every padded entry adds these 128 bytes beyond its block length. Changing this value
            // shifts all padded sums. It changes the descriptor count only where a padded length
            // feeds a division, as it does for _FILT_CORR.
            uint max_DMA_packet_size = 128;

            // Парсинг HOST_EVENT
            totalSize_DMA_data_padded += _HOST_EVENT.length + max_DMA_packet_size;
            // A data-stream block short enough for one descriptor adds _AXI_DMA.length once to the
            // data-side total, as HOST_EVENT does here.
            totalConfigSize_dataSideBytes += _AXI_DMA.length;

            // Парсинг EventMask
            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
            // EventMask is a configuration-stream block. Besides adding its own padded length to
            // the configuration total, it needs an _AXI_MMTS_DMA entry on the data total and a
            // descriptor on the data side.
            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
            totalConfigSize_dataSideBytes += _AXI_DMA.length;

            // Парсинг DUMMY
            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
            totalConfigSize_dataSideBytes += _AXI_DMA.length;

            // Парсинг TstSig
            totalSize_DMA_data_padded += _TST_SIG.length + max_DMA_packet_size;
            // This fixed head is priced on every call, whatever the sweep type, spans or
            // FreqCouner. So an empty span list under ByAtt or TimePath still returns non-zero
            // padded totals.
            totalConfigSize_dataSideBytes += _AXI_DMA.length;

            // There are three pricing schemes. ByAtt walks every span, every analog point and
            // every digital point. TimePath walks every span and analog point but prices one
            // digital chain per analog point. Any other sweep type looks only at the first span
            // and prices one fixed chain.
            if (sweepType == SweepTypeEnum.ByAtt)
            {
                // Каждая отсечка уникальна
                for (int i = 0; i < spans.Count; i++)
                {
                    var sp = spans[i];
                    var tp_span_type = sp.span_type;

                    // An analog point's type comes from ap.point_type, not from its index, unlike
                    // the digital points below. Sums are added in list order, but the result does
                    // not depend on that order.
                    for (int k = 0; k < sp.analogPoints.Count; k++)
                    {
                        // Every analog point starts with the same six data-stream blocks, whatever
                        // its type: AT_CONF, INPUT_SWITCH, the analog NCO, FILT_CORR, INVERSE and
                        // GAIN_HOST.
                        var ap = sp.analogPoints[k];
                        var tp_point_type = ap.point_type;

                        // Отсечка начинается с аналоговой точки
                        totalSize_DMA_data_padded += _AT_CONF.length;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _INPUT_SWITCH.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _NCO_HB_ANALOG.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _FILT_CORR.length + max_DMA_packet_size;
                        // Integer division truncates here. With a padded length of 300 and
                        // max_data_length 256, the quotient is 1. The trailing + 1 adds one
                        // extra descriptor for the remainder.
                        totalConfigSize_dataSideBytes += _AXI_DMA.length * ((_FILT_CORR.length + max_DMA_packet_size) / _AXI_DMA.max_data_length + 1);

                        totalSize_DMA_data_padded += _INVERSE.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _GAIN_HOST.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalPoints++;

                        // The loop below runs this many times. With 0, this analog point is priced
                        // with only its six analog blocks and no digital entries at all.
                        var digitalPointsCount = ap.digitalPointsCount;
                        // This flag makes the middle-run pricing happen once per analog point. It
                        // is reset here for each analog point and set by the first digital point
                        // of type Another.
                        bool hostLockStuffIsMet = false;

                        for (ulong j = 0; j < digitalPointsCount; j++)
                        {
                            // The digital position type is derived from the index alone. A count
                            // of 1 gives Single; a count of 2 gives First, Last; a count of 4
                            // gives First, Another, Another, Last.
                            DigitalPoint.DigitalPointType dp_type;
                            if (j == 0)
                            {
                                if (digitalPointsCount == 1)
                                {
                                    dp_type = DigitalPoint.DigitalPointType.Single;
                                }
                                else
                                {
                                    dp_type = DigitalPoint.DigitalPointType.First;
                                }
                            }
                            else if (j == digitalPointsCount - 1)
                            {
                                dp_type = DigitalPoint.DigitalPointType.Last;
                            }
                            else
                            {
                                dp_type = DigitalPoint.DigitalPointType.Another;
                            }

                            // Only the first middle digital point enters this branch; that is j ==
                            // 1, which requires at least three points. Later middle points fall
                            // into the else branch, where no case matches Another, so they add
                            // nothing. The whole middle run is therefore priced here once.
                            if (dp_type == DigitalPoint.DigitalPointType.Another && !hostLockStuffIsMet)
                            {
                                hostLockStuffIsMet = true;

                                // Three one-byte placeholders, a TimeDelayAXIS and a DUMMY go on
                                // the configuration stream, each paired with an _AXI_MMTS_DMA
                                // entry. No descriptor is added per entry; the descriptor cost of
                                // the whole run is taken in one step at the end.
                                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;

                                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;

                                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;

                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;

                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                // Descriptors for the middle run scale with its length: the count
                                // - 2 middle points are grouped by max_desc_repetition, plus one.
                                // With 10 digital points and max_desc_repetition 4, (10 - 2) / 4 +
                                // 1 = 3 descriptors. Because this branch needs at least three
                                // points, count - 2 is at least 1.
                                totalConfigSize_dataSideBytes += _AXI_DMA.length * ((digitalPointsCount - 2) / _AXI_DMA.max_desc_repetition + 1);
                            }
                            else
                            {
                                // Digital pricing depends on the pair (analog point type, digital
                                // point type). For an analog point that is Single or First, the
                                // first or only digital point carries the full chain, and a Last
                                // digital point carries a shorter closing chain.
                                if (ap.point_type == AnalogPoint.AnalogPointType.Single || ap.point_type == AnalogPoint.AnalogPointType.First)
                                {
                                    // The full chain has these entries: digital NCO, window, a
                                    // placeholder, FFT, a DC slot, ABS, VBW, then a span-dependent
                                    // tail and one delay pair.
                                    if (dp_type == DigitalPoint.DigitalPointType.Single || dp_type == DigitalPoint.DigitalPointType.First)
                                    {
                                        totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        // The window block grows by 4 bytes per FFT point. With
                                        // nfft 1024, it adds 4096 bytes on top of _WIN.length and
                                        // the 128 padding. nfft * 4 is computed in uint
                                        // arithmetic.
                                        totalSize_DMA_conf_padded += _WIN.length + nfft * 4 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        // The window's descriptor count uses its size without the
                                        // 128 padding. For example, a combined size of 4100 with a
                                        // max_data_length of 1024 gives 4100 / 1024 = 4, plus 1,
                                        // so 5 descriptors.
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length * ((_WIN.length + nfft * 4) / _AXI_DMA.max_data_length + 1);
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        // A DC-correction block is priced only for spans on the DC
                                        // path. Other
                                        // spans take a one-byte entry in its place, so the block
                                        // count stays the same.
                                        if (sp.span_path == SpanPath.DC)
                                        {
                                            totalSize_DMA_conf_padded += _DC_CORR.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                        else
                                        {
                                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }

                                        totalSize_DMA_conf_padded += _ABS.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        totalSize_DMA_conf_padded += _VBW.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        // Spans that are Last or Another close with four entries:
                                        // FFTCut, EventMask, DUMMY and a placeholder. First and
                                        // Single spans, and any other span type, take the
                                        // seven-entry path that also prices SEGM, PIX_DET and an
                                        // extra placeholder.
                                        if (tp_span_type == Span.SpanType.Last || tp_span_type == Span.SpanType.Another)
                                        {
                                            totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                        else
                                        {
                                            totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _SEGM.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _PIX_DET.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }

                                        // Every combination that reaches here adds exactly one
                                        // TimeDelayAXIS and DUMMY pair. A non-Single digital point
                                        // takes the pair directly. For a Single digital point, the
                                        // two tests below split the cases: an analog Single point
                                        // in a Last or Single span passes the first test, an
                                        // analog Single point in any other span passes the second,
                                        // and an analog First point always passes the second.
                                        if (dp_type != DigitalPoint.DigitalPointType.Single)
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        }
                                        else
                                        {
                                            if (ap.point_type != AnalogPoint.AnalogPointType.First)
                                            {
                                                if (sp.span_type == Span.SpanType.Last || sp.span_type == Span.SpanType.Single)
                                                {
                                                    totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                    totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                                    totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                    totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                                }
                                            }

                                            if (ap.point_type != AnalogPoint.AnalogPointType.Single ||
                                            (sp.span_type != Span.SpanType.Last && sp.span_type != Span.SpanType.Single))
                                            {
                                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                            }
                                        }
                                    }
                                    else if (dp_type == DigitalPoint.DigitalPointType.Last)
                                    {
                                        // The last digital point of a leading analog point prices
                                        // only a placeholder, an FFT and another placeholder
                                        // before its delay pair. It has no window, DC slot, ABS or
                                        // VBW.
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        // The split is the same as in the Single case above. An
                                        // analog Single point in a Last or Single span adds the
                                        // pair through the first test; every other case adds it
                                        // through the second. So exactly one delay pair is priced
                                        // again.
                                        if (ap.point_type != AnalogPoint.AnalogPointType.First)
                                        {
                                            if (sp.span_type == Span.SpanType.Last || sp.span_type == Span.SpanType.Single)
                                            {
                                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                            }
                                        }
                                        if (ap.point_type != AnalogPoint.AnalogPointType.Single ||
                                            (sp.span_type != Span.SpanType.Last && sp.span_type != Span.SpanType.Single))
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                    }
                                }
                                else if (ap.point_type == AnalogPoint.AnalogPointType.Another)
                                {
                                    // Middle analog points drop the window, DC slot and ABS
                                    // entries. For their first or only digital point they price
                                    // NCO, VBW, a placeholder, FFT, FFTCut, EventMask, DUMMY and a
                                    // placeholder: the same eight entries for every span type.
                                    if (dp_type == DigitalPoint.DigitalPointType.Single || dp_type == DigitalPoint.DigitalPointType.First)
                                    {
                                        totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _VBW.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        // The two tests are complementary, so the first or only
                                        // digital point of a middle analog point adds exactly one
                                        // delay pair either way.
                                        if (dp_type != DigitalPoint.DigitalPointType.Single)
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }

                                        if (dp_type == DigitalPoint.DigitalPointType.Single)
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                    }
                                    else if (dp_type == DigitalPoint.DigitalPointType.Last)
                                    {
                                        // The last digital point of a middle analog point adds a
                                        // placeholder, FFT and placeholder, then the delay pair,
                                        // with no dependence on span type.
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                    }
                                }
                                else if (ap.point_type == AnalogPoint.AnalogPointType.Last)
                                {
                                    // A last analog point prices the same eight entries as a
                                    // middle one for its first or only digital point.
                                    if (dp_type == DigitalPoint.DigitalPointType.Single || dp_type == DigitalPoint.DigitalPointType.First)
                                    {
                                        totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _VBW.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        if (dp_type != DigitalPoint.DigitalPointType.Single)
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }

                                        // Both inner branches add identical amounts, so for a
                                        // Single digital point the span type does not change the
                                        // total. One delay pair results either way, as in the
                                        // non-Single case above.
                                        if (dp_type == DigitalPoint.DigitalPointType.Single)
                                        {
                                            if (sp.span_type != Span.SpanType.Last && sp.span_type != Span.SpanType.Single)
                                            {
                                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                            }
                                            else
                                            {
                                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                            }
                                        }
                                    }
                                    else if (dp_type == DigitalPoint.DigitalPointType.Last)
                                    {

                                        // The closing digital point of a last analog point adds a
                                        // placeholder, FFT and placeholder. Both sides of the span
                                        // test below then add the same delay pair.
                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        totalSize_DMA_conf_padded += _FFT.length + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                        totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                        if (sp.span_type != Span.SpanType.Last && sp.span_type != Span.SpanType.Single)
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                        else
                                        {
                                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (sweepType == SweepTypeEnum.TimePath)
            {
                // Каждая отсечка уникальна, но DC-корректор появляется только в отсечках, конец отсечек по его наличию выбираем
                for (int i = 0; i < spans.Count; i++)
                {
                    // This branch has no digital loop. Each analog point's digital chain is priced
                    // once, so ap.digitalPointsCount has no effect on the totals.
                    var sp = spans[i];
                    var tp_span_type = sp.span_type;

                    for (int k = 0; k < sp.analogPoints.Count; k++)
                    {
                        var ap = sp.analogPoints[k];
                        var tp_point_type = ap.point_type;

                        // Отсечка начинается с аналоговой точки

                        totalSize_DMA_data_padded += _AT_CONF.length;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;
                        totalSize_DMA_data_padded += _INPUT_SWITCH.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _NCO_HB_ANALOG.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _FILT_CORR.length + max_DMA_packet_size;
                        // Integer division applies, and the trailing + 1 adds one extra
                        // descriptor for the remainder. This matches the ByAtt branch.
                        totalConfigSize_dataSideBytes += _AXI_DMA.length * ((_FILT_CORR.length + max_DMA_packet_size) / _AXI_DMA.max_data_length + 1);

                        totalSize_DMA_data_padded += _INVERSE.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalSize_DMA_data_padded += _GAIN_HOST.length + max_DMA_packet_size;
                        totalConfigSize_dataSideBytes += _AXI_DMA.length;

                        totalPoints++;

                        // Leading analog points (Single or First) price, in order: NCO and two
                        // placeholders; a DC slot only in First or Single spans; ABS, VBW and
                        // FFTCut; SEGM and PIX_DET only in First or Single spans; then TimePath,
                        // EventMask, DUMMY, a placeholder and one delay pair. Example: a Single
                        // analog point in an Another span skips the DC slot, SEGM and PIX_DET,
                        // giving 12 configuration entries instead of 15.
                        if (ap.point_type == AnalogPoint.AnalogPointType.Single || ap.point_type == AnalogPoint.AnalogPointType.First)
                        {
                            // DIGITAL POINT-FIRST

                            totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            // In a First or Single span, the DC slot is a real DC_CORR block for
                            // DC-path spans and a one-byte placeholder otherwise. Last and Another
                            // spans get neither here.
                            if (tp_span_type == Span.SpanType.First || tp_span_type == Span.SpanType.Single)
                            {
                                if (sp.span_path == SpanPath.DC)
                                {
                                    totalSize_DMA_conf_padded += _DC_CORR.length + max_DMA_packet_size;
                                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                    totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                }
                                else
                                {
                                    totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                    totalConfigSize_dataSideBytes += _AXI_DMA.length;
                                }
                            }

                            // ABS and VBW are priced for every leading analog point, whatever its
                            // span type.
                            totalSize_DMA_conf_padded += _ABS.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            totalSize_DMA_conf_padded += _VBW.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            // Both branches add the same FFTCut entry, so FFTCut is always priced
                            // once here.
                            if (tp_span_type == Span.SpanType.First || tp_span_type == Span.SpanType.Single)
                            {
                                totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                            else
                            {

                                totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }

                            if (tp_span_type == Span.SpanType.First || tp_span_type == Span.SpanType.Single)
                            {
                                totalSize_DMA_conf_padded += _SEGM.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                totalSize_DMA_conf_padded += _PIX_DET.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }

                            // Each leading analog point in a TimePath sweep prices one TimePath
                            // block with a single descriptor.
                            totalSize_DMA_conf_padded += _TimePath.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            // Both branches add the same one-byte placeholder.
                            if (tp_span_type == Span.SpanType.First || tp_span_type == Span.SpanType.Single)
                            {
                                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                            else
                            {
                                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }

                            // Both branches add the same TimeDelayAXIS and DUMMY pair, so every
                            // leading analog point ends with exactly one delay pair, whatever its
                            // span.
                            if ((tp_span_type != Span.SpanType.Last && tp_span_type != Span.SpanType.Single) ||
                                            tp_point_type != AnalogPoint.AnalogPointType.Single)
                            {
                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                            else
                            {
                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                        }
                        else if (ap.point_type == AnalogPoint.AnalogPointType.Another)
                        {
                            // DIGITAL POINT-NOT-FIRST


                            totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                            // Together with the NCO entry above, middle analog points in this
                            // sweep price seven configuration entries: NCO, FFTCut, EventMask,
                            // DUMMY, a placeholder, TimeDelayAXIS and DUMMY. There is no FFT,
                            // window, ABS or VBW, and no dependence on span type.
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;
                        }
                        else
                        {
                            // (ap.point_type == AnalogPointType.Last)

                            totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                            // This branch catches every analog point type not matched above, not
                            // only Last. It prices the same seven entries as a middle point,
                            // because both sides of the span test below add the same pair.
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                            totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                            totalConfigSize_dataSideBytes += _AXI_DMA.length;

                            if (tp_span_type != Span.SpanType.Last && tp_span_type != Span.SpanType.Single)
                            {
                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                            else
                            {
                                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                            }
                        }
                    }
                }
            }
            else
            {
                // Only the first span is priced, so later spans and every digitalPointsCount are
                // ignored. An empty spans list throws ArgumentOutOfRangeException from the List
                // indexer here.
                Span sp = spans[0];
                var tp = sp.span_type;
                // Первая и единственная отсечка уникальна, за ней идет уникальная аналоговая точка, как и все остальные после нее

                totalSize_DMA_data_padded += _AT_CONF.length;
                // These are the same six analog-side data blocks that each analog point receives
                // in the loops, priced here once.
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_data_padded += _INPUT_SWITCH.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_data_padded += _NCO_HB_ANALOG.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_data_padded += _FILT_CORR.length + max_DMA_packet_size;
                // FILT_CORR needs several descriptors when its padded size exceeds
                // max_data_length. A padded size of 700 with max_data_length 256 gives 700 / 256 =
                // 2, plus 1, so 3 descriptors of _AXI_DMA.length each.
                totalConfigSize_dataSideBytes += _AXI_DMA.length * ((_FILT_CORR.length + max_DMA_packet_size) / _AXI_DMA.max_data_length + 1);

                totalSize_DMA_data_padded += _INVERSE.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_data_padded += _GAIN_HOST.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                // DP-Single (First)

                totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                // The one digital chain priced here matches the TimePath chain for a leading point
                // in a First or Single span. Its entries are NCO, two placeholders, the DC slot,
                // ABS, VBW, FFTCut, SEGM, PIX_DET, TimePath, EventMask, DUMMY, a placeholder and a
                // delay pair, 15 configuration entries in all.
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                // As in the other sweeps, DC-path spans price the DC_CORR block and all others
                // take a one-byte placeholder in its slot.
                if (sp.span_path == SpanPath.DC)
                {
                    totalSize_DMA_conf_padded += _DC_CORR.length + max_DMA_packet_size;
                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                    totalConfigSize_dataSideBytes += _AXI_DMA.length;
                }
                else
                {
                    totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                    totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                    totalConfigSize_dataSideBytes += _AXI_DMA.length;
                }

                totalSize_DMA_conf_padded += _ABS.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _VBW.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _FFTCut.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _SEGM.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _PIX_DET.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _TimePath.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                // The TimePath block's descriptor count grows with nfft, as the window block's
                // does. With nfft 1024, 4096 bytes join _TimePath.length before the division by
                // max_data_length, plus one.
                totalConfigSize_dataSideBytes += _AXI_DMA.length * ((_TimePath.length + nfft * 4) / _AXI_DMA.max_data_length + 1);
                totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                // This sweep always closes with one delay pair, with no test on span or point
                // type.
                totalSize_DMA_conf_padded += _TimeDelayAXIS.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
            }

            // When the frequency counter is enabled, a separate tail is priced after the sweep,
            // whatever the sweep type. It has five data-stream blocks, then NCO, EventMask, DUMMY
            // and a placeholder on the configuration stream, each with its _AXI_MMTS_DMA entry.
            // Only the four configuration entries add descriptors; the five data blocks add padded
            // bytes alone.
            if (FreqCouner)
            {
                totalSize_DMA_data_padded += _FreqCounter.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AT_CONF.length + max_DMA_packet_size; // важный CONF, созданный api
                totalSize_DMA_data_padded += _INPUT_SWITCH.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _FILT_CORR.length + max_DMA_packet_size;

                totalSize_DMA_data_padded += _NCO_HB_ANALOG.length + max_DMA_packet_size;
                // The digital NCO is the first configuration-stream entry of the counter tail, and
                // the first entry in it that adds a descriptor.
                totalSize_DMA_conf_padded += _NCO_HB_DIGITAL.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_conf_padded += _EventMaskWaitingAXIS.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_conf_padded += _DUMMY.length + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;

                totalSize_DMA_conf_padded += 1 + max_DMA_packet_size;
                totalSize_DMA_data_padded += _AXI_MMTS_DMA.length + max_DMA_packet_size;
                totalConfigSize_dataSideBytes += _AXI_DMA.length;
            }

            // Scaling comes after all sums. Each total is multiplied by its coefficient as a
            // double and rounded up before the cast back. Example: 5000 data-side bytes × 2.0 =
            // 10000; 3337 configuration bytes × 1.2 = 4004.4, rounded up to 4005. A double holds
            // integers exactly only up to 2^53, so very large totals lose precision.
            totalConfigSize_dataSideBytes = (ulong)Math.Ceiling(totalConfigSize_dataSideBytes * AXIoverheadCoeff);
            totalSize_DMA_data_padded = (ulong)Math.Ceiling(totalSize_DMA_data_padded * MMTSoverheadCoeff);
            totalSize_DMA_conf_padded = (ulong)Math.Ceiling(totalSize_DMA_conf_padded * CONFoverheadCoeff);

            // The tuple elements are unnamed, so callers rely on position: data-side descriptor
            // bytes, then the padded data stream, then the padded configuration stream.
            return (totalConfigSize_dataSideBytes, totalSize_DMA_data_padded, totalSize_DMA_conf_padded);
        }

    }
}
