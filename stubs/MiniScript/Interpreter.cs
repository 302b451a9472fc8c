// Stand-in for the MiniScript interpreter (namespace Miniscript), written for this build from the way
// Assets/Scripts/Script.cs and LevelManager.RegisterScripts use it. It runs command scripts only:
// one call per statement, `name arg, arg` or `name(arg, arg)`, arguments being string/number/true/false/null literals.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Miniscript
{
    public delegate void TextOutputMethod(string output);

    public class Interpreter
    {
        public TextOutputMethod standardOutput;
        /// <summary>
        /// This stub never calls implicitOutput; the real interpreter calls it with the value of an
        /// expression statement whose result is not used.
        /// </summary>
        public TextOutputMethod implicitOutput;
        public TextOutputMethod errorOutput;

        string source = "";
        List<Call> program;
        int pc;
        bool finished = true;
        int epoch;
        Call pendingCall;
        TAC.Context pendingContext;
        Intrinsic.Result pendingResult;

        public bool done => finished;

        public void Reset(string source)
        {
            this.source = source ?? "";
            program = null;
            Clear();
            finished = true;
        }

        public void Compile()
        {
            if (program != null) return;
            try
            {
                program = Parser.Parse(source);
                Clear();
                finished = false;
            }
            catch (ScriptError e)
            {
                program = null;
                finished = true;
                Report("Compiler Error: " + e.Message + " [line " + e.line + "]");
            }
        }

        public void Restart()
        {
            Clear();
            finished = program == null;
        }

        public void Stop()
        {
            Clear();
            finished = true;
        }

        public void RunUntilDone(double timeLimit, bool returnEarly)
        {
            if (program == null)
            {
                Compile();
                if (program == null) return;
            }
            var clock = Stopwatch.StartNew();
            int myEpoch = epoch;
            while (!finished)
            {
                if (clock.Elapsed.TotalSeconds > timeLimit) return;
                if (pendingCall == null)
                {
                    if (pc >= program.Count) { Stop(); break; }
                    pendingCall = program[pc];
                    pendingResult = null;
                    pendingContext = null;
                }
                Intrinsic.Result result;
                try
                {
                    if (pendingContext == null) pendingContext = Bind(pendingCall);
                    Intrinsic intrinsic = Intrinsic.Find(pendingCall.name);
                    if (intrinsic.code == null) throw new ScriptError("'" + pendingCall.name + "' has no code", pendingCall.line);
                    result = intrinsic.code(pendingContext, pendingResult);
                }
                catch (Exception e)
                {
                    if (epoch != myEpoch) return;
                    int line = e is ScriptError se && se.line > 0 ? se.line : pendingCall.line;
                    // Any exception thrown by intrinsic code, not only a script error, is caught
                    // here and reported as a runtime error prefixed with its type name; the real
                    // RunUntilDone catches only MiniScript's own exceptions and lets others reach
                    // the host.
                    string msg = e is ScriptError ? e.Message : e.GetType().Name + ": " + e.Message;
                    Stop();
                    Report("Runtime Error: " + msg + " [line " + line + "]");
                    return;
                }
                if (epoch != myEpoch) return; // stopped or restarted by the intrinsic itself
                if (result == null || result.done)
                {
                    pendingCall = null;
                    pendingContext = null;
                    pendingResult = null;
                    pc++;
                }
                else
                {
                    pendingResult = result;
                    if (returnEarly) return;
                }
            }
        }

        void Clear()
        {
            epoch++;
            pc = 0;
            pendingCall = null;
            pendingContext = null;
            pendingResult = null;
        }

        void Report(string message)
        {
            if (errorOutput != null) errorOutput(message);
            else Console.Error.WriteLine(message);
        }

        internal void Print(string s)
        {
            if (standardOutput != null) standardOutput(s);
            else Console.WriteLine(s);
        }

        TAC.Context Bind(Call call)
        {
            Intrinsic intrinsic = Intrinsic.Find(call.name);
            if (intrinsic == null)
                throw new ScriptError("Undefined Identifier: '" + call.name + "' is unknown in this context", call.line);
            if (call.args.Count > intrinsic.parameters.Count)
                throw new ScriptError("Too Many Arguments", call.line);
            var context = new TAC.Context(this);
            for (int i = 0; i < intrinsic.parameters.Count; i++)
                context.vars[intrinsic.parameters[i].name] = i < call.args.Count ? call.args[i] : intrinsic.parameters[i].defaultValue;
            return context;
        }
    }

    public static class TAC
    {
        public class Context
        {
            internal readonly Dictionary<string, Value> vars = new Dictionary<string, Value>();
            internal readonly Interpreter interpreter;

            internal Context(Interpreter interpreter) { this.interpreter = interpreter; }

            public Value GetVar(string identifier)
            {
                if (identifier != null && vars.TryGetValue(identifier, out Value v)) return v;
                throw new ScriptError("Undefined Identifier: '" + identifier + "' is unknown in this context", 0);
            }
        }
    }

    public class Intrinsic
    {
        public delegate Result IntrinsicCode(TAC.Context context, Result partialResult);

        public class Result
        {
            public Value result;
            public bool done;

            public Result(Value result, bool done)
            {
                this.result = result;
                this.done = done;
            }
        }

        internal struct Param
        {
            public string name;
            public Value defaultValue;
        }

        static readonly Dictionary<string, Intrinsic> all = new Dictionary<string, Intrinsic>();

        public IntrinsicCode code;
        internal readonly string name;
        internal readonly List<Param> parameters = new List<Param>();

        Intrinsic(string name) { this.name = name; }

        static Intrinsic()
        {
            var print = new Intrinsic("print");
            print.AddParam("s", new ValString(""));
            print.code = (context, partial) =>
            {
                Value s = context.GetVar("s");
                context.interpreter.Print(s == null ? "null" : s.ToString());
                return new Result(null, true);
            };
            all[print.name] = print;
        }

        public static Intrinsic Create(string name)
        {
            var intrinsic = new Intrinsic(name);
            lock (all) all[name] = intrinsic;
            return intrinsic;
        }

        internal static Intrinsic Find(string name)
        {
            lock (all) return all.TryGetValue(name, out Intrinsic i) ? i : null;
        }

        public void AddParam(string name, Value defaultValue)
        {
            parameters.Add(new Param { name = name, defaultValue = defaultValue });
        }
    }

    public abstract class Value
    {
        public virtual float FloatValue() => 0f;
        public virtual int IntValue() => 0;
        public virtual bool BoolValue() => IntValue() != 0;
        public override string ToString() => "";
    }

    public class ValNumber : Value
    {
        internal readonly double value;

        public ValNumber(double value) { this.value = value; }

        public static ValNumber Truth(bool truthValue) => new ValNumber(truthValue ? 1.0 : 0.0);

        public override float FloatValue() => (float)value;
        public override int IntValue() => (int)value;
        public override bool BoolValue() => value != 0;

        public override string ToString()
        {
            if (value % 1.0 == 0.0 && Math.Abs(value) < 1e10) return value.ToString("0", CultureInfo.InvariantCulture);
            if (Math.Abs(value) > 1e10 || Math.Abs(value) < 1e-6) return value.ToString("E6", CultureInfo.InvariantCulture);
            return value.ToString("0.0#####", CultureInfo.InvariantCulture);
        }
    }

    internal class ValString : Value
    {
        internal readonly string value;

        public ValString(string value) { this.value = value ?? ""; }

        public override bool BoolValue() => value.Length > 0;
        public override string ToString() => value;
    }

    internal class ScriptError : Exception
    {
        internal readonly int line;

        public ScriptError(string message, int line) : base(message) { this.line = line; }
    }

    internal class Call
    {
        public string name;
        public List<Value> args = new List<Value>();
        public int line;
    }

    internal static class Parser
    {
        // Splits the source into statements (lines and `;`; a line ending in a comma or inside parentheses
        // goes on to the next line), each being one call with literal arguments.
        public static List<Call> Parse(string source)
        {
            var calls = new List<Call>();
            string[] lines = source.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            var statement = new StringBuilder();
            int startLine = 1, depth = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                if (statement.Length == 0) startLine = i + 1;
                string text = Strip(lines[i], i + 1, ref depth);
                statement.Append(text);
                if (depth > 0 || text.EndsWith(",") || text.EndsWith("(")) { statement.Append(' '); continue; }
                foreach (string part in statement.ToString().Split('\u0001'))
                {
                    string s = part.Trim();
                    if (s.Length > 0) calls.Add(ParseCall(s, startLine));
                }
                statement.Clear();
                depth = 0;
            }
            if (statement.ToString().Trim().Length > 0)
                throw new ScriptError("unexpected end of input", lines.Length);
            return calls;
        }

        // Removes a `//` comment, marks `;` separators with \u0001 and counts open parentheses.
        static string Strip(string line, int lineNo, ref int depth)
        {
            var sb = new StringBuilder();
            bool inString = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"') inString = !inString;
                else if (!inString)
                {
                    if (c == '/' && i + 1 < line.Length && line[i + 1] == '/') break;
                    if (c == '(') depth++;
                    else if (c == ')') depth--;
                    else if (c == ';') c = '\u0001';
                }
                sb.Append(c);
            }
            if (inString) throw new ScriptError("missing closing quote (\")", lineNo);
            return sb.ToString().TrimEnd();
        }

        static Call ParseCall(string s, int line)
        {
            var call = new Call { line = line };
            int i = 0;
            if (!(char.IsLetter(s[0]) || s[0] == '_'))
                throw new ScriptError("got '" + s[0] + "' where an identifier is required", line);
            while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
            call.name = s.Substring(0, i);
            string rest = s.Substring(i).Trim();
            if (rest.StartsWith("(") && rest.EndsWith(")") && MatchingParen(rest) == rest.Length - 1)
                rest = rest.Substring(1, rest.Length - 2).Trim();
            else if (rest.Length > 0 && i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '"' && s[i] != '(')
                throw new ScriptError("got '" + s[i] + "' after '" + call.name + "'", line);
            int p = 0;
            while (p < rest.Length)
            {
                call.args.Add(ParseLiteral(rest, ref p, line));
                SkipSpace(rest, ref p);
                if (p >= rest.Length) break;
                if (rest[p] != ',')
                    throw new ScriptError("got '" + rest[p] + "' where ',' or end of line is required", line);
                p++;
                SkipSpace(rest, ref p);
                if (p >= rest.Length)
                    throw new ScriptError("argument missing after ','", line);
            }
            return call;
        }

        static int MatchingParen(string s)
        {
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '"') inString = !inString;
                else if (inString) continue;
                else if (c == '(') depth++;
                else if (c == ')' && --depth == 0) return i;
            }
            return -1;
        }

        static void SkipSpace(string s, ref int p)
        {
            while (p < s.Length && char.IsWhiteSpace(s[p])) p++;
        }

        static Value ParseLiteral(string s, ref int p, int line)
        {
            SkipSpace(s, ref p);
            if (p >= s.Length) throw new ScriptError("argument missing", line);
            char c = s[p];
            if (c == '"')
            {
                var sb = new StringBuilder();
                for (p++; p < s.Length; p++)
                {
                    if (s[p] == '"')
                    {
                        if (p + 1 < s.Length && s[p + 1] == '"') { sb.Append('"'); p++; continue; }
                        p++;
                        return new ValString(sb.ToString());
                    }
                    sb.Append(s[p]);
                }
                throw new ScriptError("missing closing quote (\")", line);
            }
            int start = p;
            if (c == '-' || c == '+') p++;
            while (p < s.Length && (char.IsLetterOrDigit(s[p]) || s[p] == '.' || s[p] == '_' ||
                   ((s[p] == '-' || s[p] == '+') && (s[p - 1] == 'e' || s[p - 1] == 'E')))) p++;
            string word = s.Substring(start, p - start);
            switch (word)
            {
                case "true": return ValNumber.Truth(true);
                case "false": return ValNumber.Truth(false);
                case "null": return null;
            }
            if (word.Length > 0 && (char.IsDigit(word[word.Length - 1]) || word.EndsWith(".")) &&
                double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                return new ValNumber(d);
            throw new ScriptError("got '" + (word.Length > 0 ? word : c.ToString()) + "' where a string, number, true, false or null is required", line);
        }
    }
}
