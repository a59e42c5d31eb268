// Stand-in for the MSScriptControl COM library (ScriptControl / ScriptControlClass): only the members the
// client calls. The script runs in the Jint JavaScript engine.
using Jint;

namespace MSScriptControl
{
    public interface ScriptControl
    {
        string Language { get; set; }
        bool UseSafeSubset { get; set; }
        void AddCode(string code);
        object Eval(string expression);
    }

    public class ScriptControlClass : ScriptControl
    {
        private readonly Engine _engine = new Engine();

        public string Language { get; set; }
        public bool UseSafeSubset { get; set; }

        public void AddCode(string code)
        {
            _engine.Execute(code);
        }

        public object Eval(string expression)
        {
            return _engine.Evaluate(expression).ToObject();
        }
    }
}
