/*
 * Round-trips a value through RegistryHelper; the GUID-based name keeps the value unset before the
 * first read.
 */
using System;
using Xunit;

namespace Talrerex.Tests
{
    public class RegistryHelperTests
    {
        [Fact]
        public void WrittenValueReadsBackAndUnwrittenReadsNull()
        {
            string Name = "test-" + Guid.NewGuid().ToString("N");

            Assert.Null(RegistryHelper.Read(Name));
            RegistryHelper.Write(Name, "ABC123");
            Assert.Equal("ABC123", RegistryHelper.Read(Name));
        }
    }
}
