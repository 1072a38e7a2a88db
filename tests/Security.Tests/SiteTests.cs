using Xunit;
namespace Security.Tests
{
    public class SiteTests
    {
        [Fact]
        public void Placeholder() { }
    }
}
