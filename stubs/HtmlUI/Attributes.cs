// Stand-in for the browser control's attribute that names a page-callable method (namespace Chromium.WebBrowser).
// [JSProperty(Name = "...")] resolves to JSPropertyAttribute, since JSProperty itself is no attribute. It only
// carries the name; the object's constructor binds the method (AddFunction), as the stand-in has no reflection.
using System;

namespace Chromium.WebBrowser
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class JSPropertyAttribute : Attribute
    {
        public string Name { get; set; }
    }
}

namespace Chromium.WebBrowser
{
    // [JSInvokable] marks a method the page may call; the object's constructor binds it (AddFunction).
    [AttributeUsage(AttributeTargets.Method)]
    public class JSInvokableAttribute : Attribute
    {
    }
}
