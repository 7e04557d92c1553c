// Stand-in for Noesis.Javascript (a V8 wrapper, not served by any package registry here): the
// JavascriptContext members JsFile calls, handed on to the Jint interpreter. Parameters are
// global variables of one script engine, kept between runs.
using Jint;

namespace Noesis.Javascript
{
    public class JavascriptContext
    {
        private readonly Engine engine = new Engine();

        public void SetParameter(string name, object value)
        {
            engine.SetValue(name, value);
        }

        public object Run(string script)
        {
            return engine.Evaluate(script).ToObject();
        }

        public object GetParameter(string name)
        {
            return engine.GetValue(name).ToObject();
        }
    }
}
