using System.IO;
using System.Linq;
using Xunit;

namespace MelroNix.Tests
{
    /// <summary>The toolbar that replaces the explorer's ribbon on Outlook 2007: the host's run as
    /// Outlook 2007, each in its own process.</summary>
    public class ToolBar2007Tests
    {
        public ToolBar2007Tests() { Running.Ensure(); }

        static string Run2007(string name, params string[] actions)
        {
            // Each test gets its own mailbox name and temp folder, so runs share no files.
            return Running.HostProcess(Running.Mailbox(name), Path.Combine(Running.Root, name + "-tmp"),
                new[] { "--version", "12.0.0.6680" }.Concat(actions).ToArray());
        }

        [Fact]
        public void TheToolbarIsBuiltWithItsButtonsAndFollowsTheSelectedMail()
        {
            string output = Run2007("tb1", "toolbar", "select", "Inbox/secured.eml", "toolbar", "select", "Inbox/secured.eml", "toolbar");
            Assert.Contains("  Wellemex: position=", output);
            Assert.Contains("visible=True", output);
            Assert.Contains("  1: caption=\"...\"", output);
            Assert.Contains("  1: caption=\"email_is_locked\"", output);
            Assert.Contains("  4: caption=\"Customer support\"", output);
            Assert.Contains("  5: caption=", output);
            // Selected again (the selection is emptied first): the buttons follow the mail again.
            Assert.Contains("  1: caption=\"email_is_locked\"", output.Substring(output.LastIndexOf("> toolbar")));
        }

        /// <summary>With the licence refused, Invite and Search are disabled as on the ribbon.</summary>
        [Fact]
        public void EachButtonGetsItsStateAndADisabledOneCannotBeClicked()
        {
            string before = Running.Log();
            // Only the log lines written after this point are checked.
            string output = Run2007("tb2", "select", "Inbox/plain.eml", "toolbar", "toolbar", "click", "2", "toolbar", "click", "5");
            Assert.Contains("  2: caption=\"Invite to GDPR\" enabled=False", output);
            Assert.Contains("  3: caption=\"Advanced search\" enabled=False", output);
            Assert.Contains("  5: caption=\"Wellemex\" enabled=True", output);
            string log = Running.Log().Substring(before.Length);
            Assert.DoesNotContain("RunWellemexInvite", log);
            Assert.Contains("RunWellemexClient", log);
        }

        [Fact]
        public void TheSavedPositionComesBack()
        {
            // tb4 uses a different mailbox from tb3, so the position must come back from a store
            // both runs share.
            Run2007("tb3", "toolbar", "move", "4", "300", "200", "2");
            Assert.Contains("  Wellemex: position=msoBarFloating left=300 top=200 row=2 visible=True", Run2007("tb4", "toolbar"));
        }
    }
}
