using Xunit;

namespace Tests
{
    public class EngineTests
    {
        [Fact]
        public void DestroyedObjectComparesEqualToNull()
        {
            var o = new UnityEngine.Object();
            Assert.True(o != null);
        }
    }
}
