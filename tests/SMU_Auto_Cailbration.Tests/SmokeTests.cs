using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() => Assert.Equal(2, 1 + 1);
    }
}
