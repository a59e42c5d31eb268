using System.Reflection;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // frmMain's rules the jobs rest on (jobs 5 and 8), through its own static members.
    public class MainTests
    {
        static object Call(string name, params object[] args)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Theory]
        [InlineData("a/b.png", true)]
        [InlineData("", true)]
        [InlineData("../secret.txt", false)]
        [InlineData("%2E%2E/secret.txt", false)]
        [InlineData("a\\..\\..\\x", false)]
        [InlineData("C:/x", false)]
        public void LocalPseudoUrlNamesStayInsideTheFolder(string name, bool inside)
        {
            Assert.Equal(inside, (bool)Call("IsNameInsideFolder", name));
        }

        [Theory]
        [InlineData("https://example.com/a", true)]
        [InlineData("mailto:a@b.c", true)]
        [InlineData("file:///etc/passwd", false)]
        [InlineData("/relative", false)]
        public void OnlyWebAndMailLinksGoToTheSystemBrowser(string url, bool external)
        {
            Assert.Equal(external, (bool)Call("IsExternalLink", url));
        }

        [Fact]
        public void VisitorIdsAreEscapedBeforeTheyEnterAScript()
        {
            Assert.Equal("v1\\u0027\\u0029", (string)Call("EscapeScriptString", "v1')"));
        }
    }
}
