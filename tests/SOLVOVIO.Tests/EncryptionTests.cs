/*
 * Checks the password storage round trip: a secure string encrypted to text is changed by
 * encryption, decrypts back to the same characters, and text that encryption never produced
 * decrypts to an empty password.
 */
using SOLVOVIO.Model;
using Xunit;

namespace SOLVOVIO.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void WhatEncryptStringStoredDecryptStringGivesBack()
        {
            string stored = Encryption.EncryptString(Encryption.ToSecureString("s3cret pass"));

            Assert.NotEqual("s3cret pass", stored);
            Assert.Equal("s3cret pass", Encryption.ToInsecureString(Encryption.DecryptString(stored)));
        }

        [Fact]
        public void TextThatWasNotStoredGivesAnEmptyPassword()
        {
            Assert.Equal(string.Empty, Encryption.ToInsecureString(Encryption.DecryptString("not base64 at all")));
        }
    }
}
