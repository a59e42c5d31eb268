using System.Reflection;

namespace WCClient.Code
{
    /// <summary>
    /// 应用资源 (written from its caller, Launcher.Program: the assembly whose resources are
    /// registered under res.scheme.example): the program's own assembly.
    /// </summary>
    public static class SchemeHelper
    {
        public static Assembly GetSchemeAssembley()
        {
            return typeof(SchemeHelper).Assembly;
        }
    }
}
