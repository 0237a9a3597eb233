using System;
using DLL_Barcode;
using Xunit;

namespace DLL_SFApi.Tests
{
    public class UploaderTests
    {
        [Fact]
        public void Fingerprint_IsStableAndFollowsEachGtin()
        {
            DateTime time = new DateTime(2026, 12, 1, 9, 30, 5);
            string first = new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "222" }, time)).GenFingerprint();
            Assert.Equal(first, new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "222" }, time)).GenFingerprint());
            Assert.NotEqual(first, new PresFingerGenerator(new PrescriptionMajor("RX-1", "clinic-7", new[] { "111", "223" }, time)).GenFingerprint());
        }
    }
}
