// Stand-in for the browser engine's page-side values (namespaces Chromium.Remote, Chromium.Remote.Event).
using System;
using System.Globalization;

namespace Chromium.Remote
{
    /// <summary>A value from the page: a string argument keeps its string, other JSON keeps its text.</summary>
    public class CfrV8Value
    {
        readonly string text;
        readonly bool isString;
        public CfrV8Value(string text, bool isString) { this.text = text; this.isString = isString; }
        public static CfrV8Value CreateString(string value) => new CfrV8Value(value, true);
        public static implicit operator CfrV8Value(string value) => CreateString(value);
        public static explicit operator string(CfrV8Value value) => value?.text;
        public T To<T>() => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        public bool IsString => isString;
        public bool IsNull => !isString && (text == null || text == "null");
        public bool IsUndefined => text == null;
        public bool IsBool => !isString && (text == "true" || text == "false");
        public bool IsInt => !isString && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _);
        public string StringValue => text;
        public int IntValue { get { int i; return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0; } }
        public bool BoolValue => text == "true";
        public double DoubleValue { get { double d; return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0; } }
        public override string ToString() => text;
    }

    public class CfrV8Exception
    {
        public string Message { get; internal set; }
    }

    public class CfrBrowser : CfxBase
    {
    }
}

namespace Chromium.Remote.Event
{
    public class CfrV8HandlerExecuteEventArgs : EventArgs
    {
        public CfrV8HandlerExecuteEventArgs(string name, CfrV8Value[] arguments) { Name = name; Arguments = arguments; }
        public string Name { get; }
        public CfrV8Value[] Arguments { get; }
        internal bool HasReturnValue;
        internal object ReturnValue;
        public void SetReturnValue(object value) { HasReturnValue = true; ReturnValue = value; }
    }
    public delegate void CfrV8HandlerExecuteEventHandler(object sender, CfrV8HandlerExecuteEventArgs e);
}
