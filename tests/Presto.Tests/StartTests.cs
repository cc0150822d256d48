using System.Linq;
using Sony.Vegas;
using Xunit;

namespace Presto.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheCommandDocksThePanelWithProcessingDisabled()
        {
            var vegas = new Vegas();
            TestHost.Dialogs.Clear();
            PrestoControl control = TestHost.StartPanel(vegas);
            PrestoWizard wizard = TestHost.Wizard(control);

            Assert.False(wizard.EnableProcessing);
            Assert.Contains(TestHost.Dialogs, d => d.Contains("Machine id") && d.Contains("Continue"));
            vegas.DockForm.Close();
        }
    }
}
