/*
 * Buffers text in memory for reading back, clearing or saving to a file; defines two attribute
 * types that hold numbers; and reads an attribute back from an enum member. All of ChainLogger's
 * Log overloads append to one shared buffer, so GetLog and CreateFile show everything added since
 * construction or the last Clear. SubSweep only groups a span list with a purpose and a sweep
 * type.
 */
using DALVIRA.SoftwareManager.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace BelnoLin.SchedulerDataTypes
{
    public class ChainLogger
    {
        private StringBuilder descriptorChain;

        public ChainLogger()
        {
            descriptorChain = new StringBuilder();
        }

        public void CreateFile()
        {
            // The relative path resolves against the current working directory, and any earlier
            // file there is overwritten.
            System.IO.File.WriteAllText("sweepLog.txt", descriptorChain.ToString());
        }

        public void Clear()
        {
            descriptorChain.Clear();
        }

        public string GetLog()
        {
            return descriptorChain.ToString();
        }
        public void Log(string text)
        {
            descriptorChain.Append(text);
        }

        public void Log(Expression<Func<string>> func)
        {
            // The expression is compiled and run on every call, so the string is built only at the
            // moment it is logged.
            var x = func.Compile().Invoke();
            descriptorChain.Append(x);
        }

        public void Log(string text, string comment)
        {
            // The comment gets its own line, but the text gets no newline, so the next entry
            // continues on the same line unless the text ends with one.
            descriptorChain.Append(comment + Environment.NewLine);
            descriptorChain.Append(text);
        }

        public void Log(Expression<Func<string>> func, string comment)
        {
            var x = func.Compile().Invoke();
            descriptorChain.Append(comment + Environment.NewLine);
            descriptorChain.Append(x);
        }
    }

    public class ValidityProportion : Attribute
    {
        public double Proportion { get; set; }
        public uint M { get; set; }
        public uint N { get; set; }

        public ValidityProportion()
        { }

        public ValidityProportion(uint M, uint N)
        {
            this.M = M;
            this.N = N;
            // The division is in double, so M=3 and N=4 give 0.75, and an N of zero yields
            // infinity or NaN rather than an exception.
            this.Proportion = ((double)M / (double)N);
        }

    }

    public class WindowLevels : Attribute
    {
        public double Level3dB { get; set; }
        public double Level60dB { get; set; }

        public WindowLevels() { }

        public WindowLevels(double _level3dB, double _level60dB)
        {
            this.Level3dB = _level3dB;
            this.Level60dB = _level60dB;
        }
    }

    public static class Tools
    {
        public static void GetAttribute<T, V>(T member, out V attribute) where T : Enum
                                                                         where V : Attribute
        {
            var enumType = typeof(T);
            // A value with no name, such as a cast number, turns into digits, matches no member
            // and leaves the attribute null.
            var descr = enumType.GetMember(member.ToString()).FirstOrDefault(m => m.DeclaringType == enumType)
                       ?.GetCustomAttributes(typeof(V), false);
            // If several attributes of type V are present, only the first is returned.
            attribute = (V)(descr != null ? descr.FirstOrDefault() : null);
        }
    }

    public class SubSweep
    {
        private SpanPurposeEnum purpose;
        private SweepTypeEnum sweepType;
        private List<Span> sweeplist;

        public SpanPurposeEnum Purpose
        {
            get
            {
                return purpose;
            }
            set
            {
                purpose = value;
            }
        }
        public SweepTypeEnum SweepType
        {
            get
            {
                return sweepType;
            }
            set
            {
                sweepType = value;
            }
        }
        public List<Span> SweepList
        {
            get
            {
                return sweeplist;
            }
            set
            {
                sweeplist = value;
            }
        }
    }
}
