using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace SkyTonight.Tests
{
    public class FullScreenTests
    {
        [Fact]
        public void EachScreenIsCoveredAndAKeyEndsIt()
        {
            int exits = 0;
            List<ScreenSaverForm> forms = Program.ShowOnAllScreens(() => exits++);
            try
            {
                Assert.Equal(Screen.AllScreens.Select(s => s.Bounds), forms.Select(f => f.Bounds));
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(forms[0], new object[] { new KeyEventArgs(Keys.Space) });
                Assert.Equal(1, exits);
            }
            finally
            {
                foreach (ScreenSaverForm f in forms) f.Close();
            }
        }
    }
}
