using Libs.Util.Xna;
using Xunit;

namespace PictureCollection.Tests
{
    public class TrialTests
    {
        [Fact]
        public void TrialCheckStaysOnWhateverTheGameSimulates()
        {
            GuideEx.SimulateTrialMode = false;
            Assert.True(GuideEx.IsTrialMode);
            GuideEx.SimulateTrialMode = true;
            Assert.True(GuideEx.IsTrialMode);
        }
    }
}
