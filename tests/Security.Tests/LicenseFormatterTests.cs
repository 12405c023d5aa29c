/*
 * Checks that LicenseFormatter turns a Guid into a 31-character key and reads it back in either
 * case, and that malformed strings, including an empty one, read as null rather than throwing.
 */
using System;
using ObtaVio;
using Xunit;

namespace Security.Tests
{
    public class LicenseFormatterTests
    {
        [Fact]
        public void KeyMadeFromGuidReadsBackInAnyCase()
        {
            Guid guid = Guid.Parse("c81854f3-a918-450b-b194-634050c840f8");
            string key = LicenseFormatter.ToLicenseFormat(guid);

            Assert.Equal(31, key.Length);
            Assert.Equal(guid, LicenseFormatter.ToGuid(key));
            Assert.Equal(guid, LicenseFormatter.ToGuid(key.ToLowerInvariant()));
        }

        /// <summary>
        /// The first key is 32 characters long; the second has the 31-character length yet is still
        /// refused, so length alone does not make a key valid.
        /// </summary>
        [Theory]
        [InlineData("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ2-34")]
        [InlineData("ABCDE-FGHJK-LMNPQ-RSTUV-WXYZ234")]
        [InlineData("")]
        public void MalformedKeyReadsAsNull(string key)
        {
            Assert.Null(LicenseFormatter.ToGuid(key));
        }
    }
}
